/*
 * Places axis labels along Orientation. MeasureOverride measures each label unconstrained and asks
 * only for the widest (vertical) or tallest (horizontal) label across the axis, taking no length
 * along it. ArrangeOverride then spreads the labels over the final length. AtStroke centres label
 * i on stroke i*step, with the first and last at the ends. Otherwise each label fills slot i.
 */
using System.Windows;
using System.Windows.Controls;

namespace WorkScheduler.Controls.OwnChartControls.Primitives
{
    /// <summary>
    /// The labels along one side of a chart: the values at evenly spaced strokes, or the item
    /// names in evenly sized slots.
    /// </summary>
    public class ChartValueScale : Panel
    {
        public static readonly DependencyProperty OrientationTextProperty = DependencyProperty.Register(
            nameof(OrientationText), typeof(OrientationText), typeof(ChartValueScale),
            new FrameworkPropertyMetadata(OrientationText.AtStroke, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(Orientation), typeof(ChartValueScale),
            new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public OrientationText OrientationText
        {
            get => (OrientationText)GetValue(OrientationTextProperty);
            set => SetValue(OrientationTextProperty, value);
        }

        /// <summary>
        /// Vertical: the labels run from top to bottom.
        /// </summary>
        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double across = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                across = System.Math.Max(across, Orientation == Orientation.Vertical ? child.DesiredSize.Width : child.DesiredSize.Height);
            }
            // Asking for zero along the axis leaves the length to the parent's arrangement.
            return Orientation == Orientation.Vertical ? new Size(across, 0) : new Size(0, across);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            int count = InternalChildren.Count;
            double length = Orientation == Orientation.Vertical ? finalSize.Height : finalSize.Width;
            bool atStroke = OrientationText == OrientationText.AtStroke;
            // AtStroke divides the length into count-1 gaps; other modes divide it into count
            // slots. With length 300 and 4 labels, AtStroke gives step 100 and centres 0, 100,
            // 200, 300, while slots give step 75 and centres 37.5, 112.5, 187.5, 262.5. A single
            // label at a stroke divides by 1 and sits at 0.
            double step = count == 0 ? 0 : length / (atStroke ? System.Math.Max(1, count - 1) : count);
            for (int i = 0; i < count; i++)
            {
                var child = InternalChildren[i];
                var size = child.DesiredSize;
                // A label at a stroke is centred on it; a label between strokes fills its slot.
                double center = atStroke ? i * step : (i + 0.5) * step;
                if (Orientation == Orientation.Vertical)
                {
                    double height = atStroke ? size.Height : step;
                    // The first and last stroke labels extend half their height beyond the panel's
                    // ends. Each label gets the full cross width.
                    child.Arrange(new Rect(0, center - height / 2, finalSize.Width, height));
                }
                else
                {
                    double width = atStroke ? size.Width : step;
                    child.Arrange(new Rect(center - width / 2, 0, width, finalSize.Height));
                }
            }
            return finalSize;
        }
    }
}
