/*
 * Draws one bar of a Chart directly in OnRender rather than through child elements. Its length
 * along the chart's orientation is the value divided by ParentPanel.ScaleMax, times the element's
 * extent. With ShowType.ValueField, the entries of ValueField are read through reflection and
 * drawn as consecutive segments with cycling brushes. Value and Text also drive the tooltip.
 * Without ParentPanel nothing is drawn.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WorkScheduler.Controls.OwnChartControls.Primitives
{
    /// <summary>
    /// One bar of a chart: its length is Value of the chart's ScaleMax. With ShowType ValueField
    /// the bar is made of the values of the entries of ValueField, stacked.
    /// </summary>
    public class ChartItem : FrameworkElement
    {
        /// <summary>
        /// Segment i takes brush i modulo 4, so a fifth segment repeats the first colour.
        /// </summary>
        private static readonly Brush[] brushes_ = { Brushes.SteelBlue, Brushes.LightSteelBlue, Brushes.CadetBlue, Brushes.LightSkyBlue };

        public static readonly DependencyProperty ValueFieldProperty = DependencyProperty.Register(
            "ValueField", typeof(object), typeof(ChartItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(ChartItem), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, (d, e) => ((ChartItem)d).UpdateToolTip()));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(ChartItem), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender, (d, e) => ((ChartItem)d).UpdateToolTip()));

        public object ValueField
        {
            get => GetValue(ValueFieldProperty);
            set => SetValue(ValueFieldProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// The chart the bar belongs to.
        /// </summary>
        public Chart ParentPanel { get; set; }

        private void UpdateToolTip() => ToolTip = $"{Text}: {Value:0.##}";

        protected override void OnRender(DrawingContext drawingContext)
        {
            double scaleMax = ParentPanel?.ScaleMax ?? 0;
            // A zero or negative ScaleMax, or no layout size yet, leaves the bar empty and avoids
            // dividing by zero.
            if (scaleMax <= 0 || ActualWidth <= 0 || ActualHeight <= 0)
                return;

            // Outside ValueField mode, or when ValueField is not enumerable, the bar is the single
            // Value.
            var parts = ParentPanel.ShowType == ShowType.ValueField && ValueField is IEnumerable fields
                ? fields.Cast<object>().Select(ValueOf).ToList()
                : new[] { Value }.ToList();
            bool vertical = ParentPanel.Orientation == Orientation.Vertical;
            double length = vertical ? ActualHeight : ActualWidth;
            // The bar fills 60% of the cross axis, centred: a 50-wide slot gives thickness 30 at
            // offset 10.
            double thickness = (vertical ? ActualWidth : ActualHeight) * 0.6;
            double offset = ((vertical ? ActualWidth : ActualHeight) - thickness) / 2;
            double start = 0;
            for (int i = 0; i < parts.Count; i++)
            {
                // Negative parts draw as zero. With ScaleMax 100, height 200 and parts 30 and 20,
                // the segments are 60 and 40 high. The first sits at the bottom from y 140, and
                // the second stacks above it from y 100.
                double size = System.Math.Max(0, parts[i]) / scaleMax * length;
                var rect = vertical ? new Rect(offset, ActualHeight - start - size, thickness, size) : new Rect(start, offset, size, thickness);
                drawingContext.DrawRectangle(brushes_[i % brushes_.Length], null, rect);
                start += size;
            }
        }

        private double ValueOf(object field)
        {
            var path = string.IsNullOrEmpty(ParentPanel.SelectedValueFieldValuePath) ? "Value" : ParentPanel.SelectedValueFieldValuePath;
            var value = field?.GetType().GetProperty(path)?.GetValue(field);
            return value is double d ? d : System.Convert.ToDouble(value ?? 0.0);
        }
    }
}
