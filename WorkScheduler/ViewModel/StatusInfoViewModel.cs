/*
 * Holds the state of a progress display with a cancel button: a status text, the current and
 * maximum values, and a cancel command that calls the supplied callback. The command reports
 * itself executable once SetValue has run, and the constructor already calls it.
 */
using System;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Util;

namespace WorkScheduler.ViewModel
{
    public class StatusInfoViewModel : ViewModelBase
    {
        private string statusText_;
        private double statusValue_;
        private double maxValue_;

        private bool cancelActive_;
        private Action onCancel_;

        public StatusInfoViewModel(int value, int maxValue, Action onCancel)
        {
            this.onCancel_ = onCancel;
            this.maxValue_ = maxValue;

            // Created before SetValue below, which raises CanExecuteChanged on it and would fail
            // on a null command.
            CancelCommand = new Base.Util.DelegateCommand("", Cancel, CanCancel);

            SetValue(value);
        }

        public String StatusText
        {
            get { return statusText_; }
            set { SetField(ref statusText_, value, "StatusText"); }
        }

        public double StatusValue
        {
            get { return statusValue_; }
            private set { SetField(ref statusValue_, value, "StatusValue"); }
        }

        public double MaximumValue
        {
            get { return maxValue_; }
            private set { SetField(ref maxValue_, value, "MaximumValue"); }
        }

        public void SetValue(int value)
        {
            StatusValue = value;

            // Only the first call flips the flag and raises CanExecuteChanged; later calls just
            // update the value.
            if (!cancelActive_)
            {
                cancelActive_ = true;
                CancelCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand CancelCommand { get; private set; }

        private void Cancel(object param)
        {
            onCancel_();
        }

        private bool CanCancel(object param)
        {
            return cancelActive_;
        }
    }
}
