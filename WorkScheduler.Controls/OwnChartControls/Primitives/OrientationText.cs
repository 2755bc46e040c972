namespace WorkScheduler.Controls.OwnChartControls.Primitives
{
    /// <summary>
    /// Where the labels of a scale stand: at the strokes (values) or between them (items).
    /// </summary>
    public enum OrientationText
    {
        AtStroke,
        BetweenStroke
    }
}
