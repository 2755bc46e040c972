using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.Controls.Primitives;
using WorkScheduler.Util;

namespace WorkScheduler.Model
{
  [Serializable, DebuggerDisplay("{Index} / {From} - {Till} / {Type} - {IsLastTimeItem} / {CostUnit} - {Task}")]
  public class TimeItem : Base.Model.ViewModelBase, ISerializable, ITimeItem, ICloneable, IComparable<TimeItem>, IExportItem
  {
    /// <summary>
    /// Minuten-Granularität der Zeitwerte
    /// </summary>
    public static int GranularityMin { get; private set; } = 15;

    protected static IPluginProxy<ICostUnitProvider> CostUnitProvider { get; private set; }
    protected static WorkingTimeProvider WorkingTime { get; }
    protected static LogProviderProxy LogProvider { get; }

    #region Configuration

    /// <summary>
    /// Die Default-Kostenstelle für normale Arbeitszeit.
    /// </summary>
    static int DefaultCostUnit = 0;

    /// <summary>
    /// Der Default-Task für normale Arbeitszeit.
    /// </summary>
    static int DefaultTask = 0;

    /// <summary>
    /// Die Kostenstelle für Urlaub.
    /// </summary>
    static int HolidayCostUnit = 0;

    /// <summary>
    /// Der Task für Urlaub.
    /// </summary>
    static int HolidayTask = 0;

    /// <summary>
    /// Die Kostenstelle für Zeitausgleich.
    /// </summary>
    static int CompensatoryTimeOffCostUnit = 0;

    /// <summary>
    /// Der Task für Zeitausgleich.
    /// </summary>
    static int CompensatoryTimeOffTask = 0;

    /// <summary>
    /// Die Kostenstelle für Krankheit.
    /// </summary>
    static int IllCostUnit = 0;

    /// <summary>
    /// Der Task für den Krankheit.
    /// </summary>
    static int IllTask = 0;


    /// <summary>
    /// Der Kommentar für Zeitausgleich.
    /// </summary>
    static string CompensatoryTimeOffComment = "Zeitausgleich";

    /// <summary>
    /// Der Kommentar für Kind krank.
    /// </summary>
    static string ChildSickComment = "Kind krank";

    static TimeItem()
    {
      CostUnitProvider = SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>();
      WorkingTime = SimpleIoc.Default.GetInstance<WorkingTimeProvider>();
      LogProvider = SimpleIoc.Default.GetInstance<LogProviderProxy>();

      var appConf = SimpleIoc.Default.GetInstance<IApplicationConfiguration>();

      // The handler is replayed once per listed setting to fill the cache before subscribing to
      // later changes.
      AppConfig_SettingChanged(appConf, new SettingEventArgs(Base.Model.Settings.CostUnitDefault.ToString(), null, false));
      AppConfig_SettingChanged(appConf, new SettingEventArgs(Base.Model.Settings.CostUnitHoliday.ToString(), null, false));
      AppConfig_SettingChanged(appConf, new SettingEventArgs(Base.Model.Settings.CostUnitCompensatoryTimeOff.ToString(), null, false));
      AppConfig_SettingChanged(appConf, new SettingEventArgs(Base.Model.Settings.CostUnitIll.ToString(), null, false));
      AppConfig_SettingChanged(appConf, new SettingEventArgs(Base.Model.Settings.CompensatoryTimeOffComment.ToString(), null, false));
      AppConfig_SettingChanged(appConf, new SettingEventArgs(Base.Model.Settings.ChildSickComment.ToString(), null, false));
      AppConfig_SettingChanged(appConf, new SettingEventArgs(Base.Model.Settings.GranularityTimeItem.ToString(), null, false));

      // Static subscription for the application's lifetime; every later change updates the cache
      // shared by all items.
      appConf.SettingChanged += new EventHandler<SettingEventArgs>(AppConfig_SettingChanged);
    }

    /// <summary>
    /// Setzt alle gecachten Einstellungen.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private static void AppConfig_SettingChanged(object sender, SettingEventArgs e)
    {
      try
      {
        var appConf = (IApplicationConfiguration)sender;
        appConf.GetOptionAsString(e.SettingName, out string value);

        switch (e.SettingName)
        {
          case nameof(Base.Model.Settings.CostUnitDefault):
            {
              // A failed lookup throws here and leaves the previous cost unit and task in place.
              var cost = CostUnitProvider.Current.FindOverProjectnumber(value);
              DefaultCostUnit = cost.Key;
              // Active tasks sort before inactive ones, then by key. First throws on a unit
              // without tasks; the catch below then keeps the previous cached values.
              DefaultTask = cost.Tasks.OrderBy(x => x.Inactive).ThenBy(x => x.Key).First().Key;
            }
            break;
          case nameof(Base.Model.Settings.CostUnitHoliday):
            {
              var cost = CostUnitProvider.Current.FindOverProjectnumber(value);
              HolidayCostUnit = cost.Key;
              HolidayTask = cost.Tasks.OrderBy(x => x.Inactive).ThenBy(x => x.Key).First().Key;
            }
            break;
          case nameof(Base.Model.Settings.CostUnitCompensatoryTimeOff):
            {
              var cost = CostUnitProvider.Current.FindOverProjectnumber(value);
              CompensatoryTimeOffCostUnit = cost.Key;
              CompensatoryTimeOffTask = cost.Tasks.OrderBy(x => x.Inactive).ThenBy(x => x.Key).First().Key;
            }
            break;
          case nameof(Base.Model.Settings.CostUnitIll):
            {
              var cost = CostUnitProvider.Current.FindOverProjectnumber(value);
              IllCostUnit = cost.Key;
              IllTask = cost.Tasks.OrderBy(x => x.Inactive).ThenBy(x => x.Key).First().Key;
            }
            break;
          case nameof(Base.Model.Settings.CompensatoryTimeOffComment):
            CompensatoryTimeOffComment = value;
            break;
          case nameof(Base.Model.Settings.ChildSickComment):
            ChildSickComment = value;
            break;
          case nameof(Base.Model.Settings.GranularityTimeItem):
            // The step must divide 60 so every hour starts on a step boundary; 7 or 0 is rejected,
            // reset to 15 and written back to the settings.
            if (!int.TryParse(value, out int v) || v <= 0 || (60 % v) != 0)
            {
              v = 15; // Standardwert
              appConf.SetOption(e.SettingName, v);
            }
            GranularityMin = v;
            break;
          default:
            break;
        }
      }
      catch (Exception ex)
      {
        // Any failure only gets logged, so a bad setting never stops construction or the settings
        // dialog.
        LogProvider.WriteError(ex);      // Only for logging.
      }
    }
    #endregion Configuration

    /// <summary>
    /// Die Default-Kostenstelle für normale Arbeitszeit.
    /// </summary>
    int oldWorkCostUnit_ = DefaultCostUnit;
    /// <summary>
    /// Der Default-Task für normale Arbeitszeit.
    /// </summary>
    int oldWorkTask_ = DefaultTask;
    /// <summary>
    /// Fehlertext
    /// </summary>
    string error_ = string.Empty;

    public TimeItem()
    {
      // -1 marks an item not yet placed at a position.
      Index = -1;

      // Create GUID as TimeItem identifier.
      Guid = Guid.NewGuid();
    }

    /// <summary>
    /// TimeItem
    /// </summary>
    /// <param name="from"></param>
    /// <param name="till"></param>
    /// <param name="caption"></param>
    public TimeItem(DateTime from, DateTime till, string caption) : this()
    {
      From = from;
      Till = till;
      Caption = caption;
    }

    /// <summary>
    /// TimeItem
    /// </summary>
    /// <param name="from"></param>
    /// <param name="tiType"></param>
    /// <param name="caption"></param>
    public TimeItem(DateTime from, TimeItemTypes tiType, string caption = null) : this()
    {
      Type = tiType;
      From = from;
      // The field is set directly so From's adjustment is not applied against an unset end.
      _till = From;
      Caption = caption;
    }

    /// <summary>
    /// TimeItem
    /// </summary>
    /// <param name="from"></param>
    /// <param name="till"></param>
    /// <param name="tiType"></param>
    /// <param name="caption"></param>
    public TimeItem(DateTime from, DateTime till, TimeItemTypes tiType, string caption = null) : this()
    {
      Type = tiType;
      From = from;
      Till = till;
      Caption = caption;
    }


    /// <summary>
    /// TimeItem
    /// </summary>
    /// <param name="index"></param>
    /// <param name="tiType"></param>
    /// <param name="from"></param>
    /// <param name="till"></param>
    /// <param name="caption"></param>
    public TimeItem(int index, TimeItemTypes tiType, DateTime from, DateTime till, string caption) : this()
    {
      Index = index;
      Type = tiType;
      From = from;
      Till = till;
      Caption = caption;
    }

    /// <summary>
    /// TimeItem
    /// </summary>
    /// <param name="elem"></param>
    public TimeItem(EntryRef elem)
    {
      // This constructor skips the parameterless one, so Guid and Index come from the stored
      // entry.
      Index = elem.Idx;
      // Type is set first; its default span is then overwritten by From and Till.
      Type = (TimeItemTypes)elem.Type;
      // Stored times are converted to local time before rounding.
      From = elem.From.LocalDateTime;
      Till = elem.Till.LocalDateTime;
      CostUnit = elem.CostUnit;
      Task = elem.Task;
      Caption = elem.Caption;
      Guid = elem.Guid;
      HomeOffice = elem.HomeOffice;
    }

    /// <summary>
    /// Erzeugt eine Kopie des TimeItems.
    /// </summary>
    public EntryRef ToEntryRef()
    {
      return new EntryRef
      {
        Idx = Index,
        From = From,  // Kopie wird automatisch erstellt.
        Till = Till,
        Type = (int)Type,
        CostUnit = CostUnit,
        Task = Task,
        Caption = Caption,
        Guid = Guid,
        HomeOffice = HomeOffice
      };
    }

    /// <summary>
    /// Erzeugt eine Kopie des TimeItems.
    /// </summary>
    public object Clone()
    {
      // The parameterless constructor gives the copy a new Guid and Index -1; fields are copied
      // directly to avoid setter side effects.
      var ti = new TimeItem
      {
        _from = _from,
        _till = _till,
        _type = _type,
        _caption = _caption,
        _costUnit = _costUnit,
        projectNumber_ = projectNumber_,
        _task = _task,
        homeOffice_ = homeOffice_
      };
      // Display is not copied and is rebuilt from the copied fields.
      ti.SetDisplay();
      return ti;
    }

    /// <summary>
    /// A copy for exports that leave out the comment.
    /// </summary>
    public IExportItem CloneWithoutComment()
    {
      var ti = (TimeItem)Clone();
      ti._caption = string.Empty;
      ti.SetDisplay();
      return ti;
    }

    /// <summary>
    /// Only From, Till, Type and Caption are restored; cost unit, task, Guid and home office keep
    /// their defaults.
    /// </summary>
    public TimeItem(SerializationInfo info, StreamingContext ctxt)
    {
      // Type is set first; its default span is then overwritten by From and Till.
      Type = (TimeItemTypes)info.GetValue("Type", typeof(TimeItemTypes));
      From = (DateTime)info.GetValue("From", typeof(DateTime));
      // Till is set directly so the From/Till setters do not adjust it.
      _till = (DateTime)info.GetValue("Till", typeof(DateTime));
      Caption = (string)info.GetValue("Caption", typeof(string));

      // GranularityMin is static, so reading one item changes the step for all items.
      GranularityMin = (int)info.GetValue("GranularityMin", typeof(int));
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("From", _from);
      info.AddValue("Till", _till);
      info.AddValue("Type", _type);
      info.AddValue("Caption", _caption);

      // Stores the current step with each item, restored on deserialization.
      info.AddValue("GranularityMin", GranularityMin);
    }

    /// <summary>
    /// Property-Namen verifizieren.
    /// </summary>
    public override void VerifyPropertyName(string propertyName)
    {
      // FromDay and TillDay are raised as change events without matching properties, so they are
      // exempted from the check.
      if (propertyName == "FromDay") return;
      if (propertyName == "TillDay") return;

      // Falls nun vergessen wurde das Property umzubennenen, tritt hier ein Fehler auf.
      base.VerifyPropertyName(propertyName);
    }

    /// <summary>
    /// Wandelt das übergebene Datum in seine Granularity um.
    /// </summary>
    DateTime GetInGranularity(DateTime date)
    {
      int mod = date.Minute % GranularityMin;
      int minutes = date.Minute / GranularityMin;
      var dt = new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0);
      // Rounds to the nearest step and drops seconds; a remainder of exactly half a step rounds
      // down. With 15: 10:07 gives 10:00, 10:08 gives 10:15, 10:53 gives 11:00.
      return dt.AddMinutes(GranularityMin * (minutes + ((mod > (GranularityMin / 2)) ? 1 : 0)));
    }

    /// <summary>
    /// Berechnet die Arbeitszeit für den übergebenen Tag.
    /// </summary>
    double GetWorkingTimeForDay(DateTime date)
    {
      return WorkingTime.CalcWorkingTimes[date.DayOfWeek];
    }

    public int Index { get; set; }

    public bool IsLastTimeItem
    {
      get => isLastTimeItem_;
      set => SetField(ref isLastTimeItem_, value);
    }
    bool isLastTimeItem_ = false;

    /// <summary>
    /// From des TimeItems
    /// </summary>
    public DateTime From
    {
      get => _from;
      set
      {
        DateTime newValue = GetInGranularity(value);  // Zeit muss mit Granularität übereinstimmen.
        if (_from != newValue)
        {
          DateTime oldValue = _from;
          _from = newValue;

          // A start after the end drags the end along; the Till setter then finds nothing earlier
          // and stops the recursion.
          if (_from > _till)
            Till = _from;
          else if (_type != TimeItemTypes.Work && _type != TimeItemTypes.Break)
          {
            // Nur TimeItems welche nicht Pause und nicht Arbeits-Tasks sind bekommen DateTimes zugewiesen.
            // Es sollten aber immer die TimeItemDurationen bleiben (Also neuen Tag setzen falls es sich über zwei Tage aufteilt.)
            var till = _till;
            // Non-work entries are moved to the new start day while keeping their end time of day,
            // so the entry never spans two days.
            if (_from.Date != till.Date)
              till = _from.Date + till.TimeOfDay;
            if (_from > till)
              till = _from;
            Till = till;
          }

          // FromDay is raised only when the date part changes, for bindings showing the day.
          if (_from.Date != oldValue.Date)
            OnPropertyChanged("FromDay");
          OnPropertyChanged("From");
          OnPropertyChanged("Duration");
        }
      }
    }
    private DateTime _from;

    /// <summary>
    /// Till des TimeItems
    /// </summary>
    public DateTime Till
    {
      get => _till;
      set
      {
        DateTime newValue = GetInGranularity(value);  // Zeit muss mit Granularität übereinstimmen.
        if (_till != newValue)
        {
          _till = newValue;

          // An end before the start drags the start along, mirroring the From setter.
          if (_till < _from)
            From = _till;
          else if (_type != TimeItemTypes.Work && _type != TimeItemTypes.Break)
          {
            // Nur TimeItems welche nicht Pause und nicht Arbeits-Tasks sind bekommen DateTimes zugewiesen.
            // Es sollten aber immer die TimeItemDurationen bleiben (Also neuen Tag setzen falls es sich über zwei Tage aufteilt.)
            var from = _from;
            // Keeps the start time of day but moves it onto the end's date.
            if (from.Date != _till.Date)
              from = _till.Date + from.TimeOfDay;
            if (_till < from)
              from = _till;
            From = from;
          }

          OnPropertyChanged("Till");
          OnPropertyChanged("Duration");
        }
      }
    }
    private DateTime _till;

    /// <summary>
    /// Dauer des TimeItems
    /// </summary>
    public TimeSpan Duration { get { return _till - _from; } }

    /// <summary>
    /// Art des TimeItems.
    /// </summary>
    public TimeItemTypes Type
    {
      get => _type;
      set
      {
        if (_type != value)
        {
          if (_type == TimeItemTypes.Work)
          {
            // The work booking is saved when leaving Work so switching back restores cost unit,
            // task and home office.
            oldWorkCostUnit_ = _costUnit;
            oldWorkTask_ = _task;
            oldHomeOffice_ = homeOffice_;
          }
          _type = value;

          // Fields are written directly, skipping the setters' side effects, so all change events
          // are raised explicitly below.
          switch (_type)
          {
            case TimeItemTypes.Break:
              _costUnit = 0;
              _task = 0;
              homeOffice_ = false;
              break;
            case TimeItemTypes.Work:
              _costUnit = oldWorkCostUnit_;
              projectNumber_ = CostUnitProvider.Current.CostUnits.TryGetValue(_costUnit, out var workCost) ? workCost.Projectnumber : string.Empty;
              _task = oldWorkTask_;
              homeOffice_ = oldHomeOffice_;
              break;
            case TimeItemTypes.Holiday:
              _costUnit = HolidayCostUnit;
              _task = HolidayTask;
              break;
            case TimeItemTypes.CompensatoryTimeOff:
              _costUnit = CompensatoryTimeOffCostUnit;
              _task = CompensatoryTimeOffTask;
              Caption = CompensatoryTimeOffComment;
              break;
            case TimeItemTypes.Ill:
              _costUnit = IllCostUnit;
              _task = IllTask;
              break;
            case TimeItemTypes.ChildSick:
              _costUnit = 0;
              _task = 0;
              Caption = ChildSickComment;
              break;
            case TimeItemTypes.OfficialHoliday:
              _costUnit = 0;
              _task = 0;
              break;
            default:
              break;
          }

          if (_type != TimeItemTypes.Break && _type != TimeItemTypes.Work)
          {
            // Erstes mal in der Arbeitszeit Eintrag erstellen.
            _from = GetInGranularity(_from.Date + WorkingTime.WorkingTimes[_from.DayOfWeek].From);
            _till = GetInGranularity(_from.AddHours(GetWorkingTimeForDay(_from)).AddMinutes(GranularityMin / 2.0));
            homeOffice_ = false;  // Auf false setzen, falls von Arbeitszeit auf was anderes gewechselt wird.
          }

          // Cached texts are cleared so the next read looks them up again for the new cost unit
          // and task.
          costUnitText_ = null;
          taskText_ = null;
          OnPropertyChanged("Type");
          OnPropertyChanged("From");
          OnPropertyChanged("Till");
          OnPropertyChanged("Duration");
          OnPropertyChanged("CostUnit");
          OnPropertyChanged("CostUnitCaption");
          OnPropertyChanged("CostUnitText");
          OnPropertyChanged("Task");
          OnPropertyChanged("TaskCaption");
          OnPropertyChanged("TaskText");
          OnPropertyChanged("HomeOffice");
          SetDisplay();
        }
      }
    }
    private TimeItemTypes _type;

    /// <summary>
    /// Benutzer definiertes Label.
    /// </summary>
    public string Caption
    {
      get => _caption;
      set
      {
        if (SetField(ref _caption, value))
          SetDisplay();
      }
    }
    private string _caption;

    /// <summary>
    /// Kostenstelle
    /// </summary>
    /// <returns></returns>
    public int CostUnit
    {
      get => _costUnit;
      set
      {
        // Only Work entries accept a new cost unit; for other types the event is raised again so a
        // binding falls back to the current value.
        if (_type == TimeItemTypes.Work)
        {
          if (_costUnit != value)
          {
            _costUnit = value;
            costUnitText_ = null;

            // An unknown cost unit clears the project number and task.
            if (!CostUnitProvider.Current.CostUnits.Contains(_costUnit))
            {
              projectNumber_ = string.Empty;
              _task = 0;
            }
            else
            {
              CostUnit cost = CostUnitProvider.Current.CostUnits[_costUnit];
              projectNumber_ = cost.Projectnumber;
              // Picks the active task with the lowest key; without any active task, task 0.
              _task = (from x in cost.Tasks where x.Inactive == false select x).OrderBy(x => x.Key).FirstOrDefault()?.Key ?? 0;
            }

            taskText_ = null;

            OnPropertyChanged("CostUnit");
            OnPropertyChanged("ProjectNumber");
            OnPropertyChanged("Task");
            OnPropertyChanged("TaskCaption");
            OnPropertyChanged("TaskText");
            SetDisplay();
          }
        }
        else
          OnPropertyChanged("CostUnit");
      }
    }
    private int _costUnit;

    /// <summary>
    /// Project number of the cost unit; derived from it, so the XML import leaves it out.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public string ProjectNumber
    {
      get => projectNumber_;
      private set => SetField(ref projectNumber_, value);
    }
    private string projectNumber_;

    /// <summary>
    /// Task
    /// </summary>
    public int Task
    {
      get => _task;
      set
      {
        if (SetField(ref _task, value))
        {
          taskText_ = null;
          OnPropertyChanged("TaskCaption");
          OnPropertyChanged("TaskText");
          SetDisplay();
        }
      }
    }
    private int _task;

    /// <summary>
    /// Die Beschreibung der Kostenstelle.
    /// </summary>
    public string CostUnitCaption
    {
      get
      {
        if (CostUnitProvider.Current.CostUnits.Contains(_costUnit))
          return CostUnitProvider.Current.CostUnits[_costUnit].Description;
        return null;
      }
    }

    private string costUnitText_;

    public string CostUnitText
    {
      get
      {
        if (costUnitText_ == null)
        {
          if (CostUnitProvider.Current.CostUnits.Contains(_costUnit))
            costUnitText_ = CostUnitProvider.Current.CostUnits[_costUnit].ToString();
          else
            costUnitText_ = string.Format("{0:000000} #NotFound#", _costUnit);
        }

        return costUnitText_;
      }
      // Eingabe an bindenden Control wird ignoriert.
      set { }
    }

    /// <summary>
    /// Die Beschreibung des Tasks.
    /// </summary>
    public string TaskCaption
    {
      get
      {
        if (CostUnitProvider.Current.CostUnits.Contains(_costUnit))
        {
          CostUnit cost = CostUnitProvider.Current.CostUnits[_costUnit];
          if (cost.Tasks.Contains(_task))
            return cost.Tasks[_task].Description;
        }
        return null;
      }
    }

    private string taskText_;

    public string TaskText
    {
      get
      {
        if (taskText_ == null)
        {
          if (CostUnitProvider.Current.CostUnits.Contains(_costUnit) && CostUnitProvider.Current.CostUnits[_costUnit].Tasks.TryGetValue(_task, out Task task))
            taskText_ = task.Description;
          else
            taskText_ = string.Format("{0} #NotFound#", _task);
        }

        return taskText_;
      }
      // Eingabe an bindenden Control wird ignoriert.
      set { }
    }

    /// <summary>
    /// GUID
    /// </summary>
    public Guid Guid
    {
      get => _guid;
      set => SetField(ref _guid, value);
    }
    private Guid _guid;

    /// <summary>
    /// Home-Office
    /// </summary>
    public bool HomeOffice
    {
      get => homeOffice_;
      set => SetField(ref homeOffice_, value);
    }
    private bool homeOffice_;
    private bool oldHomeOffice_;

    void SetDisplay()
    {
      // Without a caption, cost unit and task descriptions are shown; otherwise the project number
      // zero-padded to six digits precedes the caption.
      Display = (string.IsNullOrEmpty(_caption)) ? CostUnitCaption + " - " + TaskCaption : string.Format("[{0:000000}] {1}", projectNumber_, _caption);
    }

    public string Display
    {
      get => display_;
      set => SetField(ref display_, value);
    }
    private string display_;

    public string Error
    {
      get => error_;
      set => SetField(ref error_, value);
    }

    /// <summary>
    /// Vergleicht zwei TimeItems. Gleich sind sie bei gleichem Index und gleicher GUID, sonst entscheidet der From.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public int CompareTo(TimeItem other)
    {
      // Equal only with both Index and Guid equal; otherwise an equal From sorts as greater, so 0
      // never results for distinct items.
      if (Index == other.Index && Guid == other.Guid)
      {
        return 0;
      }
      if (From < other.From)
      {
        return -1;
      }
      return 1;
    }
  }
}
