/*
 * Keeps a WorkingTime for each weekday, plus the first and last weekdays that have hours, loaded
 * from each day's WorkHour and StartingWork options. Later SettingChanged events rebuild one day's
 * entry. Hour changes also refresh CalcWorkingTimes and the week bounds. A change that alters the
 * entry invokes the callback from SetNewConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using WorkScheduler.Base.Interface;
using WorkScheduler.Controls.Primitives;

namespace WorkScheduler.Util
{
    public class WorkingTimeProvider
    {
        public DayOfWeek StartWorkWeek { get; private set; } = DayOfWeek.Monday;

        public DayOfWeek EndWorkWeek { get; private set; } = DayOfWeek.Friday;

        public WorkingTimeProvider(IApplicationConfiguration applicationConfiguration)
        {
            ApplicationConfiguration = applicationConfiguration ?? throw new ArgumentNullException("applicationConfiguration");

            // Initialize runs before the subscription, so WorkingTimes already holds every day
            // when the handler indexes it.
            Initialize();

            ApplicationConfiguration.SettingChanged += ApplicationConfiguration_SettingChanged;
        }

        protected IApplicationConfiguration ApplicationConfiguration { get; }

        private void ApplicationConfiguration_SettingChanged(object sender, WorkScheduler.Base.Common.SettingEventArgs e)
        {
            if (e.SettingName.StartsWith("WorkHour", StringComparison.InvariantCultureIgnoreCase))
            {
                DayOfWeek day;

                // The day name follows the prefix, so "WorkHourMonday" gives Monday; a suffix that
                // does not parse leaves day at its default, Sunday.
                Enum.TryParse(e.SettingName.Substring("WorkHour".Length), out day);

                // The day's start time is kept and only the hours change; an unparsable value
                // counts as 0 hours.
                var workTime = CreateWorkingTime(WorkingTimes[day].From, double.TryParse(e.NewValue, out var value) ? value : 0);

                if (workTime.Till != WorkingTimes[day].Till)
                {
                    WorkingTimes[day] = workTime;

                    Recalculate();

                    newConfiguration_?.Invoke();
                }
            }
            else if (e.SettingName.StartsWith("StartingWork", StringComparison.InvariantCultureIgnoreCase))
            {
                DayOfWeek day;

                Enum.TryParse(e.SettingName.Substring("StartingWork".Length), out day);

                var from = TimeSpan.TryParse(e.NewValue, out var value) ? value : TimeSpan.Zero;

                // The hours are reused from Tag, so only the start moves; no Recalculate is needed
                // because the bounds depend on hours alone.
                var workTime = CreateWorkingTime(from, (double)WorkingTimes[day].Tag);

                if (workTime.From != WorkingTimes[day].From)
                {
                    WorkingTimes[day] = workTime;

                    newConfiguration_?.Invoke();
                }
            }
        }

        /// <summary>
        /// Hours below 6 are passed unchanged and 6 or more get one added, so 8 gives 9 and 5 gives
        /// 5; Tag keeps the configured figure for the other methods.
        /// </summary>
        private WorkingTime CreateWorkingTime(TimeSpan from, double workingHour)
            => new WorkingTime(from, workingHour < 6 ? workingHour : workingHour + 1) { Tag = workingHour };
        
        private void Recalculate()
        {
            this.CalcWorkingTimes = WorkingTimes.ToDictionary(x => x.Key, v => (double)v.Value.Tag);

            // Days with 0 hours are excluded; if none remain, the bounds stay as they are.
            var workingWorkDays = CalcWorkingTimes.Where(x => x.Value > 0).ToList();
            if (workingWorkDays.Count == 0)
                return;

            // Min and Max follow DayOfWeek order, which starts at Sunday. Hours on Monday through
            // Saturday give Monday and Saturday, while any Sunday hours make Sunday the start.
            this.StartWorkWeek = workingWorkDays.Min(x => x.Key);

            this.EndWorkWeek = workingWorkDays.Max(x => x.Key);
        }

        private void Initialize()
        {
            var tmp = new Dictionary<DayOfWeek, Tuple<double, TimeSpan>>();

            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                // A missing or unparsable option gives 0 hours and a start of TimeSpan.Zero.
                var workingHour = double.TryParse(ApplicationConfiguration.GetOptionAsString("WorkHour" + day.ToString()), out var value) ? value : 0;

                var startingWork = TimeSpan.TryParse(ApplicationConfiguration.GetOptionAsString("StartingWork" + day.ToString()), out var from)
                                 ? from
                                 : TimeSpan.Zero;

                tmp[day] = Tuple.Create(workingHour, startingWork);
            }

            this.WorkingTimes = tmp.ToDictionary(x => x.Key, v => CreateWorkingTime(v.Value.Item2, v.Value.Item1));

            Recalculate();
        }


        /// <summary>
        /// Stays null until SetNewConfiguration is called, so earlier changes notify nobody.
        /// </summary>
        private Action newConfiguration_;

        public WorkingTimeProvider SetNewConfiguration(Action newConfiguration)
        {
            this.newConfiguration_ = newConfiguration ?? throw new ArgumentNullException("newConfiguration");

            return this;
        }

        public Dictionary<DayOfWeek, double> CalcWorkingTimes { get; private set; }

        public Dictionary<DayOfWeek, WorkingTime> WorkingTimes { get; private set; }
    }
}
