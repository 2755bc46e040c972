/*
 * Declares an Active flag and an Add method taking IMemento objects.
 */
namespace WorkScheduler.Base.Common.Memento
{
    public interface ICaretakerAdd
    {
        bool Active { get; }
        void Add(IMemento memento);
    }
}
