namespace WorkScheduler.Base.Interface
{
    public delegate void ElementAddedEventHandler(EntryRef entry);
    public delegate void ElementChangedEventHandler(EntryRef entry);
    public delegate void ElementDeletedEventHandler(EntryRef entry);

    /// <summary>
    /// Store of the time entries, kept per month. An index below zero saves a new entry.
    /// </summary>
    public interface IDataProvider : IPlugin
    {
        string Extension { get; }

        void CreateNewDBFile();
        void ReadDBFile();
        EntryRef[] ExportAllElements(string filename);
        EntryRef[] ReadElements(int year, int month);
        INodeRef[] ReadINodes();
        void ResetElement(int year, int month, int idx);
        int SaveElement(int year, int month, int idx, DateTimeOffset from, DateTimeOffset till, int type, int costUnit, int task, string caption, Guid guid);
        int SaveElement(int year, int month, int idx, EntryRef element);
    }
}
