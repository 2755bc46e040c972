using Microsoft.Win32;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.Base.Model;
using WorkScheduler.Model;

namespace WorkScheduler.ViewModel
{
    /// <summary>
    /// Keeps the running ("last") time item: SetTill extends it to now; it starts when the program
    /// starts. A running item of an earlier day is not extended once today's hour reaches
    /// MaxHourForSwitchingNewDay: a new one starts. While the screen is locked or the computer
    /// sleeps nothing is booked; afterwards the AskBox asks what the time away was.
    /// </summary>
    public class UndefinedTimeItems
    {
        #region Fields

        private const string c_ResxName = "WorkScheduler.General";

        /// <summary>
        /// Only the newest tracker answers the system's lock and resume events.
        /// </summary>
        private static UndefinedTimeItems active_;

        private readonly LogProviderProxy logProvider_;
        private readonly IShowWindow showWindow_;
        private readonly DateTime startedAt_;
        private Action<TimeItem> addNewItem_;
        private Action<TimeItem, TimeItem> resetItem_;
        private Action resume_;
        private Action lastItemChanged_;
        private Action<DateTime?> unfinishedBreak_;
        private TimeSpan timeOffset_;
        private bool deactivated_;
        private int maxHourForSwitchingNewDay_;
        private TimeItem last_;
        private DateTime? lockedSince_;
        private DateTime? unfinishedBreakFrom_;

        #endregion

        #region Constructors

        public UndefinedTimeItems(LogProviderProxy logProvider, IShowWindow showWindow)
        {
            logProvider_ = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
            showWindow_ = showWindow;
            startedAt_ = DateTime.Now;
            // The system's session events exist on Windows only.
            if (active_ == null && OperatingSystem.IsWindows())
                SubscribeSystemEvents();
            active_ = this;
        }

        private static void SubscribeSystemEvents()
        {
            SystemEvents.SessionSwitch += (s, e) => DispatcherHelper.CheckBeginInvokeOnUI(() => active_?.OnSessionSwitch(e.Reason));
            SystemEvents.PowerModeChanged += (s, e) => DispatcherHelper.CheckBeginInvokeOnUI(() => active_?.OnPowerModeChanged(e.Mode));
        }

        #endregion

        #region Configuration

        public UndefinedTimeItems SetTimeOffset(TimeSpan timeOffset)
        {
            timeOffset_ = timeOffset;
            return this;
        }

        public UndefinedTimeItems OnAddNewItem(Action<TimeItem> addNewItem)
        {
            addNewItem_ = addNewItem;
            return this;
        }

        public UndefinedTimeItems OnResetItem(Action<TimeItem, TimeItem> resetItem)
        {
            resetItem_ = resetItem;
            return this;
        }

        public UndefinedTimeItems OnResume(Action resume)
        {
            resume_ = resume;
            return this;
        }

        public UndefinedTimeItems OnLastItemChanged(Action lastItemChanged)
        {
            lastItemChanged_ = lastItemChanged;
            return this;
        }

        public UndefinedTimeItems OnUnfinishedBreak(Action<DateTime?> unfinishedBreak)
        {
            unfinishedBreak_ = unfinishedBreak;
            return this;
        }

        public UndefinedTimeItems SetDeactivateLastTimeItem(bool deactivate)
        {
            deactivated_ = deactivate;
            return this;
        }

        public UndefinedTimeItems SetMaxHourForSwitchingNewDay(int hour)
        {
            maxHourForSwitchingNewDay_ = hour;
            return this;
        }

        #endregion

        #region Properties

        /// <summary>
        /// True while the screen is locked or the computer sleeps.
        /// </summary>
        public bool CurrentlyLocked => lockedSince_ != null;

        public DateTime From => last_?.From ?? Now;
        public DateTime Till => last_?.Till ?? Now;
        public TimeSpan Duration => Till - From;
        public int CostUnit => last_?.CostUnit ?? 0;

        /// <summary>
        /// Now, moved by the configured start/stop offset.
        /// </summary>
        private DateTime Now => DateTime.Now + timeOffset_;

        #endregion

        #region Running item

        public bool IsLastTimeItem(TimeItem item) => item != null && ReferenceEquals(item, last_);

        /// <summary>
        /// Makes the item the running one; an item not yet shown is added.
        /// </summary>
        public void SetLastTimeItem(TimeItem item)
        {
            if (last_ != null)
                last_.IsLastTimeItem = false;
            last_ = item;
            if (item == null) return;
            item.IsLastTimeItem = true;
            addNewItem_?.Invoke(item);
            lastItemChanged_?.Invoke();
        }

        /// <summary>
        /// Makes a new item the running one; a running item that never got a duration is
        /// replaced by it.
        /// </summary>
        private void StartNew(TimeItem item)
        {
            if (last_ == null || last_.Duration > TimeSpan.Zero)
            {
                SetLastTimeItem(item);
                return;
            }
            var old = last_;
            old.IsLastTimeItem = false;
            last_ = item;
            item.IsLastTimeItem = true;
            resetItem_?.Invoke(old, item);
            lastItemChanged_?.Invoke();
        }

        /// <summary>
        /// Ends the running item now and starts a new one with the given cost unit, task and
        /// caption; an unfinished break ends with it.
        /// </summary>
        public void SetNewLastTimeItem(int costUnit, int task, string caption)
        {
            var now = Now;
            if (last_ != null && unfinishedBreakFrom_ == null && last_.Till < now)
                last_.Till = now;
            StartNew(new TimeItem(now, TimeItemTypes.Work, caption) { CostUnit = costUnit, Task = task });
            EndUnfinishedBreak();
        }

        /// <summary>
        /// Extends the running item to now, or starts one (at the program's start, then on a new
        /// day). Nothing happens while locked, during an unfinished break or when switched off.
        /// </summary>
        public void SetTill()
        {
            if (deactivated_ || CurrentlyLocked || unfinishedBreakFrom_ != null)
                return;

            var now = Now;
            if (last_ == null)
            {
                var item = new TimeItem(startedAt_ + timeOffset_, TimeItemTypes.Work);
                item.Till = now;
                SetLastTimeItem(item);
                return;
            }
            if (last_.Till.Date < now.Date && now.Hour >= maxHourForSwitchingNewDay_)
            {
                logProvider_.WriteTrace($"New day: the running item of {last_.Till:d} ends");
                SetLastTimeItem(Continue(last_, now));
                return;
            }
            if (last_.Till < now)
                last_.Till = now;
            lastItemChanged_?.Invoke();
        }

        /// <summary>
        /// A new running item from the time on, with the item's cost unit, task and caption.
        /// </summary>
        private static TimeItem Continue(TimeItem item, DateTime from)
            => new(from, TimeItemTypes.Work, item.Caption) { CostUnit = item.CostUnit, Task = item.Task, HomeOffice = item.HomeOffice };

        private void EndUnfinishedBreak()
        {
            if (unfinishedBreakFrom_ == null) return;
            unfinishedBreakFrom_ = null;
            unfinishedBreak_?.Invoke(null);
        }

        #endregion

        #region Lock

        private void OnSessionSwitch(SessionSwitchReason reason)
        {
            switch (reason)
            {
                case SessionSwitchReason.SessionLock:
                case SessionSwitchReason.ConsoleDisconnect:
                case SessionSwitchReason.RemoteDisconnect:
                    Lock();
                    break;
                case SessionSwitchReason.SessionUnlock:
                case SessionSwitchReason.ConsoleConnect:
                case SessionSwitchReason.RemoteConnect:
                    _ = Unlock();
                    break;
            }
        }

        private void OnPowerModeChanged(PowerModes mode)
        {
            if (mode == PowerModes.Suspend) Lock();
            else if (mode == PowerModes.Resume) _ = Unlock();
        }

        /// <summary>
        /// Books up to the lock and stops booking.
        /// </summary>
        internal void Lock()
        {
            if (CurrentlyLocked) return;
            SetTill();
            lockedSince_ = Now;
            logProvider_.WriteTrace($"Locked at {lockedSince_:t}");
        }

        /// <summary>
        /// Asks what the time away was, then reports the resume.
        /// </summary>
        internal async System.Threading.Tasks.Task Unlock()
        {
            if (!CurrentlyLocked) return;
            var since = lockedSince_.Value;
            lockedSince_ = null;
            logProvider_.WriteTrace($"Unlocked, locked since {since:t}");
            try
            {
                await AskAfterLock(since);
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
            resume_?.Invoke();
        }

        /// <summary>
        /// Asks what the time away was: a break (work goes on now), a break going on, a new
        /// session from now, or an element of its own. Cancel counts the time away as work.
        /// </summary>
        private async System.Threading.Tasks.Task AskAfterLock(DateTime since)
        {
            var now = Now;
            if (deactivated_ || last_ == null || unfinishedBreakFrom_ != null || now - since < TimeSpan.FromMinutes(TimeItem.GranularityMin))
            {
                SetTill();
                return;
            }

            var vm = SimpleIoc.Default.CreateInstance<AskBoxViewModel>();
            vm.AskBoxType = AskBoxType.LastLock;
            vm.GetQuestion = () => ResManager.GetLanguageTextFormat(c_ResxName, "Main.LockQuestion", since, now);
            if (!await showWindow_.ShowDialogOwnWindowAsync(vm))
            {
                last_.Till = now;
                lastItemChanged_?.Invoke();
                return;
            }

            switch (vm.AskBoxAnswer)
            {
                case AskBoxAnswer.Break:
                    SetLastTimeItem(Continue(last_, now));
                    break;
                case AskBoxAnswer.BreakGoingOn:
                    unfinishedBreakFrom_ = since;
                    unfinishedBreak_?.Invoke(since);
                    break;
                case AskBoxAnswer.AddNewSession:
                    StartNew(new TimeItem(now, TimeItemTypes.Work, vm.Caption) { CostUnit = vm.SelectedCostUnit?.Key ?? 0, Task = vm.SelectedTask });
                    break;
                case AskBoxAnswer.AddElement:
                    var away = new TimeItem(since, now, TimeItemTypes.Work, vm.Caption) { CostUnit = vm.SelectedCostUnit?.Key ?? 0, Task = vm.SelectedTask };
                    addNewItem_?.Invoke(away);
                    SetLastTimeItem(Continue(last_, now));
                    break;
                default:
                    last_.Till = now;
                    break;
            }
        }

        #endregion
    }
}
