namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// A group of options, ordered by SortOrder.
    /// </summary>
    public class OptionSettingGroup
    {
        public OptionSettingGroup(int sortOrder, string name)
        {
            SortOrder = sortOrder;
            Name = name;
        }

        public int SortOrder { get; }

        public string Name { get; }

        public string Description { get; set; }
    }
}
