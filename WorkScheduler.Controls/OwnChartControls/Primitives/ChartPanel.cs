/*
 * Lays its children out in equal slots along Orientation, dividing the available width (vertical)
 * or height (horizontal) by the child count. A change of Orientation or ScaleMax also invalidates
 * every child's rendering, so the bars redraw against the new settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WorkScheduler.Controls.OwnChartControls.Primitives
{
    /// <summary>
    /// Gives each bar of a chart an equal slot: side by side (vertical bars) or one below the
    /// other (horizontal bars).
    /// </summary>
    public class ChartPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(ChartPanel),
            new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, RenderChildren));

        public static readonly DependencyProperty ScaleMaxProperty = DependencyProperty.Register(
            "ScaleMax", typeof(double), typeof(ChartPanel),
            new FrameworkPropertyMetadata(0.0, RenderChildren));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        private static void RenderChildren(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ScaleMax changes no slot, so it is registered without layout flags and only the
            // children's drawing is invalidated here.
            foreach (UIElement child in ((ChartPanel)d).InternalChildren)
                child.InvalidateVisual();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var slot = GetSlot(availableSize);
            foreach (UIElement child in InternalChildren)
                child.Measure(slot);
            // Infinite space counts as 0, so in an unbounded direction the panel asks for no room
            // and the children are measured against 0 there.
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var slot = GetSlot(finalSize);
            int i = 0;
            foreach (UIElement child in InternalChildren)
            {
                // Slot i starts at i times the slot size: 4 children in a 400-wide vertical panel
                // sit at x 0, 100, 200 and 300, each 100 wide.
                var position = Orientation == Orientation.Vertical ? new Point(i * slot.Width, 0) : new Point(0, i * slot.Height);
                child.Arrange(new Rect(position, slot));
                i++;
            }
            return finalSize;
        }

        private Size GetSlot(Size size)
        {
            // At least 1, so an empty panel divides by 1 instead of 0.
            int count = Math.Max(1, InternalChildren.Count);
            double width = double.IsInfinity(size.Width) ? 0 : size.Width;
            double height = double.IsInfinity(size.Height) ? 0 : size.Height;
            return Orientation == Orientation.Vertical ? new Size(width / count, height) : new Size(width, height / count);
        }
    }
}
