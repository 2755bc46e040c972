namespace WorkScheduler.Controls.OwnChartControls.Primitives
{
    /// <summary>
    /// A field of the chart's values.
    /// </summary>
    public class ChartField
    {
    }
}
