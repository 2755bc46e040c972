namespace WorkScheduler.Controls.OwnChartControls.Primitives
{
    /// <summary>
    /// What a bar shows: its value, or its value fields stacked.
    /// </summary>
    public enum ShowType
    {
        Value,
        ValueField
    }
}
