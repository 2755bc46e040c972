/*
 * Backs a question dialog in which the user picks an answer and, for some answers, a cost unit and
 * task. Construction loads the active, sorted cost units, which selects the first unit and its
 * first task as defaults. Setting AskBoxType decides which answer options are shown and which
 * answer is preselected. The derived CostUnitSelectionEnabled and CostUnitSelectionShow properties
 * are refreshed through extra change notifications from the properties they depend on. The
 * question text comes from a caller-supplied delegate, and OK and Cancel only send a close message
 * carrying the dialog result through the messenger.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Notification;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;

namespace WorkScheduler.ViewModel
{
    /// <summary>
    /// Model für die Fragen des DialogAskFallAsleepView.
    /// </summary>
    class AskBoxViewModel : ViewModelBase
    {
        private Func<string> getQuestion_;
        /// <summary>
        /// These defaults match what the AskBoxType setter produces for LastLock. The setter reacts
        /// only to a change, so assigning LastLock first does not re-run that logic.
        /// </summary>
        private AskBoxType askBoxType_= AskBoxType.LastLock;
        private bool showBreak_= true;
        private bool showBreakGoingOn_ = true;
        private bool showAddElement_ = true;
        private bool showNewSession_ = true;
        private KeyedCollection<Int32, CostUnit> _costUnits;
        private AskBoxAnswer askBoxAnswer_= AskBoxAnswer.Break;
        private string question_ = "question... ?";
        private string caption_;
        private CostUnit selectedCostUnit_;
        private string selectedCostUnitText_;
        private Int32 selectedTask_;
        private string selectedTaskText_;

        public AskBoxViewModel()
            : this(new CostUnitProxy(), new Messenger())
        {
        }

        /// <summary>
        /// Allows to inject costUnit and messenger during the testing
        /// </summary>
        [PreferredConstructor]
        public AskBoxViewModel(IPluginProxy<ICostUnitProvider> costUnit, IMessenger messenger)
        {
            CostUnit = costUnit ?? throw new ArgumentNullException(paramName: nameof(costUnit));
            Messenger = messenger ?? throw new ArgumentNullException(paramName: nameof(messenger));
            // Goes through the property setter so a default cost unit and task are chosen at once.
            // First() throws if the active list is empty.
            CostUnits = CostUnitBindingList.CreateActiveWithSorting(CostUnit.Current.CostUnits);
            CreateCommands();
        }

        protected IPluginProxy<ICostUnitProvider> CostUnit { get; private set; }

        protected IMessenger Messenger { get; private set; }

        private void CreateCommands()
        {
            OkCommand = new RelayCommand(() => Messenger.TrySend(new ShowViewClose(dialogResult: true)), true);
            CancelCommand = new RelayCommand(() => Messenger.TrySend(new ShowViewClose(dialogResult: false)), true);
        }

        public Func<String> GetQuestion
        {
            get
            {
                return getQuestion_;
            }

            set
            {
                // Rejects null and refreshes at once, so Question reflects the new delegate
                // without a separate RefreshView call.
                getQuestion_ = value ?? throw new ArgumentNullException(paramName: nameof(value));
                RefreshView();
            }
        }

        public void RefreshView()
        {
            // With no delegate set, Question becomes null and replaces the placeholder text.
            Question = getQuestion_?.Invoke();
        }

        public AskBoxType AskBoxType
        {
            get
            {
                return askBoxType_;
            }
            set
            {
                // The dependent flags and the answer are recomputed only when the type actually
                // changes.
                if (SetField(ref askBoxType_, value, "AskBoxType"))
                {
                    // For LastLock all four options are shown and Break is preselected. For any
                    // other type only NewSession stays visible and BreakGoingOn is preselected.
                    ShowBreak = (askBoxType_ == AskBoxType.LastLock);
                    ShowBreakGoingOn = (askBoxType_ == AskBoxType.LastLock);
                    ShowAddElement = (askBoxType_ == AskBoxType.LastLock);
                    // Because this is always true, CostUnitSelectionShow stays true for every
                    // type.
                    ShowNewSession = true;

                    AskBoxAnswer = (askBoxType_ == AskBoxType.LastLock) ? AskBoxAnswer.Break : AskBoxAnswer.BreakGoingOn;
                }
            }
        }

        public bool ShowBreak
        {
            get { return showBreak_; }
            set
            {
                SetField(ref showBreak_, value, "ShowBreak");
            }
        }
        public bool ShowBreakGoingOn
        {
            get { return showBreakGoingOn_; }
            set { SetField(ref showBreakGoingOn_, value, "ShowBreakGoingOn"); }
        }

        public bool ShowAddElement
        {
            get { return showAddElement_; }
            set
            {
                // CostUnitSelectionShow is computed from this flag, so bindings need their own
                // notification.
                if (SetField(ref showAddElement_, value, "ShowAddElement"))
                {
                    OnPropertyChanged("CostUnitSelectionShow");
                }
            }
        }

        public bool ShowNewSession
        {
            get { return showNewSession_; }

            set
            {
                if (SetField(ref showNewSession_, value, "ShowNewSession"))
                {
                    OnPropertyChanged("CostUnitSelectionShow");
                }
            }
        }

        public AskBoxAnswer AskBoxAnswer
        {
            get
            {
                return askBoxAnswer_;
            }
            set
            {
                if (SetField(ref askBoxAnswer_, value, "AskBoxAnswer"))
                {
                    // CostUnitSelectionEnabled is computed from the answer and has no setter of
                    // its own to raise this.
                    OnPropertyChanged("CostUnitSelectionEnabled");
                }
            }
        }

        public string Question
        {
            get { return question_; }

            // Only RefreshView writes this, through the question delegate.
            private set { SetField(ref question_, value, "Question"); }
        }

        public KeyedCollection<Int32, CostUnit> CostUnits
        {
            get { return _costUnits; }
            set
            {
                // Each new collection resets the selection to its first unit.
                if (SetField(ref _costUnits, value, nameof(CostUnits)))
                {
                    // Default
                    SelectedCostUnit = _costUnits.First();
                }
            }
        }
        public bool CostUnitSelectionEnabled
        {
            // Only the AddElement and AddNewSession answers need a cost unit. Break and
            // BreakGoingOn leave the selector disabled.
            get { return AskBoxAnswer == AskBoxAnswer.AddElement || AskBoxAnswer == AskBoxAnswer.AddNewSession; }
        }
        public bool CostUnitSelectionShow
        {
            get { return ShowAddElement || ShowNewSession; }
        }

        public string Caption
        {
            get { return caption_; }
            set { SetField(ref caption_, value, "Caption"); }
        }

        public CostUnit SelectedCostUnit
        {
            get { return selectedCostUnit_; }
            set
            {
                // A null selection changes nothing else, so the previous text and task stay as
                // they were.
                if (SetField(ref selectedCostUnit_, value, "SelectedCostUnit") && null != selectedCostUnit_)
                {
                    SelectedCostUnitText = selectedCostUnit_.ToString();
                    // Defaults the task to the unit's first one; First() throws if the unit has no
                    // tasks.
                    var task = selectedCostUnit_.Tasks.First();
                    // Writes the fields directly rather than through the setters, then raises both
                    // notifications even if the values are unchanged.
                    selectedTask_ = task.Key;
                    selectedTaskText_ = task.Description;
                    OnPropertyChanged("SelectedTask");
                    OnPropertyChanged("SelectedTaskText");
                }
            }
        }

        public string SelectedCostUnitText
        {
            get { return selectedCostUnitText_; }
            set { SetField(ref selectedCostUnitText_, value, "SelectedCostUnitText"); }
        }

        public Int32 SelectedTask
        {
            get { return selectedTask_; }
            set { SetField(ref selectedTask_, value, "SelectedTask"); }
        }

        public string SelectedTaskText
        {
            get { return selectedTaskText_; }
            set { SetField(ref selectedTaskText_, value, "SelectedTaskText"); }
        }

        /// <summary>
        /// Both commands are assigned once, during construction.
        /// </summary>
        public IRelayCommand OkCommand { get; private set; }
        public IRelayCommand CancelCommand { get; private set; }
    }
}
