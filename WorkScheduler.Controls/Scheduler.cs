/*
 * Turns a flat list of items into day columns. DisplayDates holds the days the view mode shows
 * around SelectedDate, and a group description built on that collection groups the items by day.
 * Each group is laid out in a SchedulePanel running from the group's day to the next midnight, and
 * the groups stand side by side in one row. Changing the date, the view mode or the working times
 * recomputes DisplayDates and refreshes the grouping. Items that are not ScheduleTimeItem get a
 * ScheduleItem container with two-way bound From and Till, and clicks on an item set SelectedItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using WorkScheduler.Controls.Primitives;

namespace WorkScheduler.Controls
{
    /// <summary>
    /// Shows time items (ITimeItem) in day columns: the days of the view mode around the selected
    /// date, each a SchedulePanel from midnight to midnight. Double-clicking an empty hour raises
    /// ScheduleCell.AddScheduleItem; double-clicking an item selects it.
    /// </summary>
    [TemplatePart(Name = "PART_Presenter", Type = typeof(SchedulePresenter))]
    public class Scheduler : Selector
    {
        #region Dependency properties

        public static readonly ComponentResourceKey DayGroupItemStyleKey = new(typeof(Scheduler), "DayGroupItemStyle");

        /// <summary>
        /// The midnight after a day.
        /// </summary>
        public static readonly IValueConverter NextDayConverter = new DayConverter(d => d.Date.AddDays(1));

        /// <summary>
        /// The hour cells of a day.
        /// </summary>
        public static readonly IValueConverter DayCellsConverter = new DayConverter(d => Enumerable.Range(0, 24)
            .Select(h => { var cell = new ScheduleCell(); SchedulePanel.SetFromTill(cell, d.Date.AddHours(h), d.Date.AddHours(h + 1)); return cell; }).ToList());

        /// <summary>
        /// Each of the three properties runs UpdateDisplayDates on change, and that method leaves
        /// DisplayDates untouched when the days stay the same.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(
            nameof(SelectedDate), typeof(DateTime), typeof(Scheduler),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((Scheduler)d).UpdateDisplayDates()));

        public static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register(
            nameof(ViewMode), typeof(SchedulerViewMode), typeof(Scheduler),
            new FrameworkPropertyMetadata(SchedulerViewMode.WorkWeek, (d, e) => ((Scheduler)d).UpdateDisplayDates()));

        /// <summary>
        /// The working time of each day of the week; the work week runs from the first to the
        /// last day with working hours (Monday to Friday when unset).
        /// </summary>
        public static readonly DependencyProperty WorkingTimesProperty = DependencyProperty.Register(
            nameof(WorkingTimes), typeof(IDictionary<DayOfWeek, WorkingTime>), typeof(Scheduler),
            new FrameworkPropertyMetadata(null, (d, e) => ((Scheduler)d).UpdateDisplayDates()));

        #endregion

        #region Constructors

        static Scheduler()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Scheduler), new FrameworkPropertyMetadata(typeof(Scheduler)));

            // The items of a day group lie in a SchedulePanel for that day (the group's name).
            var panel = new FrameworkElementFactory(typeof(SchedulePanel));
            // From is the group's day itself, and NextDayConverter turns Till into the midnight
            // after it, so a Tuesday group spans Tuesday 00:00 to Wednesday 00:00. A Name that is
            // not a DateTime yields UnsetValue, which leaves the panel's default.
            panel.SetBinding(SchedulePanel.FromProperty, new Binding("Name") { Mode = BindingMode.OneWay });
            panel.SetBinding(SchedulePanel.TillProperty, new Binding("Name") { Mode = BindingMode.OneWay, Converter = NextDayConverter });
            var template = new ItemsPanelTemplate(panel);
            // The template is sealed before it becomes the shared default ItemsPanel of every
            // Scheduler, so it can no longer be changed.
            template.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(Scheduler), new FrameworkPropertyMetadata(template));
        }

        public Scheduler()
        {
            // Builds 24 time scale cells on DateTime.MinValue's date, each spanning one hour; for
            // example, cell 9 spans 09:00–10:00.
            TimeScaleCells = Enumerable.Range(0, 24).Select(h =>
            {
                var cell = new ScheduleTimeScaleCell();
                SchedulePanel.SetFromTill(cell, DateTime.MinValue.AddHours(h), DateTime.MinValue.AddHours(h + 1));
                cell.SetPropertyFromFrom();
                return cell;
            }).ToList();
            // Property-changed callbacks do not run for default values, so the constructor fills
            // DisplayDates once for today's work week.
            UpdateDisplayDates();
        }

        #endregion

        #region Properties

        public DateTime SelectedDate
        {
            get => (DateTime)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public SchedulerViewMode ViewMode
        {
            get => (SchedulerViewMode)GetValue(ViewModeProperty);
            set => SetValue(ViewModeProperty, value);
        }

        public IDictionary<DayOfWeek, WorkingTime> WorkingTimes
        {
            get => (IDictionary<DayOfWeek, WorkingTime>)GetValue(WorkingTimesProperty);
            set => SetValue(WorkingTimesProperty, value);
        }

        /// <summary>
        /// The days shown, one column each.
        /// </summary>
        public ObservableCollection<DateTime> DisplayDates { get; } = new();

        /// <summary>
        /// The hours of the time scale beside the days.
        /// </summary>
        public IList<ScheduleTimeScaleCell> TimeScaleCells { get; }

        #endregion

        #region Days

        /// <summary>
        /// The first and the last day (exclusive) that the view mode shows around the date.
        /// </summary>
        public static bool GetFirstAndLastDate(DateTime selectedDate, SchedulerViewMode mode, out DateTime first, out DateTime last, DayOfWeek startWorkWeek, DayOfWeek endWorkWeek)
        {
            // Numbers the days from Monday, with Monday as 0 and Sunday as 6, unlike DayOfWeek,
            // where Sunday is 0.
            static int FromMonday(DayOfWeek day) => ((int)day + 6) % 7;
            var date = selectedDate.Date;
            // Example: a selected Wednesday has FromMonday 2, so monday lies two days earlier.
            var monday = date.AddDays(-FromMonday(date.DayOfWeek));
            switch (mode)
            {
                case SchedulerViewMode.Day:
                    first = date;
                    last = date.AddDays(1);
                    return true;
                case SchedulerViewMode.WorkWeek:
                    // The default Monday to Friday gives start 0 and end 4, so the range runs from
                    // Monday up to Saturday (exclusive), five days. A Sunday-to-Thursday week
                    // gives start 6 and end 3. Moving start to -1 then makes first the preceding
                    // Sunday and last the Friday, again five days.
                    int start = FromMonday(startWorkWeek), end = FromMonday(endWorkWeek);
                    // A work week starting on Sunday starts on the Sunday before the Monday.
                    if (start > end) start -= 7;
                    first = monday.AddDays(start);
                    last = monday.AddDays(end + 1);
                    return true;
                case SchedulerViewMode.Week:
                    first = monday;
                    last = monday.AddDays(7);
                    return true;
                case SchedulerViewMode.Month:
                    first = new DateTime(date.Year, date.Month, 1);
                    last = first.AddMonths(1);
                    return true;
                default:
                    // An unknown mode returns false, and UpdateDisplayDates then keeps the days it
                    // already has.
                    first = last = date;
                    return false;
            }
        }

        #endregion

        #region Items

        /// <summary>
        /// Asks (through ScheduleCell.AddScheduleItem) for a new item like the given one.
        /// </summary>
        public void RaiseAddScheduleItem(ScheduleTimeItem item)
        {
            RaiseEvent(new RoutedEventArgs(ScheduleCell.AddScheduleItemEvent, item));
        }

        internal void OnItemDoubleClicked(ScheduleTimeItem item, MouseButtonEventArgs e)
        {
            // A wrapped data item is selected through the container's content, and an element that
            // is its own container is selected itself.
            SelectedItem = item.Content ?? item;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A default group style is added only when none was set, so a style given elsewhere
            // wins. The day groups then sit in a single-row UniformGrid of equal-width columns. A
            // missing container style resource leaves ContainerStyle null.
            if (GroupStyle.Count == 0)
            {
                var days = new FrameworkElementFactory(typeof(UniformGrid));
                days.SetValue(UniformGrid.RowsProperty, 1);
                GroupStyle.Add(new GroupStyle { Panel = new ItemsPanelTemplate(days), ContainerStyle = TryFindResource(DayGroupItemStyleKey) as Style });
            }
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            // The day grouping is added once, on the first non-null ItemsSource. Setting
            // ItemsSource again keeps the existing description, which reads the same DisplayDates
            // collection.
            if (newValue != null && !Items.GroupDescriptions.OfType<ScheduleGroupByDayDescription>().Any())
                Items.GroupDescriptions.Add(new ScheduleGroupByDayDescription(DisplayDates));
        }

        /// <summary>
        /// ScheduleTimeItem elements in the items are shown as they are, and any other item gets a
        /// new ScheduleItem.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item) => item is ScheduleTimeItem;

        protected override DependencyObject GetContainerForItemOverride() => new ScheduleItem();

        /// <summary>
        /// The item's From and Till place the container; moving the container changes them.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // Only wrapped items that are ITimeItem get these bindings, since an element that is
            // its own container carries its own From and Till. TwoWay lets a change to the
            // container's From or Till reach the item.
            if (element != item && item is ITimeItem)
            {
                BindingOperations.SetBinding(element, SchedulePanel.FromProperty, new Binding(nameof(ITimeItem.From)) { Source = item, Mode = BindingMode.TwoWay });
                BindingOperations.SetBinding(element, SchedulePanel.TillProperty, new Binding(nameof(ITimeItem.Till)) { Source = item, Mode = BindingMode.TwoWay });
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            // The bindings are cleared before the base call, so a recycled or dropped container no
            // longer reads from or writes to its old item.
            BindingOperations.ClearBinding(element, SchedulePanel.FromProperty);
            BindingOperations.ClearBinding(element, SchedulePanel.TillProperty);
            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// A click on an item selects it.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Runs in the tunnelling phase, before the pressed element handles the press. Only a
            // press inside a ScheduleItem container changes the selection.
            base.OnPreviewMouseLeftButtonDown(e);
            if (Utilities.UIHelpers.GetVisualAncestor<ScheduleItem>(e.OriginalSource as DependencyObject) is ScheduleItem container)
                SelectedItem = container.Content ?? container;
        }

        #endregion

        #region Display dates

        private void UpdateDisplayDates()
        {
            // Working days are the keys whose working time is set and has a positive Duration. A
            // null WorkingTimes, or no such day, falls back to Monday and Friday.
            var workDays = WorkingTimes?.Where(x => x.Value != null && x.Value.Duration > 0).Select(x => x.Key).ToList();
            // Min and Max follow DayOfWeek order, where Sunday is 0, so Sunday to Thursday gives a
            // start of Sunday. Working days that are not contiguous still show the days between
            // them: Monday and Wednesday show Monday to Wednesday.
            var startWorkWeek = workDays?.Count > 0 ? workDays.Min() : DayOfWeek.Monday;
            var endWorkWeek = workDays?.Count > 0 ? workDays.Max() : DayOfWeek.Friday;
            if (!GetFirstAndLastDate(SelectedDate, ViewMode, out var first, out var last, startWorkWeek, endWorkWeek))
                return;

            var dates = Enumerable.Range(0, (last - first).Days).Select(i => first.AddDays(i)).ToList();
            // When the days are unchanged, this skips the Clear and Add calls (each raises a
            // collection change) and the refresh.
            if (dates.SequenceEqual(DisplayDates))
                return;
            DisplayDates.Clear();
            foreach (var date in dates)
                DisplayDates.Add(date);
            // Refresh regroups the items so that they follow the new days in DisplayDates.
            Items.Refresh();
        }

        #endregion

        private sealed class DayConverter : IValueConverter
        {
            private readonly Func<DateTime, object> convert_;

            public DayConverter(Func<DateTime, object> convert) => convert_ = convert;

            /// <summary>
            /// A value that is not a DateTime gives UnsetValue, so the binding uses its fallback or
            /// the target's default.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => value is DateTime day ? convert_(day) : DependencyProperty.UnsetValue;

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }
    }
}
