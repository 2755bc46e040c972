/*
 * Lays out time-stamped children for one range, such as a day. Each child's attached From and Till
 * are cut to the panel's own From and Till, and children wholly outside that range are dropped.
 * The rest go into a range tree that is rebuilt from current values in both the measure and the
 * arrange pass, so the panel keeps no layout state between passes. Without a fixed height, the
 * panel asks for HourHeight pixels per hour of its range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WorkScheduler.Controls.Primitives.Range;

namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// Lays its children out from top to bottom by their attached From and Till within the
    /// panel's own From and Till (a day); children that overlap stand side by side.
    /// </summary>
    public class SchedulePanel : Panel
    {
        /// <summary>
        /// Height of an hour when the panel may grow as it likes (in a ScrollViewer).
        /// </summary>
        public const double HourHeight = 40.0;

        private const double MinItemHeight = 12.0;

        /// <summary>
        /// Changing a child's From or Till re-measures and re-arranges its parent panel. Bindings
        /// on these properties are two-way unless a mode is given, so values set on the child flow
        /// back to a bound source.
        /// </summary>
        public static readonly DependencyProperty FromProperty = DependencyProperty.RegisterAttached(
            "From", typeof(DateTime), typeof(SchedulePanel),
            new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TillProperty = DependencyProperty.RegisterAttached(
            "Till", typeof(DateTime), typeof(SchedulePanel),
            new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static DateTime GetFrom(DependencyObject element) => (DateTime)element.GetValue(FromProperty);

        public static void SetFrom(DependencyObject element, DateTime value) => element.SetValue(FromProperty, value);

        public static DateTime GetTill(DependencyObject element) => (DateTime)element.GetValue(TillProperty);

        public static void SetTill(DependencyObject element, DateTime value) => element.SetValue(TillProperty, value);

        public static void SetFromTill(DependencyObject element, DateTime from, DateTime till)
        {
            SetFrom(element, from);
            SetTill(element, till);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // An unbounded width gives 0. An unbounded height gives the range in hours times
            // HourHeight: midnight to midnight is 24 × 40 = 960, and a Till before From gives 0.
            var size = new Size(
                double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? Math.Max(0, (GetTill(this) - GetFrom(this)).TotalHours) * HourHeight : availableSize.Height);
            BuildTree().Measure(size, MinItemHeight);
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Every child first gets an empty rect, so a child the tree does not place (one
            // outside the range) ends up with no size at the origin instead of keeping its last
            // position.
            foreach (UIElement child in InternalChildren)
                child.Arrange(new Rect());
            BuildTree().Arrange(finalSize, MinItemHeight);
            return finalSize;
        }

        /// <summary>
        /// The children that lie in the panel's range, cut to it.
        /// </summary>
        private RangeTree<DateTimeRangeValue> BuildTree()
        {
            DateTime from = GetFrom(this), till = GetTill(this);
            var tree = new RangeTree<DateTimeRangeValue>(new DateTimeRangeValue(from), new DateTimeRangeValue(till));
            foreach (UIElement child in InternalChildren)
            {
                // Example: in a panel spanning 00:00–24:00, a child from 22:00 to 02:00 the next
                // day is cut to 22:00–24:00. A child with no values set keeps DateTime.MinValue as
                // its Till, so it is skipped whenever the panel starts later.
                DateTime childFrom = GetFrom(child) < from ? from : GetFrom(child);
                DateTime childTill = GetTill(child) > till ? till : GetTill(child);
                if (childFrom > till || childTill < from)
                    continue;
                // A child whose Till lies before its From becomes an empty range at its start.
                if (childTill < childFrom)
                    childTill = childFrom;
                tree.AddNode(new DateTimeRangeValue(childFrom), new DateTimeRangeValue(childTill), child);
            }
            return tree;
        }
    }
}
