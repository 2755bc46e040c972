namespace WorkScheduler.Base.Common.Memento
{
    /// <summary>
    /// Keeps the mementos of changes while it is active.
    /// </summary>
    public class Caretaker : ICaretakerAdd
    {
        private readonly Stack<IMemento> mementos_ = new();

        public bool Active { get; set; } = true;

        public void Add(IMemento memento)
        {
            if (Active)
                mementos_.Push(memento);
        }
    }
}
