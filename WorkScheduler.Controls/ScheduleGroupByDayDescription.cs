/*
 * Groups schedule entries by calendar day, with one group for each date in the supplied observable
 * collection; its change event keeps the group names in step with it. An entry's From and Till
 * come from ITimeItem or, failing that, from SchedulePanel's attached values. The entry is placed
 * in every day its span touches, so an entry that crosses midnight appears in several groups.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Globalization;
using System.Collections.ObjectModel;

namespace WorkScheduler.Controls
{
    using Primitives;

    public class ScheduleGroupByDayDescription : GroupDescription
    {
        private ObservableCollection<System.DateTime> _displayDates;

        public ScheduleGroupByDayDescription(ObservableCollection<System.DateTime> displayDates)
        {
            _displayDates = displayDates;
            displayDates.CollectionChanged += DisplayDates_CollectionChanged;
            foreach (var v in _displayDates)
                GroupNames.Add(v);
        }

        private void DisplayDates_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Add and Remove are mirrored item by item, and Reset rebuilds the names from the
            // collection. Replace and Move leave the names unchanged.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (var v in e.NewItems)
                        GroupNames.Add((System.DateTime)v);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (var v in e.OldItems)
                        GroupNames.Remove((System.DateTime)v);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    GroupNames.Clear();
                    foreach (var v in _displayDates)
                        GroupNames.Add(v);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                default:
                    break;
            }
        }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            System.DateTime from, till;

            System.Collections.Generic.List<System.DateTime> l = new System.Collections.Generic.List<System.DateTime>();

            ITimeItem ti = item as ITimeItem;
            if (ti != null)
            {
                from = ti.From;
                till = ti.Till;
            }
            else
            {
                var d = item as DependencyObject;
                if (d != null)
                {
                    from = SchedulePanel.GetFrom(d);
                    till = SchedulePanel.GetTill(d);
                }
                else
                    throw new NotSupportedException();
            }

            // A date is included when the entry starts before that day ends and either ends after
            // its midnight or starts exactly at it. E.g. Mon 22:00 to Tue 02:00 falls in Mon and
            // Tue, while a zero-length entry at Tue 00:00 falls only in Tue.
            foreach (System.DateTime time in GroupNames)
                if (till > time || from == time)
                    if (from < time.AddDays(1))
                        l.Add(time);

            return l.ToArray();
        }
    }
}
