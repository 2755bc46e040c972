/*
 * Exports one day of WorkScheduler time items to an Effort Recorder web service and reads project
 * numbers, tasks, cost types and account details back from it. An export first rebuilds two
 * pending lists: working times through SetWorkingTime and task hours through SetCostUnitTask. It
 * then reads what the server already holds for that date and reconciles both lists against it.
 * Existing entries are reused by their IDs, surplus server entries are deleted or reported, and
 * the result is posted entry by entry. All requests go through one EffortRecorderConnection, which
 * is rebuilt from the stored connection string whenever that string changes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security;
using System.Windows;
using Newtonsoft.Json.Linq;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.Model;
using WorkScheduler.Plugin.Common;
using WorkScheduler.Plugin.Model;

namespace WorkScheduler.Plugin.Export
{
    /// <summary>
    /// Übertragung der Zeit ins Effort Recorder.
    /// </summary>
    public class EffortRecorderOnline : EffortRecorder, IExportSynchronizationProvider, IExportSynchronizationProviderExtraInformation
    {
        /// <summary>
        /// Used both as the PluginName and as the key into the application's connection strings in
        /// ReadConnectionInformation.
        /// </summary>
        internal const string c_PluginName = "EffortRecorderOnline";

        /// <summary>
        /// Option keys are built as "EffortRecorderOnline." plus a suffix, e.g.
        /// "EffortRecorderOnline.RequestUrl". The field-name settings below hold '|'-separated
        /// lists of candidate JSON property names, which are split and handed to
        /// EffortRecorderFacade.GetJObjectValue.
        /// </summary>
        public const string SettingIgnoreCertificateError = nameof(EffortRecorderOnline) + ".IgnoreCertificateError";
        public const string SettingDeleteNotUsedElements = nameof(EffortRecorderOnline) + ".DeleteNotUsedElements";

        public const string SettingRequestUrl = nameof(EffortRecorderOnline) + ".RequestUrl";
        public const string SettingShowResourceGroupTask = nameof(EffortRecorderOnline) + ".ShowResourceGroupTask";
        public const string SettingShowErrorOnUnknownProjectAndTask = nameof(EffortRecorderOnline) + ".ShowErrorOnUnknownProjectAndTask";
        public const string SettingAveragingWorkHour = nameof(EffortRecorderOnline) + ".AveragingWorkHour";
        public const string SettingUseCommentForGroupProjectAndTask = nameof(EffortRecorderOnline) + ".UseCommentForGroupProjectAndTask";
        public const string SettingProjectNumberUrl = nameof(EffortRecorderOnline) + ".ProjectNumberUrl";
        public const string SettingProjectNumberGuid = nameof(EffortRecorderOnline) + ".ProjectNumberGuid";
        public const string SettingProjectNumberNo = nameof(EffortRecorderOnline) + ".ProjectNumberNo";
        public const string SettingProjectNumberName = nameof(EffortRecorderOnline) + ".ProjectNumberName";
        public const string SettingTaskUrl = nameof(EffortRecorderOnline) + ".TaskUrl";
        public const string SettingTaskGuid = nameof(EffortRecorderOnline) + ".TaskGuid";
        public const string SettingTaskChildGuid = nameof(EffortRecorderOnline) + ".TaskChildGuid";
        public const string SettingTaskNo = nameof(EffortRecorderOnline) + ".TaskNo";
        public const string SettingTaskName = nameof(EffortRecorderOnline) + ".TaskName";
        public const string SettingTaskDefaultChildGuid = nameof(EffortRecorderOnline) + ".TaskDefaultChildGuid";
        public const string SettingCostTypeGuid = nameof(EffortRecorderOnline) + ".CostTypeGuid";
        public const string SettingCostTypeName = nameof(EffortRecorderOnline) + ".CostTypeName";
        public const string SettingExtraInformationNames = nameof(EffortRecorderOnline) + ".ExtraInformationNames";

        /// <summary>
        /// Name of the setting whose change makes the handler drop and rebuild the connection, e.g.
        /// "ConnectionString_EffortRecorderOnline". The connection itself is looked up under
        /// c_PluginName.
        /// </summary>
        private static readonly string SettingName_ConnectionString = $"ConnectionString_{nameof(EffortRecorderOnline)}";

        /// <summary>
        /// Resource keys in the "WorkScheduler.Plugin.General" text group, turned into localized
        /// messages by ResManager.
        /// </summary>
        const string clk_Exception_AttendanceNotAllowedToEdit = "EffortRecorderOnline.Exception.AttendanceNotAllowedToEdit";
        const string clk_Exception_TaskHourNotAllowedToEdit = "EffortRecorderOnline.Exception.TaskHourNotAllowedToEdit";
        public const string clk_Exception_ProjectnumberNotFound = "EffortRecorderOnline.Exception.ProjectnumberNotFound";
        public const string clk_Exception_TaskNotFound = "EffortRecorderOnline.Exception.TaskNotFound";
        const string clk_Exception_ProjectnumberHasNoGuid = "EffortRecorderOnline.Exception.ProjectnumberHasNoGuid";
        const string clk_Exception_TaskHasNoGuid = "EffortRecorderOnline.Exception.TaskHasNoGuid";
        const string clk_Excpetion_TaskHasNoChildGuid = "EffortRecorderOnline.Exception.TaskHasNoChildGuid";

        /// <summary>
        /// Status words inserted by GetErrorName to tell whether a failed request was a create,
        /// update or delete.
        /// </summary>
        const string clk_Error_Create = "EffortRecorderOnline.Error.Create";
        const string clk_Error_Update = "EffortRecorderOnline.Error.Update";
        const string clk_Error_Delete = "EffortRecorderOnline.Error.Delete";

        const string clk_Error_TaskHour = "EffortRecorderOnline.Error.TaskHour";
        const string clk_Error_WorkingTime = "EffortRecorderOnline.Error.WorkingTime";

        const string clk_Error_NotDeletedTaskHour = "EffortRecorderOnline.Error.NotDeletedTaskHour";
        const string clk_Error_NotDeletedWorkingTime = "EffortRecorderOnline.Error.NotDeletedWorkingTime";

        /// <summary>
        /// Both dependencies are required; the constructor throws ArgumentNullException on null.
        /// </summary>
        private readonly LogProviderProxy logProvider_;
        private readonly IPluginProxy<ICostUnitProvider> costUnitProvider_;

        /// <summary>
        /// Mirrors the DeleteNotUsedElements option. When true, server entries with no local
        /// counterpart are deleted; otherwise they are counted and reported in a message box.
        /// </summary>
        private bool deleteNotUsedElements_ = false;
        /// <summary>
        /// Replaced, not reused, every time the connection string setting changes.
        /// </summary>
        private EffortRecorderConnection connection_;

        /// <summary>
        /// Per-export buffers: ExportOneDay recreates them, the Set* overrides append to them, and
        /// the Send* methods consume them.
        /// </summary>
        private List<EffortRecorderWorkingTime> exportingWorkingTimes_;
        private List<EffortRecorderTaskHour> exportingTaskHours_;

        public EffortRecorderOnline(IApplicationConfiguration applicationConfiguration, IShowWindow showWindow, LogProviderProxy logProvider, IPluginProxy<ICostUnitProvider> costUnitProvider)
            : base(applicationConfiguration, showWindow)
        {
            // Null checks happen before the event subscription, so a failed construction never
            // leaves a handler attached.
            this.logProvider_ = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
            this.costUnitProvider_ = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider));

            this.ApplicationConfiguration.SettingChanged += this.ApplicationConfiguration_SettingChanged;
            // Calls the handler once by hand with the current option value, so
            // deleteNotUsedElements_ starts in sync with the configuration and not only after the
            // first change. bool.Parse needs the stored value to be "True" or "False".
            this.ApplicationConfiguration_SettingChanged(this.ApplicationConfiguration, new SettingEventArgs(EffortRecorderOnline.SettingDeleteNotUsedElements, this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingDeleteNotUsedElements), false));

            // Runs last, after the handler is attached, so the connection exists before any
            // Connect call.
            this.ReadConnectionInformation();
        }

        void ApplicationConfiguration_SettingChanged(object sender, SettingEventArgs e)
        {
            // A connection string change only disconnects and rebuilds the connection object; a
            // later Connect call is still needed to reopen it.
            if (e.SettingName == SettingName_ConnectionString)
            {
                this.Disconnect();
                this.ReadConnectionInformation();
            }
            else if (e.SettingName == EffortRecorderOnline.SettingDeleteNotUsedElements)
            {
                this.deleteNotUsedElements_ = bool.Parse(e.NewValue);
            }
        }

        /// <summary>
        /// Takes the host, user and password out of a SQL-style connection string and builds a new
        /// EffortRecorderConnection from them. A missing entry for c_PluginName is not handled
        /// here.
        /// </summary>
        private void ReadConnectionInformation()
        {
            ConStringSetting conString = this.ApplicationConfiguration.ConnectionStrings[c_PluginName];
            var builder = new SqlConnectionStringBuilder(conString.ConnectionString);
            // PasswordEncrypted decides whether the Password part is stored encrypted and must
            // first go through Crypt.DecryptString.
            string password = conString.PasswordEncrypted ? Crypt.DecryptString(builder.Password) : builder.Password;

            var securePassword = new SecureString();
            // The plain-text password is copied character by character into a SecureString, the
            // form the connection accepts.
            foreach (char c in password)
            {
                securePassword.AppendChar(c);
            }

            this.connection_ = new EffortRecorderConnection(this.logProvider_, builder.DataSource, builder.UserID, securePassword, null);
        }

        public override string PluginName
        {
            get { return EffortRecorderOnline.c_PluginName; }
        }

        /// <summary>
        /// Wird für jedes PlugIn aufgerufen bevor Connect()
        /// </summary>
        /// <returns>Wenn true, dann soll AppConfig gespeichert werden</returns>
        public override bool OnConnectionStringChanged()
        {
            // Always asks the host to save the application configuration.
            return true;
        }

        protected override bool UseAveragingWorkingTimes
        {
            get
            {
                bool useAverage;
                // An absent or unparsable option counts as false, so averaging is used only when
                // the option explicitly reads true.
                return bool.TryParse(this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingAveragingWorkHour), out useAverage) && useAverage;
            }
        }

        public override bool Connect()
        {
            // The base class connects first. The Effort Recorder connection is opened afterwards,
            // and its outcome does not change the returned value.
            bool result = base.Connect();

            this.connection_.Connect();

            return result;
        }

        public override void Disconnect()
        {
            // The null-conditional lets Disconnect run safely before a connection has been built.
            this.connection_?.Disconnect();
        }

        public override bool IsConnected()
        {
            return this.connection_?.IsConnected ?? false;
        }

        /// <summary>
        /// Builds the localized error text for a failed task-hour request. A null lDuration marks a
        /// delete, an empty strTaskHourID a create, anything else an update.
        /// </summary>
        private static string GetErrorName(EffortRecorderTaskHour reqTaskHour)
        {
            var sStatus = "<none>";
            double ddTimeSpan = 0;

            if (!reqTaskHour.lDuration.HasValue)
            {
                sStatus = ResManager.GetLanguageText("WorkScheduler.Plugin.General", clk_Error_Delete);
            }
            else
            {
                // lDuration is in minutes and is shown in hours, e.g. 90 minutes gives 1.5. A
                // delete keeps 0.
                ddTimeSpan = reqTaskHour.lDuration.Value / 60.0;

                if (reqTaskHour.strTaskHourID == "")
                {
                    sStatus = ResManager.GetLanguageText("WorkScheduler.Plugin.General", clk_Error_Create);
                }
                else
                {
                    sStatus = ResManager.GetLanguageText("WorkScheduler.Plugin.General", clk_Error_Update);
                }
            }

            return ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", clk_Error_TaskHour, sStatus, reqTaskHour.strDate, reqTaskHour.CostUnitDescription, reqTaskHour.TaskHourDescription, ddTimeSpan, reqTaskHour.strTaskHourID);
        }

        /// <summary>
        /// Same status rule as the task-hour overload, keyed on strAttendanceID. The entry's Enter
        /// and Exit times are reported in place of a duration.
        /// </summary>
        private static string GetErrorName(EffortRecorderWorkingTime reqWorkTime)
        {
            string sStatus = "<none>";

            if (!reqWorkTime.lDuration.HasValue)
            {
                sStatus = ResManager.GetLanguageText("WorkScheduler.Plugin.General", clk_Error_Delete);
            }
            else if (reqWorkTime.strAttendanceID == "")
            {
                sStatus = ResManager.GetLanguageText("WorkScheduler.Plugin.General", clk_Error_Create);
            }
            else
            {
                sStatus = ResManager.GetLanguageText("WorkScheduler.Plugin.General", clk_Error_Update);
            }

            return ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", clk_Error_WorkingTime, sStatus, reqWorkTime.strDate, EffortRecorderFacade.ToTimespanString(reqWorkTime.Enter), EffortRecorderFacade.ToTimespanString(reqWorkTime.Exit), reqWorkTime.strAttendanceID);
        }

        /// <summary>
        /// Asks the server for the attendances and task hours it already holds for exportDate. The
        /// result is the reference state that the Send* methods reconcile against.
        /// </summary>
        internal EffortRecorderRequestResult ReadExportedData(DateTime exportDate, bool onlyWorkingHours)
        {
            string url = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingRequestUrl);
            var reqEffortRecorder = new EffortRecorderRequest(exportDate);

            reqEffortRecorder.updateFlagProperty.GetAttendances = true;
            reqEffortRecorder.updateFlagProperty.GetTaskHours = true;

            var results = this.connection_.SyncExecute(url, reqEffortRecorder).ToObject<EffortRecorderRequestResult>();
            if (onlyWorkingHours)
            {
                // Drops task hours not flagged IsWorkingHour, so later matching ignores them.
                results.TaskHours.RemoveAll(x => !x.IsWorkingHour);
            }

            return results;
        }

        #region Export from WorkScheduler to Effort Recorder

        void IExportSynchronizationProvider.ExportDate(int day, int month, int year, System.Collections.IList elems)
        {
            var date = new DateTime(year, month, day);
            // Keeps only TimeItem entries whose From lies on the requested date and orders them by
            // start time before the day export.
            var dayElems = elems.OfType<TimeItem>().Where(x => x.From.Date == date).OrderBy(x => x.From).ToList();

            this.ExportOneDay(date, dayElems);
        }

        #endregion

        #region IExportSynchronizationProvider
        IEnumerable<CostUnit> IExportSynchronizationProvider.ReadProjectNumbers()
        {
            // Uses today's date as the reference date for the project list.
            return ((IExportSynchronizationProvider)this).ReadProjectNumbers(DateTime.Today);
        }

        IEnumerable<CostUnit> IExportSynchronizationProvider.ReadProjectNumbers(DateTime selectedDate)
        {
            string url = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingRequestUrl);

            var reqEffortRecorder = new EffortRecorderRequest(selectedDate);
            bool showResourceGroupTask;
            if (bool.TryParse(this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingShowResourceGroupTask), out showResourceGroupTask) && showResourceGroupTask)
            {
                // The ShowResourceGroupTask option only sets this filter flag. It must parse as
                // true, and anything else leaves the flag untouched.
                reqEffortRecorder.effortRecorderProperty.lFilterflags = 1;
            }

            reqEffortRecorder.updateFlagProperty.GetProjectsOnly = true;

            JObject result = this.connection_.SyncExecute(url, reqEffortRecorder);

            // Each setting may name several alternative JSON properties separated by '|'.
            string[] guids = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingProjectNumberGuid).Split('|');
            string[] nos = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingProjectNumberNo).Split('|');
            string[] names = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingProjectNumberName).Split('|');

            // Walks the response along the listed property names; a missing key or non-object step
            // yields null, which leads to an empty list instead of an exception.
            var path = new[] { "GetProjectsOnlyResult" };
            JContainer cur = result;
            foreach (string key in path)
            {
                var obj = cur as JObject;
                if (obj != null && obj.ContainsKey(key))
                {
                    cur = (JContainer)obj[key];
                }
                else
                {
                    cur = null;
                    break;
                }
            }

            var costUnits = new List<CostUnit>();

            var resultElements = cur as JArray;
            if (resultElements != null)
            {
                foreach (JObject elem in resultElements)
                {
                    string strNo = string.Empty;
                    string s = EffortRecorderFacade.GetJObjectValue(elem, nos);
                    if (!string.IsNullOrEmpty(s))
                    {
                        // Project numbers are trimmed; a missing value becomes an empty string.
                        strNo = s.Trim();
                    }

                    Guid guid = Guid.Empty;
                    s = EffortRecorderFacade.GetJObjectValue(elem, guids);
                    if (!string.IsNullOrEmpty(s))
                    {
                        // A present but malformed GUID throws from Guid.Parse, while a missing one
                        // stays Guid.Empty. SetCostUnitTask later skips or rejects Guid.Empty.
                        guid = Guid.Parse(s);
                    }

                    string name = EffortRecorderFacade.GetJObjectValue(elem, names);

                    var c = new CostUnit
                    {
                        Projectnumber = strNo,
                        Guid = guid,
                        Description = name
                    };

                    costUnits.Add(c);
                }
            }

            return costUnits;
        }

        IEnumerable<WorkScheduler.Base.Model.Task> IExportSynchronizationProvider.ReadTasksForCostUnit(int projectNumber)
        {
            // Returns null, not an empty list, when the project number is unknown to the current
            // cost-unit provider. Callers must tell this apart from "no tasks".
            if (!this.costUnitProvider_.Current.CostUnits.Contains(projectNumber))
            {
                return null;
            }

            CostUnit costUnit = this.costUnitProvider_.Current.CostUnits[projectNumber];

            var reqEffortRecorder = new EffortRecorderRequest();
            bool showResourceGroupTask;
            if (bool.TryParse(this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingShowResourceGroupTask), out showResourceGroupTask) && showResourceGroupTask)
            {
                reqEffortRecorder.effortRecorderProperty.lFilterflags = 1;
            }

            // The server is queried by the project's GUID as read through ReadProjectNumbers, not
            // by its number.
            reqEffortRecorder.effortRecorderProperty.strProjectID = EffortRecorderFacade.ToGuidString(costUnit.Guid);
            reqEffortRecorder.effortRecorderProperty.Options = "mandant:|";
            reqEffortRecorder.updateFlagProperty.GetTasks = true;
            JObject result = this.connection_.SyncExecute(this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingRequestUrl), reqEffortRecorder);

            string[] guids = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingTaskGuid).Split('|');
            string[] childGuids = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingTaskChildGuid).Split('|');
            string[] nos = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingTaskNo).Split('|');
            string[] names = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingTaskName).Split('|');

            Guid defaultChildGuid;
            // A missing or malformed default child GUID falls back to Guid.Empty.
            if (!Guid.TryParse(this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingTaskDefaultChildGuid), out defaultChildGuid))
            {
                defaultChildGuid = Guid.Empty;
            }

            // The JObject indexer gives null for a missing key, so the as-cast below turns an
            // absent or non-array result into an empty task list.
            JToken resultElements = result["GetTasksResult"];

            var tasks = new List<WorkScheduler.Base.Model.Task>();
            var arr = resultElements as JArray;
            if (arr != null)
            {
                foreach (JObject elem in arr)
                {
                    int no = 0;
                    string s = EffortRecorderFacade.GetJObjectValue(elem, nos);
                    if (!string.IsNullOrEmpty(s))
                    {
                        no = int.Parse(s);
                    }

                    Guid guid = Guid.Empty;
                    s = EffortRecorderFacade.GetJObjectValue(elem, guids);
                    if (!string.IsNullOrEmpty(s))
                    {
                        guid = Guid.Parse(s);
                    }

                    Guid childGuid = Guid.Empty;
                    s = EffortRecorderFacade.GetJObjectValue(elem, childGuids);
                    if (!string.IsNullOrEmpty(s))
                    {
                        childGuid = Guid.Parse(s);
                    }

                    // Tasks without their own child GUID inherit the configured default, e.g. an
                    // empty child field with a configured default yields that default. If neither
                    // exists, SetCostUnitTask later treats the task as lacking a child GUID.
                    if (Guid.Empty == childGuid)
                    {
                        childGuid = defaultChildGuid;
                    }

                    string name = EffortRecorderFacade.GetJObjectValue(elem, names);

                    var p = new WorkScheduler.Base.Model.Task
                    {
                        Guid = guid,
                        ChildGuid = childGuid,
                        Description = name
                    };

                    tasks.Add(p);
                }
            }

            return tasks;
        }

        IEnumerable<CostType> IExportSynchronizationProvider.ReadCostTypes()
        {
            string url = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingRequestUrl);

            var reqEffortRecorder = new EffortRecorderRequest();

            reqEffortRecorder.updateFlagProperty.GetCostTypes = true;

            JObject result = this.connection_.SyncExecute(url, reqEffortRecorder);

            string[] resultGuids = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingCostTypeGuid).Split('|');
            string[] resultNames = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingCostTypeName).Split('|');

            var path = new[] { "GetCostTypesResult" };
            JContainer cur = result;
            foreach (string key in path)
            {
                var obj = cur as JObject;
                if (obj != null && obj.ContainsKey(key))
                {
                    cur = (JContainer)obj[key];
                }
                else
                {
                    cur = null;
                    break;
                }
            }

            var costUnits = new List<CostType>();

            Guid defaultChildGuid;
            if (!Guid.TryParse(this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingTaskDefaultChildGuid), out defaultChildGuid))
            {
                defaultChildGuid = Guid.Empty;
            }

            // Add empty default on first position.
            costUnits.Add(new CostType(defaultChildGuid, "<none>"));

            var resultElements = cur as JArray;
            if (resultElements != null)
            {
                foreach (JObject elem in resultElements)
                {
                    Guid guid = Guid.Empty;
                    var s = EffortRecorderFacade.GetJObjectValue(elem, resultGuids);
                    if (!string.IsNullOrEmpty(s))
                    {
                        guid = Guid.Parse(s);
                    }

                    string name = EffortRecorderFacade.GetJObjectValue(elem, resultNames);

                    var p = new CostType(guid, name);

                    costUnits.Add(p);
                }
            }

            return costUnits;
        }
        #endregion

        #region IExportSynchronizationProviderExtraInformation
        IEnumerable<string> IExportSynchronizationProviderExtraInformation.ReadInformation()
        {
            // Empty segments are removed, so "a||b" yields two account names. At most the first
            // three are sent.
            string[] settings = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingExtraInformationNames).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (settings.Length == 0)
            {
                // With no account names configured, no request is made and null is returned.
                return null;
            }

            string url = this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingRequestUrl);
            var reqEffortRecorder = new EffortRecorderRequest();

            reqEffortRecorder.effortRecorderProperty.strAccount1 = settings[0];
            if (settings.Length > 1)
            {
                reqEffortRecorder.effortRecorderProperty.strAccount2 = settings[1];
            }

            if (settings.Length > 2)
            {
                reqEffortRecorder.effortRecorderProperty.strAccount3 = settings[2];
            }

            // The culture is fixed to en-US for this request.
            reqEffortRecorder.effortRecorderProperty.strCulture = "en-US";
            reqEffortRecorder.updateFlagProperty.GetUserInfoRest = true;

            JObject result = this.connection_.SyncExecute(url, reqEffortRecorder);

            var path = new[] { "GetUserInfoRestResult" };
            JContainer cur = result;
            foreach (string key in path)
            {
                var obj = cur as JObject;
                if (obj != null && obj.ContainsKey(key))
                {
                    cur = (JContainer)obj[key];
                }
                else
                {
                    cur = null;
                    break;
                }
            }

            var retVal = new List<string>();

            var resultElements = cur as JObject;
            if (resultElements != null)
            {
                // For each account slot 1 to 3 that has a name in the response, one line "name:
                // formatted value" is produced. Slots without a name are skipped, so the list can
                // hold zero to three lines.
                for (int i = 1; i <= 3; i++)
                {
                    string key = $"Account{i}Name";
                    var name = EffortRecorderFacade.GetJObjectValue(resultElements, key);
                    if (!string.IsNullOrEmpty(name))
                    {
                        string value = $"Account{i}Formatted";
                        retVal.Add($"{name}: {EffortRecorderFacade.GetJObjectValue(resultElements, value)}");
                    }
                }
            }

            return retVal;
        }
        #endregion

        /// <summary>
        /// Entry point for one day. The order matters: the buffers must exist before the base
        /// export runs the Set* overrides, and the server state is read after them so both lists
        /// can be reconciled.
        /// </summary>
        protected override void ExportOneDay(DateTime exportDate, List<TimeItem> elems)
        {
            this.exportingWorkingTimes_ = new List<EffortRecorderWorkingTime>();
            this.exportingTaskHours_ = new List<EffortRecorderTaskHour>();

            base.ExportOneDay(exportDate, elems);

            // Passes true so server task hours that are not working hours take no part in the
            // comparison.
            EffortRecorderRequestResult result = this.ReadExportedData(exportDate, true);

            // Working times are sent before task hours. A failure in SendWorkingTime throws, so
            // task hours for that day are then not sent.
            this.SendWorkingTime(exportDate, result.WorkingTimes, this.exportingWorkingTimes_);
            this.SendTaskHour(exportDate, result.TaskHours, this.exportingTaskHours_);
        }

        /// <summary>
        /// Only buffers the working-time span; nothing is sent until SendWorkingTime runs.
        /// </summary>
        protected override void SetWorkingTime(ref DayElement dayElem, int idx, TimeSpan? from, TimeSpan? till, string comments)
        {
            var working = new EffortRecorderWorkingTime(dayElem.Day, from, till, comments);

            this.exportingWorkingTimes_.Add(working);
        }

        /// <summary>
        /// Checks the project and task step by step: known project number, project GUID, known
        /// task, task GUID, child GUID. It buffers a task hour only when all of them pass.
        /// </summary>
        protected override void SetCostUnitTask(ref DayElement dayElem, CostUnitTask costUnit, double duration, string comments)
        {
            bool showError = false;
            // With the ShowErrorOnUnknownProjectAndTask option true, every failed check throws;
            // otherwise the entry is silently left out of the export.
            if (bool.Parse(this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingShowErrorOnUnknownProjectAndTask)))
            {
                showError = true;
            }

            if (!this.costUnitProvider_.Current.CostUnits.Contains(costUnit.CostUnit))
            {
                if (showError)
                {
                    throw EnrichException(new ArgumentException(
                        ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", clk_Exception_ProjectnumberNotFound, dayElem.Day.ToShortDateString(), costUnit.CostUnit, costUnit.CostUnitCaption)), dayElem.Day, costUnit);
                }

                return;
            }

            CostUnit projectnumber = this.costUnitProvider_.Current.CostUnits[costUnit.CostUnit];

            if (projectnumber.Guid == Guid.Empty)
            {
                if (showError)
                {
                    throw EnrichException(new InvalidOperationException(
                        ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", clk_Exception_ProjectnumberHasNoGuid, dayElem.Day.ToShortDateString(), costUnit.CostUnit, costUnit.CostUnitCaption)), dayElem.Day, costUnit);
                }

                return;
            }

            if (!projectnumber.Tasks.ContainsKey(costUnit.Task))
            {
                if (showError)
                {
                    throw EnrichException(new ArgumentException(
                        ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", clk_Exception_TaskNotFound, dayElem.Day.ToShortDateString(), costUnit.Task, costUnit.TaskCaption, costUnit.CostUnit)), dayElem.Day, costUnit);
                }

                return;
            }

            WorkScheduler.Base.Model.Task task = projectnumber.Tasks[costUnit.Task];

            if (task.Guid == Guid.Empty)
            {
                if (showError)
                {
                    throw EnrichException(new InvalidOperationException(
                        ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", clk_Exception_TaskHasNoGuid, dayElem.Day.ToShortDateString(), costUnit.Task, costUnit.TaskCaption, costUnit.CostUnit)), dayElem.Day, costUnit);
                }

                return;
            }

            if (task.ChildGuid == Guid.Empty)
            {
                if (showError)
                {
                    throw EnrichException(new InvalidOperationException(
                        ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", clk_Excpetion_TaskHasNoChildGuid, dayElem.Day.ToShortDateString(), costUnit.Task, costUnit.TaskCaption, costUnit.CostUnit)), dayElem.Day, costUnit);
                }

                return;
            }

            // The duration arrives in hours and is stored as whole minutes by truncation, e.g. 1.5
            // h gives 90 and 0.999 h gives 59.
            var task2 = new EffortRecorderTaskHour(dayElem.Day, (long)(duration * 60))
            {
                strComment = comments,
                CostUnit = costUnit.CostUnit,
                Task = costUnit.Task,
                CostUnitDescription = projectnumber.Description,
                TaskHourDescription = task.Description
            }.SetGuids(projectnumber.Guid, task.Guid, task.ChildGuid);

            // The display descriptions are kept so that GetErrorName and the not-editable message
            // can name the project and task.
            this.exportingTaskHours_.Add(task2);
        }

        /// <summary>
        /// Reconciles working times by position: the i-th server attendance is reused as the ID of
        /// the i-th local span. Local spans beyond the server count keep an empty ID and are
        /// created. Server entries beyond the local count are surplus.
        /// </summary>
        internal virtual void SendWorkingTime(DateTime exportDate, List<EffortRecorderRequestResultWorkingTime> currentWorkingTimes, List<EffortRecorderWorkingTime> workingTimes)
        {
            int notDeletedWorkingTime = 0;

            // Sets the AttendanceID for each entry which exist on WorkScheduler. Delete the other one.
            for (int i = 0; i < currentWorkingTimes.Count; i++)
            {
                EffortRecorderRequestResultWorkingTime day = currentWorkingTimes[i];

                // Any server attendance that may not be edited aborts the whole day before
                // anything is written.
                if (!day.CanEdit)
                {
                    throw EnrichException(new InvalidOperationException(
                        ResManager.GetLanguageText("WorkScheduler.Plugin.General", clk_Exception_AttendanceNotAllowedToEdit)), exportDate);
                }

                if (i < workingTimes.Count)
                {
                    workingTimes[i].strAttendanceID = EffortRecorderFacade.ToGuidString(day.Guid);
                    continue;
                }

                // Example: three server entries and two local spans leave one surplus entry. It is
                // deleted when deleteNotUsedElements_ is set, otherwise only counted.
                notDeletedWorkingTime++;

                if (this.deleteNotUsedElements_)
                {
                    // A span with no start and end, carrying the server ID, is queued as the
                    // delete request for the surplus entry.
                    workingTimes.Add(new EffortRecorderWorkingTime(exportDate, null, null)
                    {
                        strAttendanceID = EffortRecorderFacade.ToGuidString(day.Guid)
                    });
                }
            }

            if (!this.deleteNotUsedElements_ && notDeletedWorkingTime > 0)
            {
                // Informs the user how many server working times were left in place; the export
                // continues.
                MessageBox.Show(ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", clk_Error_NotDeletedWorkingTime, exportDate, notDeletedWorkingTime));
            }

            // Write data.
            Uri url = this.connection_.CreateUri(this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingProjectNumberUrl));

            foreach (EffortRecorderWorkingTime working in workingTimes)
            {
                var result = this.connection_.SyncExecute(url, working).ToObject<EffortRecorderWorkingTimeResult>();

                // The first server-side error throws and stops the loop, so entries already posted
                // in this loop stay written.
                if (EffortRecorderFacade.HasError(result.AttendanceID))
                {
                    throw EnrichException(new Exception($"'{result.Comment.TrimEnd()}' @{GetErrorName(working)}"), exportDate);
                }
            }
        }

        /// <summary>
        /// Reconciles task hours by identity, not position. Each server working hour is paired with
        /// the first unmatched local entry having the same cost unit, task and cost type.
        /// </summary>
        internal virtual void SendTaskHour(DateTime exportDate, List<EffortRecorderRequestResultTaskHour> currentTaskHours, List<EffortRecorderTaskHour> taskHours)
        {
            int notDeletedTaskHours = 0;

            // Sets the TaskHourID for each entry which exist on WorkScheduler. Delete the other one.
            foreach (EffortRecorderRequestResultTaskHour item in currentTaskHours.Where(x => x.IsWorkingHour))
            {
                // The empty-ID condition makes pairing one-to-one, e.g. two server entries for the
                // same task claim two separate local entries.
                EffortRecorderTaskHour task = taskHours.FirstOrDefault(x => x.CostUnitID == item.CostUnitId
                    && x.TaskID == item.TaskId
                    && x.CostTypeID == item.CostTypeId
                    && string.IsNullOrEmpty(x.strTaskHourID));

                if (task != null)
                {
                    task.strTaskHourID = EffortRecorderFacade.ToGuidString(item.Guid);
                    // DifferenceDuration is local minus server minutes, e.g. 120 local against 90
                    // on the server gives 30. A local entry without a duration counts as 0.
                    task.DifferenceDuration = task.lDuration.GetValueOrDefault() - item.Duration.Value;
                    task.CanEdit = item.CanEdit;
                }
                else
                {
                    notDeletedTaskHours++;

                    if (this.deleteNotUsedElements_)
                    {
                        // A surplus server entry becomes a delete request with no duration and a
                        // difference of the negated server minutes, e.g. -90.
                        var task2 = new EffortRecorderTaskHour(exportDate, null)
                        {
                            strComment = "",
                            strTaskHourID = EffortRecorderFacade.ToGuidString(item.Guid),
                        };
                        task2.DifferenceDuration = -item.Duration.Value;
                        task2.CanEdit = item.CanEdit;
                        taskHours.Add(task2);
                    }
                }
            }

            if (!this.deleteNotUsedElements_ && notDeletedTaskHours > 0)
            {
                MessageBox.Show(ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", clk_Error_NotDeletedTaskHour, exportDate, notDeletedTaskHours));
            }

            var uri = this.connection_.CreateUri(this.ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingTaskUrl));
            var exceptions = new List<Exception>();

            // Sent in ascending order of difference, so deletions and reductions go out before
            // additions. Entries with a difference of 0 are not sent at all.
            foreach (EffortRecorderTaskHour task in taskHours.OrderBy(x => x.DifferenceDuration))
            {
                if (task.DifferenceDuration != 0)
                {
                    // Non-editable entries with a change are not sent and are recorded as errors.
                    if (!task.CanEdit)
                    {
                        exceptions.Add(EnrichException(new InvalidOperationException(
                            ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", clk_Exception_TaskHourNotAllowedToEdit, task.CostUnitDescription, task.TaskHourDescription, task.DifferenceDuration)), task));
                    }
                    else
                    {
                        var result = this.connection_.SyncExecute(uri, task).ToObject<EffortRecorderTaskHourResult>();

                        if (EffortRecorderFacade.HasError(result.TaskHourID))
                        {
                            // Unlike SendWorkingTime, errors here do not stop the loop. Every
                            // entry is attempted, and all failures are thrown together at the end
                            // as one AggregateException.
                            exceptions.Add(EnrichException(new Exception($"'{result.Comment.TrimEnd()}' @{GetErrorName(task)}"), task));
                        }
                    }
                }
            }

            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        }
    }
}
