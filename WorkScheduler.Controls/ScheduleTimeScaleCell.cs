/*
 * A time-scale label that shows the hour and minute of its SchedulePanel From value. It ignores
 * hit testing, so the mouse reaches the elements beneath it.
 */
using WorkScheduler.Controls.Primitives;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WorkScheduler.Controls
{
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
    public class ScheduleTimeScaleCell : ScheduleTimeItem
    {
        /// <summary>
        /// Both texts default to "--" until SetPropertyFromFrom runs. Their text width can change,
        /// so they affect measure and arrange.
        /// </summary>
        public static readonly DependencyProperty HourProperty =
            DependencyProperty.Register(
                "Hour", typeof(string), typeof(ScheduleTimeScaleCell),
                new FrameworkPropertyMetadata(
                    "--",
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty MinuteProperty =
            DependencyProperty.Register(
                "Minute", typeof(string), typeof(ScheduleTimeScaleCell),
                new FrameworkPropertyMetadata(
                    "--",
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange));

        public ScheduleTimeScaleCell()
        {
            IsHitTestVisible = false;
        }

        public string Hour
        {
            get { return (string)GetValue(HourProperty); }
            set { SetValue(HourProperty, value); }
        }

        public string Minute
        {
            get { return (string)GetValue(MinuteProperty); }
            set { SetValue(MinuteProperty, value); }
        }

        /// <summary>
        /// Copies the attached From value into the two texts using 24-hour, two-digit formats, e.g.
        /// 14:05 gives "14" and "05".
        /// </summary>
        public void SetPropertyFromFrom()
        {
            DateTime from = SchedulePanel.GetFrom(this);
            Hour = from.ToString("HH");
            Minute = from.ToString("mm");
        }
    }
}
