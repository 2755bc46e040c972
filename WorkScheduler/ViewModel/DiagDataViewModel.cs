/*
 * Builds the list of time entries for a diagnostic view, either from every year/month node the
 * data provider reports or from one export file. It also exposes commands to close the view and to
 * sort its default collection view by start time. The constructors that take a provider create the
 * commands first and then load the data. The parameterless one only fills sample items and creates
 * no commands. ValueField and Shape just hold a label, a number and a key.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Notification;
using WorkScheduler.Base.Util;
using WorkScheduler.Model;

namespace WorkScheduler.ViewModel
{
    /// <summary>
    /// Being a struct, a ValueField taken from a list is a copy, so changing it means writing it
    /// back. ToString gives, for example, Text "Work" and Value 7.5 as "Work: 7.5h".
    /// </summary>
    internal struct ValueField
    {
        public string Text { get; set; }
        public double Value { get; set; }
        public override string ToString()
        {
            return $"{Text}: {Value}h";
        }
    }

    internal class Shape
    {
        /// <summary>
        /// valueField defaults to null, so ValueField may be null when no list is passed.
        /// </summary>
        public Shape(int key, string text, double value, IList<ValueField> valueField = null)
        {
            Key = key;
            Text = text;
            Value = value;
            ValueField = valueField;
        }

        public int Key { get; set; }
        public string Text { get; set; }
        public double Value { get; set; }
        public IList<ValueField> ValueField { get; set; }
    }

    internal class DiagDataViewModel : ViewModelBase
    {
        private readonly IMessenger messenger_;
        private readonly IDataProvider dw_;
        private readonly string file_;
        private List<TimeItem> items_;

        /// <summary>
        /// Leaves messenger_ and dw_ null and never calls CreateCommands, so all three command
        /// properties stay null here. The samples cover five days, each with 8–12 and 13–17 blocks.
        /// </summary>
        public DiagDataViewModel()
        {
            // Design constructor
            Items = new List<TimeItem>
                {
                    new TimeItem(new DateTime(2000, 1, 1, 8, 0, 0), new DateTime(2000, 1, 1, 12, 0, 0), "vormittag"),
                    new TimeItem(new DateTime(2000, 1, 1, 13, 0, 0), new DateTime(2000, 1, 1, 17, 0, 0), "nachmittag"),
                    new TimeItem(new DateTime(2000, 1, 2, 8, 0, 0), new DateTime(2000, 1, 2, 12, 0, 0), "vormittag"),
                    new TimeItem(new DateTime(2000, 1, 2, 13, 0, 0), new DateTime(2000, 1, 2, 17, 0, 0), "nachmittag"),
                    new TimeItem(new DateTime(2000, 1, 3, 8, 0, 0), new DateTime(2000, 1, 3, 12, 0, 0), "vormittag"),
                    new TimeItem(new DateTime(2000, 1, 3, 13, 0, 0), new DateTime(2000, 1, 3, 17, 0, 0), "nachmittag"),
                    new TimeItem(new DateTime(2000, 1, 4, 8, 0, 0), new DateTime(2000, 1, 4, 12, 0, 0), "vormittag"),
                    new TimeItem(new DateTime(2000, 1, 4, 13, 0, 0), new DateTime(2000, 1, 4, 17, 0, 0), "nachmittag"),
                    new TimeItem(new DateTime(2000, 1, 5, 8, 0, 0), new DateTime(2000, 1, 5, 12, 0, 0), "vormittag"),
                    new TimeItem(new DateTime(2000, 1, 5, 13, 0, 0), new DateTime(2000, 1, 5, 17, 0, 0), "nachmittag")
                };
        }

        public DiagDataViewModel(IMessenger messenger, IDataProvider dw)
        {
            messenger_ = messenger ?? throw new ArgumentNullException(nameof(messenger));
            dw_ = dw ?? throw new ArgumentNullException(nameof(dw));

            CreateCommands();
            LoadData();
        }

        /// <summary>
        /// The file must exist when the view model is built. The check runs before any command is
        /// created, so a missing file throws FileNotFoundException.
        /// </summary>
        public DiagDataViewModel(IMessenger messenger, IDataProvider dw, string file)
        {
            messenger_ = messenger ?? throw new ArgumentNullException(nameof(messenger));
            dw_ = dw ?? throw new ArgumentNullException(nameof(dw));
            file_ = file ?? throw new ArgumentNullException(nameof(file));
            if (!System.IO.File.Exists(file_))
                throw new System.IO.FileNotFoundException();

            CreateCommands();
            LoadData();
        }

        public string GetTitle()
        {
            return ResManager.GetLanguageText("WorkScheduler.General", "Diag.Title");
        }

        /// <summary>
        /// The entries are collected in a local list and assigned to Items only after every read
        /// succeeds. Any exception is shown through ExcHandler and leaves Items at its previous
        /// value, which is null on the first load.
        /// </summary>
        private void LoadData()
        {
            try
            {
                List<TimeItem> list = new List<TimeItem>();

                if (file_ == null)
                {
                    // Entries are appended node by node, in the order ReadINodes yields the nodes.
                    foreach (var item in dw_.ReadINodes())
                    {
                        EntryRef[] entries = dw_.ReadElements(item.Year, item.Month);
                        LoadData(ref list, entries);
                    }
                }
                else
                {
                    // ExportAllElements receives the path produced by PathUtil from file_, not
                    // file_ itself.
                    string f = PathUtil.GetFullPathWithoutExtension(file_);
                    EntryRef[] entries = dw_.ExportAllElements(f);
                    LoadData(ref list, entries);
                }

                Items = list;
            }
            catch (Exception ex)
            {
                ExcHandler.ShowException(ex);
            }
        }

        /// <summary>
        /// Adds one TimeItem per EntryRef, keeping the order of entries. A null array throws here
        /// and is caught by the caller's handler.
        /// </summary>
        private void LoadData(ref List<TimeItem> items, EntryRef[] entries)
        {
            foreach (var entry in entries)
            {
                items.Add(new TimeItem(entry));
            }
        }

        /// <summary>
        /// Replaced only as a whole, by LoadData.
        /// </summary>
        public List<TimeItem> Items
        {
            get
            {
                return items_;
            }
            private set
            {
                SetField(ref items_, value, nameof(Items));
            }
        }

        private void CreateCommands()
        {
            // Sends ShowViewClose(false) through the messenger.
            CloseCommand = new RelayCommand(() => { messenger_.Send(new ShowViewClose(false)); });
            LoadedCommand = new RelayCommand(() =>
                {
                    var v = CollectionViewSource.GetDefaultView(Items);
                    // Items stays null when the first read failed.
                    if (v == null) return;
                    // Clearing first keeps repeated Loaded invocations from stacking duplicate
                    // sort keys on the shared view.
                    v.SortDescriptions.Clear();
                    v.SortDescriptions.Add(new System.ComponentModel.SortDescription(nameof(TimeItem.From), System.ComponentModel.ListSortDirection.Ascending));
                });
            TestCommand = new RelayCommand(Test);
        }

        public IRelayCommand CloseCommand { get; private set; }
        public IRelayCommand LoadedCommand { get; private set; }

        #region Test


        private void Test()
        {
            // GetDefaultView returns the same view for the same list, so this is the view
            // LoadedCommand sorts.
            var items = CollectionViewSource.GetDefaultView(items_);
        }

        public IRelayCommand TestCommand { get; private set; }

        #endregion
    }
}
