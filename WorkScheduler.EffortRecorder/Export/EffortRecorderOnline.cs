/*
 * Exports one day's working times and task hours to a remote effort-recording service through an
 * EffortRecorderConnection. It also reads project numbers, tasks, cost types and account details
 * from that service for the export synchronization interfaces. During ExportOneDay the base class
 * calls the SetWorkingTime and SetCostUnitTask overrides, which fill two per-day buffers. The
 * method then reads what the service already holds for that date, and SendWorkingTime and
 * SendTaskHour match the buffered entries against those records to assign server IDs, queue
 * deletions and post each item. Settings supply the request URLs, the JSON field names to read and
 * several flags, and a change to the connection string rebuilds the connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using Newtonsoft.Json.Linq;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Util;
using WorkScheduler.EffortRecorder.Common;
using WorkScheduler.EffortRecorder.Model;

namespace WorkScheduler.EffortRecorder.Export
{
    /// <summary>
    /// The base EffortRecorder drives the per-day export and calls back into the Set* overrides
    /// here; this class adds the online transport, the comparison with server data and the lookup
    /// readers used by the synchronization UI.
    /// </summary>
    public class EffortRecorderOnline : EffortRecorder, IExportSynchronizationProvider, IExportSynchronizationProviderExtraInformation
    {
        /// <summary>
        /// Every setting key is the plugin name plus a suffix, so SettingTaskUrl resolves to
        /// "EffortRecorderOnline.TaskUrl"; these two flags are cached in fields, while most other
        /// settings are read fresh on each use.
        /// </summary>
        public const string SettingIgnoreCertificateError = EffortRecorderOnline.c_PluginName + ".IgnoreCertificateError";
        public const string SettingDeleteNotUsedElements = EffortRecorderOnline.c_PluginName + ".DeleteNotUsedElements";

        public const string SettingRequestUrl = EffortRecorderOnline.c_PluginName + ".RequestUrl";
        public const string SettingShowResourceGroupTask = EffortRecorderOnline.c_PluginName + ".ShowResourceGroupTask";
        public const string SettingShowErrorOnUnknownProjectAndTask = EffortRecorderOnline.c_PluginName + ".ShowErrorOnUnknownProjectAndTask";
        public const string SettingAveragingWorkHour = EffortRecorderOnline.c_PluginName + ".AveragingWorkHour";
        public const string SettingUseCommentForGroupProjectAndTask = EffortRecorderOnline.c_PluginName + ".UseCommentForGroupProjectAndTask";
        /// <summary>
        /// The *Guid, *No and *Name settings hold '|'-separated lists of JSON field names; the
        /// readers split them on '|' and pass the array to EffortRecorderFacade.GetJObjectValue to
        /// pull the value out of each returned element.
        /// </summary>
        public const string SettingProjectNumberUrl = EffortRecorderOnline.c_PluginName + ".ProjectNumberUrl";
        public const string SettingProjectNumberGuid = EffortRecorderOnline.c_PluginName + ".ProjectNumberGuid";
        public const string SettingProjectNumberNo = EffortRecorderOnline.c_PluginName + ".ProjectNumberNo";
        public const string SettingProjectNumberName = EffortRecorderOnline.c_PluginName + ".ProjectNumberName";
        public const string SettingTaskUrl = EffortRecorderOnline.c_PluginName + ".TaskUrl";
        public const string SettingTaskGuid = EffortRecorderOnline.c_PluginName + ".TaskGuid";
        public const string SettingTaskChildGuid = EffortRecorderOnline.c_PluginName + ".TaskChildGuid";
        public const string SettingTaskNo = EffortRecorderOnline.c_PluginName + ".TaskNo";
        public const string SettingTaskName = EffortRecorderOnline.c_PluginName + ".TaskName";
        public const string SettingTaskDefaultChildGuid = EffortRecorderOnline.c_PluginName + ".TaskDefaultChildGuid";
        public const string SettingCloseUrl = EffortRecorderOnline.c_PluginName + ".CloseUrl";
        public const string SettingCostTypeGuid = EffortRecorderOnline.c_PluginName + ".CostTypeGuid";
        public const string SettingCostTypeName = EffortRecorderOnline.c_PluginName + ".CostTypeName";
        /// <summary>
        /// '|'-separated account names, of which ReadInformation uses at most the first three.
        /// </summary>
        public const string SettingExtraInformationNames = EffortRecorderOnline.c_PluginName + ".ExtraInformationNames";

        /// <summary>
        /// Also the key of the connection string entry read in ReadConnectionInformation.
        /// </summary>
        internal const string c_PluginName = "EffortRecorderOnline";
        /// <summary>
        /// The clk_ values are resource keys resolved with ResManager in the
        /// "WorkScheduler.EffortRecorder.General" section; clk_Exception_NotConnected is passed
        /// directly as the exception message instead of being looked up.
        /// </summary>
        internal const string clk_Exception_ProjectnumberProviderNotFound = c_PluginName + ".Exception.ProjectnumberProviderNotFound";
        const string clk_Exception_AttendanceNotAllowedToEdit = c_PluginName + ".Exception.AttendanceNotAllowedToEdit";
        const string clk_Exception_TaskHourNotAllowedToEdit = c_PluginName + ".Exception.TaskHourNotAllowedToEdit";
        const string clk_Exception_NotConnected = c_PluginName + ".Exception.NotConnected";
        public const string clk_Exception_ProjectnumberNotFound = c_PluginName + ".Exception.ProjectnumberNotFound";
        public const string clk_Exception_TaskNotFound = c_PluginName + ".Exception.TaskNotFound";
        const string clk_Exception_ProjectnumberHasNoGuid = c_PluginName + ".Exception.ProjectnumberHasNoGuid";
        const string clk_Exception_TaskHasNoGuid = c_PluginName + ".Exception.TaskHasNoGuid";
        const string clk_Excpetion_TaskHasNoChildGuid = c_PluginName + ".Exception.TaskHasNoChildGuid";
        const string clk_Error_Create = c_PluginName + ".Error.Create";
        const string clk_Error_Update = c_PluginName + ".Error.Update";
        const string clk_Error_Delete = c_PluginName + ".Error.Delete";
        const string clk_Error_TaskHour = c_PluginName + ".Error.TaskHour";
        const string clk_Error_WorkingTime = c_PluginName + ".Error.WorkingTime";
        const string clk_Error_NotDeletedTaskHour = c_PluginName + ".Error.NotDeletedTaskHour";
        const string clk_Error_NotDeletedWorkingTime = c_PluginName + ".Error.NotDeletedWorkingTime";

        /// <summary>
        /// Setting name whose change makes ApplicationConfiguration_SettingChanged disconnect and
        /// rebuild the connection.
        /// </summary>
        static readonly string SettingName_ConnectionString = $"ConnectionString_{EffortRecorderOnline.c_PluginName}";

        readonly ILogProvider logProvider_;
        readonly IPluginProxy<ICostUnitProvider> costUnitProvider_;
        /// <summary>
        /// Per-day buffers filled by SetWorkingTime and SetCostUnitTask while base.ExportOneDay
        /// runs and cleared at the start of each ExportOneDay, so two exports running at once on
        /// one instance would share these lists.
        /// </summary>
        readonly List<EffortRecorderWorkingTime> exportingWorkingTimes_ = new List<EffortRecorderWorkingTime>();
        readonly List<EffortRecorderTaskHour> exportingTaskHours_ = new List<EffortRecorderTaskHour>();

        /// <summary>
        /// Both flags are parsed with Boolean.TryParse, so any value other than a case-insensitive
        /// "true", including null or empty, leaves them false.
        /// </summary>
        bool deleteNotUsedElements_;
        bool ignoreCertificateError_;
        /// <summary>
        /// Null when the connection string has no server name; each method that talks to the
        /// service checks it first.
        /// </summary>
        EffortRecorderConnection connection_;

        public EffortRecorderOnline(IApplicationConfiguration applicationConfiguration, IShowWindow showWindow, ILogProvider logProvider, IPluginProxy<ICostUnitProvider> costUnitProvider) : base(applicationConfiguration, showWindow)
        {
            logProvider_ = logProvider ?? throw new ArgumentNullException("logProvider");
            costUnitProvider_ = costUnitProvider ?? throw new ArgumentNullException("costUnitProvider");
            // Replays the current values of both flags through the change handler so they are set
            // up the same way as on later changes; this has to run before
            // ReadConnectionInformation, which copies ignoreCertificateError_ into the new
            // connection.
            ApplicationConfiguration_SettingChanged(ApplicationConfiguration, new SettingEventArgs(SettingDeleteNotUsedElements, ApplicationConfiguration.GetOptionAsString(SettingDeleteNotUsedElements), false));
            ApplicationConfiguration_SettingChanged(ApplicationConfiguration, new SettingEventArgs(SettingIgnoreCertificateError, ApplicationConfiguration.GetOptionAsString(SettingIgnoreCertificateError), false));
            ReadConnectionInformation();
        }

        protected override void ApplicationConfiguration_SettingChanged(object sender, SettingEventArgs e)
        {
            // Connection string changes replace the connection; the two cached flags are handled
            // here, and all other settings go to the base class.
            if (e.SettingName == SettingName_ConnectionString)
            {
                // ReadConnectionInformation overwrites connection_ without closing it, so the old
                // connection is closed first.
                Disconnect();
                ReadConnectionInformation();
            }
            else if (e.SettingName == SettingDeleteNotUsedElements)
            {
                deleteNotUsedElements_ = Boolean.TryParse(e.NewValue, out bool deleteNotusedElements) && deleteNotusedElements;
            }
            else if (e.SettingName == SettingIgnoreCertificateError)
            {
                // Only connections created after this point see the new value, because the
                // existing connection_ keeps the value it was built with until the connection
                // string changes.
                ignoreCertificateError_ = Boolean.TryParse(e.NewValue, out bool ignore) && ignore;
            }
            else
            {
                base.ApplicationConfiguration_SettingChanged(sender, e);
            }
        }

        void ReadConnectionInformation()
        {
            // The password is decrypted only when the entry is flagged as encrypted, then copied
            // character by character into a SecureString for the connection.
            var conStringInfo = ApplicationConfiguration.ConnectionStrings[EffortRecorderOnline.c_PluginName];
            string passString = conStringInfo.PasswordEncrypted ? Crypt.DecryptString(conStringInfo.Password) : conStringInfo.Password;
            SecureString password = new SecureString();

            foreach (Char character in passString)
            {
                password.AppendChar(character);
            }

            // An empty or null server name leaves connection_ null, which makes Connect return
            // false and the service calls throw; the certificate flag and timeout are fixed at
            // construction.
            connection_ = string.IsNullOrEmpty(conStringInfo.Servername)
                ? null
                : new EffortRecorderConnection(logProvider_, conStringInfo.Servername, conStringInfo.Username, password, conStringInfo.Catalogname)
                {
                    IgnoreCertificateError = ignoreCertificateError_,
                    ConnectionTimeout = conStringInfo.ConnectionTimeout
                };
        }

        public override string PluginName
        {
            get
            {
                return EffortRecorderOnline.c_PluginName;
            }
        }

        protected override bool UseAveragingWorkingTimes
        {
            get
            {
                // Read from configuration on every access rather than cached, so a changed setting
                // takes effect on the next export.
                return Boolean.TryParse(ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingAveragingWorkHour), out bool b) && b;
            }
        }

        /// <summary>
        /// Without a connection, returns false and does not call the base. Otherwise the return
        /// value is the base result, and the outcome of connection_.Connect is reflected only
        /// through IsConnected.
        /// </summary>
        public override bool Connect()
        {
            if (connection_ == null)
            {
                return false;
            }

            var connected = base.Connect();
            connection_.Connect();
            return connected;
        }

        public override void Disconnect()
        {
            connection_?.Disconnect();
        }

        public override bool IsConnected()
        {
            return connection_?.IsConnected ?? false;
        }

        /// <summary>
        /// Builds the localized error text for a failed task-hour request. A missing lDuration
        /// marks a deletion; otherwise both durations are divided by 60, reversing the factor used
        /// in SetCostUnitTask (90 becomes 1.5).
        /// </summary>
        static string GetErrorName(EffortRecorderTaskHour reqTaskHour)
        {
            string errorOperation;
            double duration = 0;
            double oldDuration = 0;

            if (!reqTaskHour.lDuration.HasValue)
            {
                errorOperation = ResManager.GetLanguageText("WorkScheduler.EffortRecorder.General", clk_Error_Delete);
            }
            else
            {
                duration = reqTaskHour.lDuration.Value / 60.0;
                oldDuration = (reqTaskHour.lRemainingDuration ?? 0) / 60.0;

                // Only an exact empty string counts as "no server ID yet" and selects the create
                // text; any other ID, including null, selects update.
                if (reqTaskHour.strTaskHourID == "")
                {
                    errorOperation = ResManager.GetLanguageText("WorkScheduler.EffortRecorder.General", clk_Error_Create);
                }
                else
                {
                    errorOperation = ResManager.GetLanguageText("WorkScheduler.EffortRecorder.General", clk_Error_Update);
                }
            }

            return ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", clk_Error_TaskHour, errorOperation, reqTaskHour.strDate, reqTaskHour.CostUnitDescription, reqTaskHour.TaskHourDescription, duration, reqTaskHour.strTaskHourID, oldDuration);
        }

        /// <summary>
        /// Same operation choice as the task-hour overload, but the text shows the Enter and Exit
        /// times formatted through EffortRecorderFacade.ToTimespanString.
        /// </summary>
        static string GetErrorName(EffortRecorderWorkingTime reqWorkTime)
        {
            string errorOperation;

            if (!reqWorkTime.lDuration.HasValue)
            {
                errorOperation = ResManager.GetLanguageText("WorkScheduler.EffortRecorder.General", clk_Error_Delete);
            }
            else if (reqWorkTime.strAttendanceID == "")
            {
                errorOperation = ResManager.GetLanguageText("WorkScheduler.EffortRecorder.General", clk_Error_Create);
            }
            else
            {
                errorOperation = ResManager.GetLanguageText("WorkScheduler.EffortRecorder.General", clk_Error_Update);
            }

            return ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", clk_Error_WorkingTime, errorOperation, reqWorkTime.strDate, EffortRecorderFacade.ToTimespanString(reqWorkTime.Enter), EffortRecorderFacade.ToTimespanString(reqWorkTime.Exit), reqWorkTime.strAttendanceID);
        }

        /// <summary>
        /// Asks the service for the attendances and task hours already stored for exportDate and
        /// returns null when SyncExecute yields no response.
        /// </summary>
        internal EffortRecorderRequestResult ReadExportedData(DateTime exportDate, bool onlyWorkingHours)
        {
            if (connection_ == null)
            {
                throw EnrichException(new InvalidOperationException(clk_Exception_NotConnected), exportDate);
            }

            var requestUrl = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingRequestUrl);

            var requestInformation = new EffortRecorderRequest(exportDate);
            requestInformation.updateFlagProperty.GetAttendances = true;
            requestInformation.updateFlagProperty.GetTaskHours = true;
            var data = connection_.SyncExecute(requestUrl, requestInformation)?.ToObject<EffortRecorderRequestResult>();

            // With onlyWorkingHours, non-working-hour task hours are dropped, and the cost unit
            // provider, if it tracks remaining effort, is updated from the server values; without
            // the flag, no remaining effort is pushed.
            if (onlyWorkingHours && data != null && data.TaskHours != null)
            {
                data.TaskHours.RemoveAll(x => !x.IsWorkingHour);

                if (costUnitProvider_.Current is ICostUnitProviderRemainingEffort effortProvider)
                {
                    foreach (var taskhour in data.TaskHours)
                    {
                        effortProvider.SetRemainingEffort(taskhour.CostUnitId, taskhour.TaskId, taskhour.RemainingEffort);
                    }
                }
            }

            return data;
        }

        void IExportSynchronizationProvider.ExportDate(int day, int month, int year, IList elems)
        {
            // The DateTime constructor throws for an impossible day such as 31 February. Elements
            // that are not IExportItem or fall on another date are ignored, and the rest are
            // sorted by start time before export.
            var exportDate = new DateTime(year, month, day);
            var exportElem = elems.OfType<IExportItem>().Where(x => x.From.Date == exportDate).OrderBy(x => x.From).ToList();
            ExportOneDay(exportDate, exportElem);
        }

        IEnumerable<CostUnit> IExportSynchronizationProvider.ReadProjectNumbers()
        {
            // Uses today as the reference date for the project query.
            return ((IExportSynchronizationProvider)this).ReadProjectNumbers(DateTime.Today);
        }

        IEnumerable<CostUnit> IExportSynchronizationProvider.ReadProjectNumbers(DateTime selectedDate)
        {
            if (connection_ == null)
            {
                throw new InvalidOperationException(clk_Exception_NotConnected);
            }

            var requestUrl = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingRequestUrl);

            var requestInformation = new EffortRecorderRequest(selectedDate);
            // Filter flag 1 is sent only when the ShowResourceGroupTask setting parses as true; an
            // empty or unparsable value leaves the request unfiltered.
            if (!string.IsNullOrEmpty(ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingShowResourceGroupTask)) && Boolean.TryParse(ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingShowResourceGroupTask), out bool showResources) && showResources)
            {
                requestInformation.effortRecorderProperty.lFilterflags = 1;
            }

            requestInformation.updateFlagProperty.GetProjectsOnly = true;
            var response = connection_.SyncExecute(requestUrl, requestInformation);


            var projectNumberGuids = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingProjectNumberGuid).Split('|');
            var projectNumberNumbers = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingProjectNumberNo).Split('|');
            var projectNumberNames = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingProjectNumberName).Split('|');

            // A null response leaves results null, so the method returns an empty list rather than
            // null.
            var results = response?.SelectToken("GetProjectsOnlyResult");
            List<CostUnit> tmp = [];

            if (results is JArray jarr)
            {
                // Cast<JObject> throws InvalidCastException if the array holds anything other than
                // objects.
                foreach (var element in jarr.Cast<JObject>())
                {
                    string projectNumber = string.Empty;

                    var number = EffortRecorderFacade.GetJObjectValue(element, projectNumberNumbers);
                    if (!string.IsNullOrEmpty(number))
                    {
                        projectNumber = number.Trim();
                    }

                    Guid projectNumberGuid = Guid.Empty;

                    var guid = EffortRecorderFacade.GetJObjectValue(element, projectNumberGuids);
                    if (!string.IsNullOrEmpty(guid))
                    {
                        // Guid.Parse throws FormatException on a malformed value. A missing value
                        // leaves Guid.Empty, which SetCostUnitTask later rejects as "project
                        // number has no GUID".
                        projectNumberGuid = Guid.Parse(guid);
                    }

                    var item = new CostUnit(EffortRecorderFacade.GetJObjectValue(element, projectNumberNames) ?? string.Empty)
                    {
                        Projectnumber = projectNumber,
                        Guid = projectNumberGuid
                    };

                    tmp.Add(item);
                }
            }

            return tmp;
        }

        /// <summary>
        /// Requires both a connection and a current cost unit provider, and throws if either is
        /// missing. Returns null, not an empty list, when the project number is unknown to the
        /// provider or the service gives no response.
        /// </summary>
        IEnumerable<Task> IExportSynchronizationProvider.ReadTasksForCostUnit(int projectNumber)
        {
            if (connection_ == null)
            {
                throw new InvalidOperationException(clk_Exception_NotConnected);
            }
            if (costUnitProvider_.Current == null)
            {
                throw new InvalidOperationException(ResManager.GetLanguageText("WorkScheduler.EffortRecorder.General", clk_Exception_ProjectnumberProviderNotFound));
            }

            if (!costUnitProvider_.Current.CostUnits.Contains(projectNumber))
            {
                return null;
            }

            var costUnit = costUnitProvider_.Current.CostUnits[projectNumber];

            var requestInformation = new EffortRecorderRequest(null);
            if (!string.IsNullOrEmpty(ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingShowResourceGroupTask)) && Boolean.TryParse(ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingShowResourceGroupTask), out bool showResources) && showResources)
            {
                requestInformation.effortRecorderProperty.lFilterflags = 1;
            }
            // The project is identified to the service by the GUID stored on the provider's cost
            // unit, together with a fixed options string.
            requestInformation.effortRecorderProperty.strProjectID = costUnit.Guid.ToGuidString();
            requestInformation.effortRecorderProperty.Options = "mandant:|";
            requestInformation.updateFlagProperty.GetTasks = true;

            var response = connection_.SyncExecute(ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingRequestUrl), requestInformation);

            if (response == null)
            {
                return null;
            }

            var taskGuids = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingTaskGuid).Split('|');
            var taskChildGuids = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingTaskChildGuid).Split('|');
            var taskNames = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingTaskName).Split('|');

            Guid defaultCostUnitChild = Guid.Empty;
            // TryParse already yields Guid.Empty on failure, so an unset or invalid default child
            // setting leaves the fallback empty.
            if (!Guid.TryParse(ApplicationConfiguration.GetOptionAsString(SettingTaskDefaultChildGuid), out defaultCostUnitChild))
            {
                defaultCostUnitChild = Guid.Empty;
            }

            var results = response["GetTasksResult"];
            List<Task> tmp = [];

            if (results is JArray jarr)
            {
                foreach (var element in jarr.Cast<JObject>())
                {
                    var taskGuid = Guid.Empty;

                    var guid = EffortRecorderFacade.GetJObjectValue(element, taskGuids);
                    if (!string.IsNullOrEmpty(guid))
                    {
                        taskGuid = Guid.Parse(guid);
                    }

                    var childGuid = Guid.Empty;

                    var cGuid = EffortRecorderFacade.GetJObjectValue(element, taskChildGuids);
                    if (!string.IsNullOrEmpty(cGuid))
                    {
                        childGuid = Guid.Parse(cGuid);
                    }

                    // A task without its own child GUID inherits the configured default; if that
                    // is also empty, SetCostUnitTask will reject the task.
                    if (Guid.Empty == childGuid)
                    {
                        childGuid = defaultCostUnitChild;
                    }

                    var taskName = EffortRecorderFacade.GetJObjectValue(element, taskNames);

                    var item = new Task
                    {
                        Guid = taskGuid,
                        ChildGuid = childGuid,
                        Description = taskName ?? string.Empty
                    };

                    tmp.Add(item);
                }
            }

            return tmp;
        }

        /// <summary>
        /// Reads the cost types from the service, using the configured field names for the ID and
        /// name of each entry.
        /// </summary>
        IEnumerable<CostType> IExportSynchronizationProvider.ReadCostTypes()
        {
            if (connection_ == null)
            {
                throw new InvalidOperationException(clk_Exception_NotConnected);
            }

            var requestUrl = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingRequestUrl);

            var requestInformation = new EffortRecorderRequest(null);
            requestInformation.updateFlagProperty.GetCostTypes = true;
            var response = connection_.SyncExecute(requestUrl, requestInformation);

            var costTypeIDs = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingCostTypeGuid).Split('|');
            var costTypePraefixs = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingCostTypeName).Split('|');

            var results = response?.SelectToken("GetCostTypesResult");

            var tmp = new List<CostType>();

            Guid defaultChildGuid = Guid.Empty;
            if (!Guid.TryParse(ApplicationConfiguration.GetOptionAsString(SettingTaskDefaultChildGuid), out defaultChildGuid))
            {
                defaultChildGuid = Guid.Empty;
            }

            tmp.Add(new CostType(defaultChildGuid, "<none>"));

            if (results is JArray jarr)
            {
                foreach (var element in jarr.Cast<JObject>())
                {
                    var costTypeID = Guid.Empty;

                    var guid = EffortRecorderFacade.GetJObjectValue(element, costTypeIDs);
                    if (!string.IsNullOrEmpty(guid))
                    {
                        costTypeID = Guid.Parse(guid);
                    }

                    var costTypePraefix = EffortRecorderFacade.GetJObjectValue(element, costTypePraefixs);

                    var item = new CostType(costTypeID, costTypePraefix ?? string.Empty);

                    tmp.Add(item);
                }
            }

            return tmp;
        }

        IEnumerable<string> IExportSynchronizationProviderExtraInformation.ReadInformation()
        {
            // Empty entries are removed, so "A||B" gives ["A","B"]. With no names configured, an
            // empty result is returned before the connection is checked, so this works while
            // disconnected.
            var accounts = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingExtraInformationNames).Split('|', StringSplitOptions.RemoveEmptyEntries);
            if (accounts.Length == 0)
            {
                return Array.Empty<string>();
            }
            if (connection_ == null)
            {
                throw new InvalidOperationException(clk_Exception_NotConnected);
            }

            var requestUrl = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingRequestUrl);

            var requestInformation = new EffortRecorderRequest(null);
            // Up to three accounts fit in the request; any names beyond the third are not sent.
            requestInformation.effortRecorderProperty.strAccount1 = accounts[0];
            if (accounts.Length > 1)
            {
                requestInformation.effortRecorderProperty.strAccount2 = accounts[1];
            }
            if (accounts.Length > 2)
            {
                requestInformation.effortRecorderProperty.strAccount3 = accounts[2];
            }
            // The culture is fixed to en-US for the formatted values.
            requestInformation.effortRecorderProperty.strCulture = "en-US";

            requestInformation.updateFlagProperty.GetUserInfoRest = true;
            var response = connection_.SyncExecute(requestUrl, requestInformation);

            var results = response?.SelectToken("GetUserInfoRestResult");
            var tmp = new List<string>();
            if (results is JObject jobject)
            {
                // Probes Account1 to Account3 in the result and adds "name: formatted value" only
                // for accounts whose name is non-empty.
                for (var i = 1; i <= 3; i++)
                {
                    var accountIds = $"Account{i}Name";
                    var accountName = EffortRecorderFacade.GetJObjectValue(jobject, accountIds);

                    if (!string.IsNullOrEmpty(accountName))
                    {
                        var accountFormattedIds = $"Account{i}Formatted";
                        var formattedValue = EffortRecorderFacade.GetJObjectValue(jobject, accountFormattedIds);
                        tmp.Add($"{accountName}: {formattedValue}");
                    }
                }
            }

            return tmp;
        }
        /// <summary>
        /// The order matters. The buffers are cleared, the base fills them through the Set*
        /// overrides, the server's current data for the date is read (working-hour task hours
        /// only), and then working times are sent before task hours.
        /// </summary>
        protected override void ExportOneDay(DateTime exportDate, List<IExportItem> elems)
        {
            exportingWorkingTimes_.Clear();
            exportingTaskHours_.Clear();

            base.ExportOneDay(exportDate, elems);

            var data = ReadExportedData(exportDate, true);
            // If the service returns nothing for the date, the buffered entries are not sent.
            if (data == null)
            {
                return;
            }

            if (data.WorkingTimes != null)
            {
                SendWorkingTime(exportDate, data.WorkingTimes, exportingWorkingTimes_);
            }

            if (data.TaskHours != null)
            {
                SendTaskHour(exportDate, data.TaskHours, exportingTaskHours_);
            }
        }

        /// <summary>
        /// The index is not used; entries are appended in call order, and that order decides which
        /// server attendance each one replaces in SendWorkingTime.
        /// </summary>
        protected override void SetWorkingTime(ref DayElement dayElem, int idx, TimeSpan? from, TimeSpan? till, string comments)
        {
            var workingTime = new EffortRecorderWorkingTime(dayElem.Day, from, till, comments);
            exportingWorkingTimes_.Add(workingTime);
        }

        protected override void SetCostUnitTask(ref DayElement dayElem, CostUnitTask costUnit, double duration, string comments)
        {
            // Each check below either throws an enriched exception or silently drops the entry,
            // depending on the ShowErrorOnUnknownProjectAndTask setting. The checks run in this
            // order: provider, cost unit, project GUID, task, task GUID, child GUID.
            bool raiseException = Boolean.TryParse(ApplicationConfiguration.GetOptionAsString(SettingShowErrorOnUnknownProjectAndTask), out bool showErrorOnUnknownPT) && showErrorOnUnknownPT;

            if (costUnitProvider_.Current == null)
            {
                if (raiseException)
                {
                    throw EnrichException(new InvalidOperationException(ResManager.GetLanguageText("WorkScheduler.EffortRecorder.General", clk_Exception_ProjectnumberProviderNotFound)), dayElem.Day, costUnit);
                }

                return;
            }

            if (!costUnitProvider_.Current.CostUnits.Contains(costUnit.CostUnit))
            {
                if (raiseException)
                {
                    throw EnrichException(new ArgumentException(ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", clk_Exception_ProjectnumberNotFound, dayElem.Day.ToShortDateString(), costUnit.CostUnit, costUnit.CostUnitCaption)), dayElem.Day, costUnit);
                }

                return;
            }

            var projectNumber = costUnitProvider_.Current.CostUnits[costUnit.CostUnit];
            if (projectNumber.Guid == Guid.Empty)
            {
                if (raiseException)
                {
                    throw EnrichException(new InvalidOperationException(ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", clk_Exception_ProjectnumberHasNoGuid, dayElem.Day.ToShortDateString(), costUnit.CostUnit, costUnit.CostUnitCaption)), dayElem.Day, costUnit);
                }

                return;
            }

            if (!projectNumber.Tasks.Contains(costUnit.Task))
            {

                if (raiseException)
                {
                    throw EnrichException(new ArgumentException(ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", clk_Exception_TaskNotFound, dayElem.Day.ToShortDateString(), costUnit.Task, costUnit.TaskCaption, costUnit.CostUnit)), dayElem.Day, costUnit);
                }

                return;
            }

            var task = projectNumber.Tasks[costUnit.Task];
            if (task.Guid == Guid.Empty)
            {
                if (raiseException)
                {
                    throw EnrichException(new InvalidOperationException(ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", clk_Exception_TaskHasNoGuid, dayElem.Day.ToShortDateString(), costUnit.Task, costUnit.TaskCaption, costUnit.CostUnit)), dayElem.Day, costUnit);
                }

                return;
            }

            if (task.ChildGuid == Guid.Empty)
            {
                if (raiseException)
                {
                    throw EnrichException(new InvalidOperationException(ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", clk_Excpetion_TaskHasNoChildGuid, dayElem.Day.ToShortDateString(), costUnit.Task, costUnit.TaskCaption, costUnit.CostUnit)), dayElem.Day, costUnit);
                }

                return;
            }

            // The cast truncates, so 1.25 gives 75 but 0.3333 gives 19 (19.998 cut down). SetGuids
            // is chained and returns the task hour that gets buffered.
            var taskHour = (new EffortRecorderTaskHour(dayElem.Day, (long)(duration * 60.0))
            {
                strComment = comments,
                CostUnit = costUnit.CostUnit,
                Task = costUnit.Task,
                CostUnitDescription = projectNumber.Description,
                TaskHourDescription = task.Description,
            }).SetGuids(projectNumber.Guid, task.Guid, task.ChildGuid);

            exportingTaskHours_.Add(taskHour);
        }

        /// <summary>
        /// Shows a notice; kept apart so that the export itself runs without the WPF assemblies.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowMessage(string text) => MessageBox.Show(text);

        /// <summary>
        /// Pairs server attendances with local working times by position, so the i-th server ID
        /// goes to the i-th local entry. With 3 server records and 2 local ones, the first two are
        /// updated and the third is deleted or reported; local entries beyond the server count are
        /// sent without an ID assigned here.
        /// </summary>
        internal virtual void SendWorkingTime(DateTime exportDate, List<EffortRecorderRequestResultWorkingTime> currentWorkingTimes, List<EffortRecorderWorkingTime> workingTimes)
        {
            if (connection_ == null)
            {
                throw new InvalidOperationException(clk_Exception_NotConnected);
            }

            var unused = 0;
            for (var i = 0; i < currentWorkingTimes.Count; ++i)
            {
                var currentWorkingTime = currentWorkingTimes[i];

                // A single non-editable server attendance aborts the whole day before anything is
                // posted.
                if (!currentWorkingTime.CanEdit)
                {
                    throw EnrichException(new InvalidOperationException(ResManager.GetLanguageText("WorkScheduler.EffortRecorder.General", clk_Exception_AttendanceNotAllowedToEdit)), exportDate);
                }

                if (i < workingTimes.Count)
                {
                    workingTimes[i].strAttendanceID = currentWorkingTime.Guid.ToGuidString();
                }
                else
                {
                    ++unused;

                    if (deleteNotUsedElements_)
                    {
                        // A deletion is expressed as a working time with no start or end, which
                        // GetErrorName treats as the delete case.
                        workingTimes.Add(new EffortRecorderWorkingTime(exportDate, null, null) { strAttendanceID = currentWorkingTime.Guid.ToGuidString() });
                    }
                }
            }

            // When surplus records are kept, the user is told how many were left untouched.
            if (!deleteNotUsedElements_ && unused > 0)
            {
                ShowMessage(ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", clk_Error_NotDeletedWorkingTime, exportDate, unused));
            }

            // Working times are posted to the URL stored under the ProjectNumberUrl setting.
            var requestUrl = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingProjectNumberUrl);
            foreach (var item in workingTimes)
            {
                var response = connection_.SyncExecute(requestUrl, item);
                var data = response.ToObject<EffortRecorderWorkingTimeResult>();

                // Items are sent one by one, and the first error throws, so items already posted
                // stay stored on the server.
                if (data != null && data.AttendanceID.HasError())
                {
                    throw EnrichException(new Exception("'" + data.Comment?.TrimEnd() + "' @" + GetErrorName(item)), exportDate);
                }
            }
        }

        /// <summary>
        /// Each server working-hour task hour is matched to the first local entry with the same
        /// cost unit, task and cost type that has no server ID yet, so duplicates pair off one to
        /// one.
        /// </summary>
        internal virtual void SendTaskHour(DateTime exportDate, List<EffortRecorderRequestResultTaskHour> currentTaskHours, List<EffortRecorderTaskHour> taskHours)
        {
            if (connection_ == null)
            {
                throw new InvalidOperationException(clk_Exception_NotConnected);
            }

            var unused = 0;

            foreach (var item in currentTaskHours.Where(x => x.IsWorkingHour))
            {
                var th = taskHours.FirstOrDefault(x => x.CostUnitID == item.CostUnitId && x.TaskID == item.TaskId && x.CostTypeID == item.CostTypeId && string.IsNullOrEmpty(x.strTaskHourID));
                if (th != null)
                {
                    th.strTaskHourID = item.Guid.ToGuidString();
                    // Difference is local minus server: 120 local against 90 on the server gives
                    // 30.
                    th.DifferenceDuration = (th.lDuration ?? 0L) - (item.Duration ?? 0L);
                    th.CanEdit = item.CanEdit;
                    // A null local comment is compared as an empty string.
                    th.DifferentComment = !(th.strComment ?? "").Equals(item.Comment);
                }
                else
                {
                    ++unused;

                    if (deleteNotUsedElements_)
                    {
                        // Unmatched server entries become deletions with no duration and a
                        // negative difference equal to the server duration, so 90 on the server
                        // gives -90.
                        taskHours.Add(new EffortRecorderTaskHour(exportDate, null)
                        {
                            strComment = "",
                            strTaskHourID = item.Guid.ToGuidString(),
                            DifferenceDuration = -(item.Duration ?? 0L),
                            CanEdit = item.CanEdit
                        });
                    }
                }
            }

            if (!deleteNotUsedElements_ && unused > 0)
            {
                ShowMessage(ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", clk_Error_NotDeletedTaskHour, exportDate, unused));
            }

            var requestUrl = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingTaskUrl);
            var exportErrors = new List<Exception>();
            var taskhourProvider = costUnitProvider_.Current as ICostUnitProviderRemainingEffort;

            // Ascending order of difference posts deletions and reductions before increases; for
            // example -90, then 0, then 30.
            foreach (var item in taskHours.OrderBy(x => x.DifferenceDuration))
            {
                // Entries whose duration and comment both match the server are not sent.
                if (item.DifferenceDuration == 0 && !item.DifferentComment)
                {
                    continue;
                }

                // Non-editable entries are collected as errors instead of aborting, so the
                // remaining items are still posted.
                if (!item.CanEdit)
                {
                    exportErrors.Add(EnrichException(new InvalidOperationException(ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", clk_Exception_TaskHourNotAllowedToEdit, item.CostUnitDescription, item.TaskHourDescription, item.DifferenceDuration)), item));
                    continue;
                }

                var response = connection_.SyncExecute(requestUrl, item);
                var data = response.ToObject<EffortRecorderTaskHourResult>();

                if (data == null)
                {
                    continue;
                }

                // Service errors are also collected and raised together as an AggregateException
                // after every item has been tried; successful responses refresh the provider's
                // remaining effort.
                if (data.TaskHourID.HasError())
                {
                    exportErrors.Add(EnrichException(new Exception("'" + data.Comment?.TrimEnd() + "' @" + GetErrorName(item)), item));
                }
                else if (taskhourProvider != null)
                {
                    taskhourProvider.SetRemainingEffort(data.CostUnitID, data.TaskID, data.RemainingEffort);
                }
            }

            if (exportErrors.Count > 0)
            {
                throw new AggregateException(exportErrors);
            }
        }

        /// <summary>
        /// Sends a close request for finalizeDate to the CloseUrl setting. If the connection's user
        /// name is blank, it uses the user name from the process's default network credentials.
        /// </summary>
        public virtual void FinializeData(DateTime finalizeDate)
        {
            if (connection_ == null)
            {
                throw EnrichException(new InvalidOperationException(clk_Exception_NotConnected), finalizeDate);
            }

            var requestUrl = ApplicationConfiguration.GetOptionAsString(EffortRecorderOnline.SettingCloseUrl);
            var userName = connection_.userName_;
            if (string.IsNullOrWhiteSpace(userName))
            {
                userName = System.Net.CredentialCache.DefaultNetworkCredentials.UserName;
            }
            var closeInformation = new EffortRecorderCloseRequest(userName, finalizeDate);

            connection_.CallExecute(requestUrl, closeInformation, true);
        }
    }
}
