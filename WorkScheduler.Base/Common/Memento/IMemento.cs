/*
 * Declares one method, Apply, whose return value is another IMemento.
 */
namespace WorkScheduler.Base.Common.Memento
{
    public interface IMemento
    {
        IMemento Apply();
    }
}
