/*
 * Registers this plugin's defaults and components with the application. It adds Excel OLE DB
 * connection string templates and a database connection string when their keys are missing, then
 * adds default option settings with localized descriptions. It also rewrites two stored values,
 * then creates the data and export providers through SimpleIoc and registers them with their
 * plugin proxies. The created providers are kept in public static fields so that Deregister can
 * later remove the same instances from the same proxies. Register must therefore run before
 * Deregister, or those fields are still null when handed to the proxies.
 */
using System;
using WorkScheduler.Plugin.DataProvider;
using WorkScheduler.Plugin.Export;
using WorkScheduler.Plugin.Logging;

namespace WorkScheduler.Plugin
{
  using System.Collections.Generic;
  using System.Linq;
  using WorkScheduler.Base.Common;
  using WorkScheduler.Base.Interface;
  using WorkScheduler.Base.Localization;
  using WorkScheduler.Base.Model;
  using WorkScheduler.Base.Service;

  public class BasePlugin : IBasePlugin
  {
    /// <summary>
    /// Resource set name passed to ResManager by both the description and the tool tip lookups.
    /// </summary>
    public const string c_ResxName = "WorkScheduler.Plugin.General";

    /// <summary>
    /// Shared zero used as the starting value of the double fields in the model classes.
    /// </summary>
    public const double c_ZeroDouble = 0.0;

    /// <summary>
    /// Name and number of the option group built in Register for the effort recorder settings. The
    /// number also seeds the sort order of the two data settings, which therefore get 101 and 102.
    /// </summary>
    public const string c_Group_EffortRecorder = "EffortRecorder";
    public const int c_GroupNo_EffortRecorder = 100;

    /// <summary>
    /// Value list of "False" and "True" offered by the boolean options, which hold their values as
    /// these bool.ToString() strings.
    /// </summary>
    private static readonly IList<string> boolList = new List<string>() { false.ToString(), true.ToString() };

    public static FileLogger _log;
    /// <summary>
    /// These provider fields are static, so every BasePlugin instance shares them. A second
    /// Register call overwrites the references, and Deregister then removes only the most recently
    /// created providers.
    /// </summary>
    public static DataSetDataProvider _dsData;
    public static XMLDataProvider _xmlData;
    public static LiteDBDataProvider _liteDb;
    public static ExcelOLEDB _excelOLEDB;
    public static ExcelCOM _excelCOM;
    public static EffortRecorder _effortRecorder;
    public static EffortRecorderOnline _effortRecorderOnline;
    public static EffortRecorderOverview _effortRecorderOverview;

    /// <summary>
    /// Looks up the localized text under the key "Settings.&lt;setting&gt;", e.g.
    /// "Settings.DataSetDataProvider.UseGZip".
    /// </summary>
    private string GetSettingDescription (string setting)
    {
      return ResManager.GetLanguageText (c_ResxName, "Settings." + setting, null, null);
    }

    /// <summary>
    /// Same lookup with ".ToolTip" appended to the key, and string.Empty instead of null as the
    /// final argument.
    /// </summary>
    private string GetSettingToolTip (string setting)
    {
      return ResManager.GetLanguageText (c_ResxName, "Settings." + setting + ".ToolTip", null, string.Empty);
    }

    #region IBasePlugin

    /// <summary>
    /// Runs in sequence: connection strings, option defaults in blocks of sort order, rewrites of
    /// two stored values, then creation and registration of the providers.
    /// </summary>
    public void Register ()
    {
      // Running counter for SortOrder. Each block resets it to a base (100, 0, 10, 20, 30) and
      // pre-increments it for each setting, so the blocks get 101–102, 1–9, 11–14, 21–26 and
      // 31–32.
      int groupNo = 0;
      var appConfig = SimpleIoc.Default.GetInstance<IApplicationConfiguration>();

      // Each connection string is added only when its key is missing, so values already in the
      // configuration are kept. Jet 4.0 serves .xls, and ACE 12.0 serves .xlsx, .xlsb and .xlsm
      // with different Extended Properties. HDR=NO makes the first sheet row read as data, not as
      // column names.
      var key = "ExcelOLEDB_xls";
      if (!appConfig.ConnectionStrings.Contains (key))
      {
        // ${0} = file
        appConfig.ConnectionStrings.Add (new ConStringSetting (
            key,
            @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=""Excel 8.0;ReadOnly=False;HDR=NO;"";",
            "System.Data.OleDb"));
      }

      key = "ExcelOLEDB_xlsx";
      if (!appConfig.ConnectionStrings.Contains (key))
      {
        // ${0} = file
        appConfig.ConnectionStrings.Add (new ConStringSetting (
            key,
            @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=""Excel 12.0 XML;ReadOnly=False;HDR=NO;"";",
            "System.Data.OleDb"));
      }

      key = "ExcelOLEDB_xlsb";
      if (!appConfig.ConnectionStrings.Contains (key))
      {
        // ${0} = file
        appConfig.ConnectionStrings.Add (new ConStringSetting (
            key,
            @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=""Excel 12.0;ReadOnly=False;HDR=NO;"";",
            "System.Data.OleDb"));
      }

      key = "ExcelOLEDB_xlsm";
      if (!appConfig.ConnectionStrings.Contains (key))
      {
        // ${0} = file
        appConfig.ConnectionStrings.Add (new ConStringSetting (
            key,
            @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=""Excel 12.0 Macro;ReadOnly=False;HDR=NO;"";",
            "System.Data.OleDb"));
      }

      // data
      groupNo = c_GroupNo_EffortRecorder;
      // Inline list with the same two values as boolList.
      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "DataSetDataProvider.UseGZip",
          false.ToString(),
          new List<string>() { false.ToString(), true.ToString() })
      {
        Description = GetSettingDescription ("DataSetDataProvider.UseGZip"),
        SortOrder = ++groupNo,
        Group = SettingsGroup.Data
      });

      // The only setting in Register that also sets a ToolTip.
      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "GeneralExport.MakeTimesForLaw",
          false.ToString(),
          boolList)
      {
        Description = GetSettingDescription ("GeneralExport.MakeTimesForLaw"),
        ToolTip = GetSettingToolTip ("GeneralExport.MakeTimesForLaw"),
        SortOrder = ++groupNo,
        Group = SettingsGroup.Data
      });

      // EffortRecorder
      var group = new OptionSettingGroup (c_GroupNo_EffortRecorder, c_Group_EffortRecorder)
      {
        Description = GetSettingDescription ("Group." + c_Group_EffortRecorder)
      };

      // Restarts numbering inside the EffortRecorder group, so its first nine settings get
      // SortOrder 1 to 9.
      groupNo = 0;

      // The boolean settings of this group default to "False", except
      // ShowErrorOnUnknownProjectAndTask, which defaults to "True".
      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.IgnoreCertificateError",
          false.ToString(),
          boolList)
      {
        Description = GetSettingDescription ("EffortRecorderOnline.IgnoreCertificateError"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.DeleteNotUsedElements",
          false.ToString(),
          boolList)
      {
        Description = GetSettingDescription ("EffortRecorderOnline.DeleteNotUsedElements"),
        SortOrder = ++groupNo,
        Group = group
      });

      // Built without a value list, unlike the boolean settings. The default is a relative path,
      // as are those of ProjectNumberUrl and TaskUrl.
      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.RequestUrl",
          "_vti_bin/beltaTorEffortRecorderService/beltaTorEffortRecorderService.svc/GetEffortRecorderItemsJS")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.RequestUrl"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.ShowResourceGroupTask",
          false.ToString(),
          boolList)
      {
        Description = GetSettingDescription ("EffortRecorderOnline.ShowResourceGroupTask"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.ShowErrorOnUnknownProjectAndTask",
          true.ToString(),
          boolList)
      {
        Description = GetSettingDescription ("EffortRecorderOnline.ShowErrorOnUnknownProjectAndTask"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.AveragingWorkHour",
          false.ToString(),
          boolList)
      {
        Description = GetSettingDescription ("EffortRecorderOnline.AveragingWorkHour"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.UseCommentForGroupProjectAndTask",
          false.ToString(),
          boolList)
      {
        Description = GetSettingDescription ("EffortRecorderOnline.UseCommentForGroupProjectAndTask"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.ExtraInformationNames",
          "Flextime|Holiday; d.")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.ExtraInformationNames"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorder.HomeOfficeComment",
          "HO")
      {
        Description = GetSettingDescription ("EffortRecorder.HomeOfficeComment"),
        SortOrder = ++groupNo,
        Group = group
      });

      // Added only when absent, so a stored connection string and its credentials are not replaced
      // by this template with an empty User ID and Password.
      if (!appConfig.ConnectionStrings.Contains ("EffortRecorderOnline"))
      {
        appConfig.ConnectionStrings.Add (new ConStringSetting (
            "EffortRecorderOnline",
            "Data Source=project-db.example;User ID=;Password=",
            "System.Data.SqlClient",
            true));
      }

      // ProjectNumber
      groupNo = 10;

      // Project number settings start at SortOrder 11, after the counter jumps to 10, which leaves
      // a gap after the nine general settings.
      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.ProjectNumberUrl",
          "_vti_bin/beltaTorEffortRecorderService/beltaTorEffortRecorderService.svc/PutAttendance")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.ProjectNumberUrl"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.ProjectNumberGuid",
          "GUID")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.ProjectNumberGuid"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.ProjectNumberNo",
          "Name|< /")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.ProjectNumberNo"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.ProjectNumberName",
          "Name")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.ProjectNumberName"),
        SortOrder = ++groupNo,
        Group = group
      });

      // Reused as the out target of both checks below.
      string value;

      // When the stored value is exactly "Name|0-6", it is overwritten with the default just
      // registered. Any other stored value, or a missing one, is left alone. The ProjectNumberName
      // check below works the same way with "Name|8".
      if (appConfig.GetOptionAsString ("EffortRecorderOnline.ProjectNumberNo", out value) && (value == "Name|0-6"))
      {
        appConfig.SetOption ("EffortRecorderOnline.ProjectNumberNo", "Name|< /");
      }

      if (appConfig.GetOptionAsString ("EffortRecorderOnline.ProjectNumberName", out value) && (value == "Name|8"))
      {
        appConfig.SetOption ("EffortRecorderOnline.ProjectNumberName", "Name");
      }

      // Task
      groupNo = 20;

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.TaskUrl",
          "_vti_bin/beltaTorEffortRecorderService/beltaTorEffortRecorderService.svc/PutTaskHour")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.TaskUrl"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.TaskGuid",
          "GUID")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.TaskGuid"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.TaskChildGuid",
          "ChildGUID")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.TaskChildGuid"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.TaskNo",
          "")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.TaskNo"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.TaskName",
          "Name")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.TaskName"),
        SortOrder = ++groupNo,
        Group = group
      });

      // The third argument is a delegate, not a value list. It is not invoked here, so the cost
      // type provider is queried only when the delegate is called. It maps each cost type's Guid
      // string to its description, and ToDictionary throws if two cost types share a Guid. The
      // default is the Guid.Empty string.
      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.TaskDefaultChildGuid",
          Guid.Empty.ToString(), () => SimpleIoc.Default.GetInstance<IPluginProxy<ICostTypeProvider>>().Current.CostTypes.ToDictionary (x => x.Guid.ToString(), x => x.Description))
      {
        Description = GetSettingDescription ("EffortRecorderOnline.TaskDefaultChildGuid"),
        SortOrder = ++groupNo,
        Group = group
      });

      // CostType
      groupNo = 30;

      // Cost type settings take SortOrder 31 and 32.
      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.CostTypeGuid",
          "GUID")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.CostTypeGuid"),
        SortOrder = ++groupNo,
        Group = group
      });

      appConfig.DefaultOptionSettings.Add (new OptionSetting (
          "EffortRecorderOnline.CostTypeName",
          "Name")
      {
        Description = GetSettingDescription ("EffortRecorderOnline.CostTypeName"),
        SortOrder = ++groupNo,
        Group = group
      });

      // Each created provider is stored in a static field before it is registered, so Deregister
      // can hand the same instance back to the proxy.
      var plDataPro = SimpleIoc.Default.GetInstance<IPluginProxy<IDataProvider>>();
      _dsData = SimpleIoc.Default.CreateInstance<DataSetDataProvider>();
      plDataPro.Register (_dsData);
      _xmlData = SimpleIoc.Default.CreateInstance<XMLDataProvider>();
      plDataPro.Register (_xmlData);
      _liteDb = SimpleIoc.Default.CreateInstance<LiteDBDataProvider>();
      plDataPro.Register (_liteDb);

      var plExport = SimpleIoc.Default.GetInstance<IPluginProxy<IExportProvider>>();
      _excelOLEDB = SimpleIoc.Default.CreateInstance<ExcelOLEDB>();
      plExport.Register (_excelOLEDB);
      _excelCOM = SimpleIoc.Default.CreateInstance<ExcelCOM>();
      plExport.Register (_excelCOM);
      _effortRecorder = SimpleIoc.Default.CreateInstance<EffortRecorder>();
      plExport.Register (_effortRecorder);
      _effortRecorderOnline = SimpleIoc.Default.CreateInstance<EffortRecorderOnline>();
      plExport.Register (_effortRecorderOnline);
      _effortRecorderOverview = SimpleIoc.Default.CreateInstance<EffortRecorderOverview>();
      plExport.Register (_effortRecorderOverview);

      // The same EffortRecorderOnline instance that was registered for export is registered again,
      // as a synchronization provider.
      SimpleIoc.Default.GetInstance<IPluginProxy<IExportSynchronizationProvider>>().Register (_effortRecorderOnline);
    }

    /// <summary>
    /// Mirrors the provider part of Register, removing each stored instance from the proxy it was
    /// added to. Settings and connection strings added by Register are not removed.
    /// </summary>
    public void Deregister ()
    {
      var plDataPro = SimpleIoc.Default.GetInstance<IPluginProxy<IDataProvider>>();
      plDataPro.Deregister (_dsData);
      plDataPro.Deregister (_xmlData);
      plDataPro.Deregister (_liteDb);
      var plExport = SimpleIoc.Default.GetInstance<IPluginProxy<IExportProvider>>();
      plExport.Deregister (_excelOLEDB);
      plExport.Deregister (_excelCOM);
      plExport.Deregister (_effortRecorder);
      plExport.Deregister (_effortRecorderOnline);
      plExport.Deregister (_effortRecorderOverview);

      SimpleIoc.Default.GetInstance<IPluginProxy<IExportSynchronizationProvider>>().Deregister (_effortRecorderOnline);
    }

    #endregion IBasePlugin

  }
}
