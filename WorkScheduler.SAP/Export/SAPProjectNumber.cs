/*
 * Supplies fixed cost types, project numbers and their task lists, all built in memory from enums
 * and constant codes. BuildDatas fills three static collections once in the static constructor and
 * again when the attendance/absence setting changes to a new value, so every instance shares one
 * set. Each cost type, project number and task carries a Guid that packs a numeric identifier and
 * an offset, and ReadTasksForCostUnit unpacks the identifier from a cost unit's Guid to pick its
 * task list. ReadProjectNumbers re-stamps the Guids of six project entries with the current time
 * but keeps their identifiers, so that lookup still resolves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorkScheduler.Base;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.SAP.Common;

namespace WorkScheduler.SAP.Export
{
    internal class SAPProjectNumber
        : NotifyableObject
        , IExportProjectProvider
        , IPlugin
    {
        #region Consts / struct

        /// <summary>
        /// Plugin name; it also prefixes the clk_ localization keys and the enum text keys built in
        /// GetLanguageText, so renaming it changes every lookup key.
        /// </summary>
        private const string pluginName_ = "SAPProjectNumber";

        /// <summary>
        /// Localization keys passed to BasePlugin.GetLanguageText for the project headings, e.g.
        /// clk_ProjectNumber_SLAProject is SAPProjectNumber.ProjectNumber.SLAProject.
        /// </summary>
        private const string clk_ProjectNumber = $"{pluginName_}.ProjectNumber";
        private const string clk_ProjectNumber_MissingProjectNumber = clk_ProjectNumber + ".MissingProjectNumber";
        private const string clk_ProjectNumber_GeneralActivities = clk_ProjectNumber + ".GeneralActivities";
        private const string clk_ProjectNumber_SupportActivities = clk_ProjectNumber + ".SupportActivities";
        private const string clk_ProjectNumber_LegacyProjectApp = clk_ProjectNumber + ".LegacyProject.ApplicationSoftware";
        private const string clk_ProjectNumber_LegacyProjectComm = clk_ProjectNumber + ".LegacyProject.Commissioning";
        private const string clk_ProjectNumber_LegacyProjectSupp = clk_ProjectNumber + ".LegacyProject.SupportServices";
        private const string clk_ProjectNumber_SLAProject = clk_ProjectNumber + ".SLAProject";
        private const string clk_ProjectNumber_E2EProjectEng = clk_ProjectNumber + ".E2EProject.Engineering";
        private const string clk_ProjectNumber_E2EProjectComm = clk_ProjectNumber + ".E2EProject.Commissioning";

        /// <summary>
        /// CUPN_ values become CostUnit.Projectnumber and are what ReadProjectNumbers matches
        /// against; CUPD_ values only appear in the display text before the localized heading.
        /// </summary>
        private const string CUPN_MissingProjectNumber = "------";
        private const string CUPD_MissingProjectNumber = "000000";
        private const string CUPN_GeneralActivity = "DPI0001";
        private const string CUPD_GeneralActivity = "DP-I0001";
        private const string CUPN_SupportActivity = "DPI0002";
        private const string CUPD_SupportActivity = "DP-I0002";
        private const string CUPN_LegacyProjectApp = "DP_____2511";
        private const string CUPD_LegacyProjectApp = "DP-_____2511";
        private const string CUPN_LegacyProjectComm = "DP_____2512";
        private const string CUPD_LegacyProjectComm = "DP-_____2512";
        private const string CUPN_LegacyProjectSupp = "DP_____2514";
        private const string CUPD_LegacyProjectSupp = "DP-_____2514";
        private const string CUPN_SLAProject = "DPF____2514";
        private const string CUPD_SLAProject = "DP-F____2514";
        private const string CUPN_E2EProjectEng = "DPY____111";
        private const string CUPD_E2EProjectEng = "DP-Y____111";
        private const string CUPN_E2EProjectComm = "DPY____112";
        private const string CUPD_E2EProjectComm = "DP-Y____112";

        /// <summary>
        /// Identifiers packed into project-number Guids and used as proNumTasks_ keys; they share
        /// that dictionary with AttendanceAbsenceTypes values, so a value equal to an absence code
        /// would make BuildDatas throw on Dictionary.Add.
        /// </summary>
        private enum ProjectTypes
            : long
        {
            MissingProjectNumber = 0,
            GeneralActivity = 10000,
            SupportActivity = 20000,
            LegacyProjectApp = 100000,
            LegacyProjectComm = 100001,
            LegacyProjectSupp = 100002,
            SLAProject = 200000,
            E2EProjectEng = 300000,
            E2EProjectComm = 300001,
        }

        /// <summary>
        /// Each value yields a cost type; every value but LabourHours also yields its own project
        /// number and a one-task list keyed by the value, while the LabourHours cost type Guid
        /// becomes the child Guid of all project tasks.
        /// </summary>
        private enum AttendanceAbsenceTypes
            : long
        {
            Vacation = 100,
            Sick = 110,
            PublicHoliday = 120,
            VoluntaryServices = 160,
            LabourHours = 800,
            Administration = 820,
            SalesSupport = 840,
            MeetingsOpenLines = 850,
            TrainingSillDevelop = 860,
            TrainingGivenInternally = 861,
            WorksCouncil = 880,
        }
        /// <summary>
        /// Configuration key read in the constructor and watched in
        /// ApplicationConfiguration_SettingChanged; its value is the text put before each
        /// four-digit absence code.
        /// </summary>
        internal const string SettingAttendanceAbsencePostfix = nameof(SAPProjectNumber) + ".AttendanceAbsencePostfix";

        /// <summary>
        /// Each member of these task enums becomes one task numbered by its value, with text looked
        /// up under the enum type name, e.g. GeneralActivitiesTasks.Teamleading gives 0010 - plus
        /// its resource text.
        /// </summary>
        private enum MissingProjectNumberTasks
            : int
        {
            PreliminaryTimeEntry = 0,
        }

        private enum GeneralActivitiesTasks
            : int
        {
            Teamleading = 10,
            EmployeeAppraisalGSR = 11,
            Standardization = 12,
            Infrastructure = 13,
            RDDetailedScheduling = 14,
            RDLMS = 15,
            RDWorkflow = 16,
            RDMWS = 17,
            RDPEM = 18,
            RDEnMS = 19,
            RDEquipmentModule = 20,
            RDMaintenance = 21,
            RDPrintService = 22,
            RDScanner = 23,
            RDOthers = 24,
            RDEBR = 25,
            ClarificationWithPOM = 26,
            OneDelivery = 27,
            StandardizationByMeansOfAI = 28,
            MissingWorkload = 29,
            CyberResilienceAct = 30,
            E2E = 31,
            OtherTasksNotAssignable = 32,
        }

        /// <summary>
        /// Declaration order does not matter: Enum.GetValues returns members sorted by value, so
        /// SupportPartner_SI_OEMs (10) is the first task and SubsidiarySupport_Spain (40) sits
        /// between 30 and 50.
        /// </summary>
        private enum SupportActivitiesTasks
            : int
        {
            SupportPartnerPackages = 20,
            SupportForIndBillingOfEndCustomer = 30,
            SubsidiarySupport_US = 50,
            SubsidiarySupport_Netherlands = 60,
            SubsidiarySupport_Ukraine = 70,
            SubsidiarySupport_SEMexico = 80,
            SubsidiarySupport_SEBrasil = 90,
            SubsidiarySupport_China = 100,
            SubsidiarySupport_OtherSEEntities = 110,
            InstallationWithoutProjectNo = 120,
            SupportPartner_SI_OEMs = 10,
            SubsidiarySupport_Spain = 40,
        }

        /// <summary>
        /// Shared by all three legacy project numbers, so each of them gets the same single task.
        /// </summary>
        private enum LegacyProjectTasks
            : long
        {
            Site = 130,
        }

        private enum SLAProjectTasks
            : long
        {
            SupportGeneral = 10,
            SupportTickets = 20,
        }

        /// <summary>
        /// The task list follows value order, not this listing, so UnforessenEfforts (1310) comes
        /// last, after Flex3 (1300).
        /// </summary>
        private enum E2EProjectTasks
            : long
        {
            ProjectManagement = 1010,
            InternalMeeting = 1020,
            ExternalMeeting = 1030,
            Specification = 1040,
            ProjectInstallaation = 1050,
            PCSEngPLC = 1060,
            PCSEngSQLWebFrontend = 1070,
            MESEng = 1080,
            Interfaces = 1090,
            BaseModules = 1100,
            LMSEng = 1110,
            CIPEng = 1120,
            AVEVAEng = 1130,
            PreFAT = 1140,
            FAT = 1150,
            ReworkFAT = 1160,
            ReportsAnalytics = 1170,
            Documentation = 1180,
            EngReqork = 1190,
            TestPhase = 1200,
            UnforessenEfforts = 1310,
            CRExtension = 1220,
            Flex1 = 1280,
            FLex2 = 1290,
            Flex3 = 1300,
            InternalSupport = 1230,
            Consultiong = 1240,
            Training = 1250,
            OpenPointsFromSAT = 1260,
            SystemProblems = 1270,
        }

        private enum E2ECommTasks
            : long
        {
            TravelTime = 2010,
            Commissioning = 2020,
            CommissioningRework = 2030,
            Hypercare = 2040,
            CRExtension = 2050,
            PlanLabor = 2,
            PurchaseIGServices = 500,
        }
        #endregion

        /// <summary>
        /// Looks up prefix.main in the WorkScheduler.SAP.General resources and turns a missing text
        /// into an empty string, so names built from it never hold null.
        /// </summary>
        private static string GetResxText(string prefix, string main)
        {
            return ResManager.GetLanguageTextFormat("WorkScheduler.SAP.General", prefix + "." + main) ?? string.Empty;
        }

        /// <summary>
        /// Builds the key SAPProjectNumber.&lt;enum type name&gt;.&lt;member&gt;, e.g.
        /// SAPProjectNumber.SLAProjectTasks.SupportTickets.
        /// </summary>
        private static string GetLanguageText<T>(string main)
            where T : struct, Enum
        {
            return GetResxText(pluginName_ + "." + typeof(T).Name, main);
        }

        /// <summary>
        /// Static, so all instances share these; BuildDatas clears and refills them in place, and
        /// ReadCostTypes and ReadProjectNumbers hand out the lists themselves.
        /// </summary>
        private static readonly List<CostType> costTypes_;
        private static readonly List<CostUnit> projectNumbers_;
        /// <summary>
        /// Maps the identifier packed in a cost unit's Guid, a project type or absence value, to
        /// that unit's task list.
        /// </summary>
        private static readonly Dictionary<long, List<Base.Model.Task>> proNumTasks_;

        private static string attendanceAbsencePostfix_;

        /// <summary>
        /// Starts the cached prefix empty and builds with AA, so the lists exist before any
        /// instance applies its configured prefix.
        /// </summary>
        static SAPProjectNumber()
        {
            costTypes_ = [];
            projectNumbers_ = [];
            proNumTasks_ = [];
            attendanceAbsencePostfix_ = "";

            BuildDatas("AA");
        }

        /// <summary>
        /// Packs two longs into a Guid: both become bytes, and on a little-endian machine the whole
        /// 16-byte array is reversed, putting the offset big-endian in bytes 0 to 7 and the
        /// identifier big-endian in bytes 8 to 15. For ToGuid(100), bytes 0 to 14 are zero and byte
        /// 15 is 0x64.
        /// </summary>
        private static Guid ToGuid(long identitfier, long offset = 0)
        {
            var guidData = BitConverter.GetBytes(identitfier).Concat(BitConverter.GetBytes(offset)).ToArray();

            if (BitConverter.IsLittleEndian)
            {
                guidData = guidData.Reverse().ToArray();
            }

            return new Guid(guidData);
        }

        /// <summary>
        /// Reverses ToGuid's packing: ToByteArray returns the bytes given to the Guid constructor,
        /// and on little-endian machines bytes 8 to 15 are read big-endian, so ToGuid(100, 1) and
        /// ToGuid(100, 1700000000) both give 100.
        /// </summary>
        private static long IdentifierFromGuid(Guid guid)
        {
            var buffer = guid.ToByteArray();
            if (!BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt64(buffer, 8);
            }
            else
            {
                long result = 0;
                for (var i = 8; i < 16; i++)
                {
                    // Shifts in one byte at a time, most significant first; trailing bytes 01 86
                    // A0 give 100000.
                    result = (result << 8) | buffer[i];
                }
                return result;
            }
        }

        /// <summary>
        /// Builds one task per enum member in Enum.GetValues order; every task gets the same child
        /// Guid, which links it to a cost type.
        /// </summary>
        private static List<Base.Model.Task> GetTaskListFromEnum<T>(long itemGuidOffset, Guid childGuid)
            where T : struct, Enum
        {
            var result = new List<Base.Model.Task>();

            foreach (T enumValue in Enum.GetValues<T>())
            {
                result.Add(GetTask<T>(enumValue, itemGuidOffset, childGuid));
            }

            return result;
        }

        /// <summary>
        /// Task text is the member value padded to four digits plus the localized name, e.g.
        /// E2ECommTasks.PlanLabor gives 0002 - &lt;text&gt;; the Guid packs the value with
        /// itemGuidOffset.
        /// </summary>
        private static Base.Model.Task GetTask<T>(T enumValue, long itemGuidOffset, Guid childGuid)
            where T : struct, Enum
            => new($"{Convert.ToInt64(enumValue):0000} - {GetLanguageText<T>(enumValue.ToString())}")
            {
                Guid = ToGuid(Convert.ToInt64(enumValue), itemGuidOffset),
                ChildGuid = childGuid,
            };

        /// <summary>
        /// Rebuilds all three collections for a prefix, skipping the work when the prefix equals
        /// the cached one. Clearing first matters because proNumTasks_.Add throws on a key already
        /// present.
        /// </summary>
        private static void BuildDatas(string attendanceAbsencePrefix)
        {
            if (attendanceAbsencePostfix_ == attendanceAbsencePrefix)
            {
                return;
            }
            attendanceAbsencePostfix_ = attendanceAbsencePrefix;

            costTypes_.Clear();
            projectNumbers_.Clear();
            proNumTasks_.Clear();

            // With prefix AA, Vacation (100) yields cost type 0100 / <name> with Guid ToGuid(100),
            // project number AA0100 with Guid ToGuid(100, 1), and tasks under key 100 whose one
            // task points back to the cost type Guid.
            foreach (var absence in Enum.GetValues<AttendanceAbsenceTypes>().Select(v => (long)v))
            {
                var iguid = ToGuid(absence);
                var absencecode = $"{attendanceAbsencePrefix}{absence:0000}";
                var name = GetLanguageText<AttendanceAbsenceTypes>(((AttendanceAbsenceTypes)absence).ToString());

                costTypes_.Add(new CostType(iguid, $"{absence:0000} / {name}"));
                // 800 is LabourHours: it stays a cost type only, and the same Guid is rebuilt
                // below as activityGuid for the project tasks.
                if (absence != 800)
                {
                    projectNumbers_.Add(new CostUnit($"{absencecode} / {name}")
                    {
                        Projectnumber = absencecode,
                        Guid = ToGuid(absence, 1),
                    });

                    // The key equals the identifier in this project number's Guid, so
                    // ReadTasksForCostUnit finds this list through it.
                    proNumTasks_.Add(absence, [GetTask((AttendanceAbsenceTypes)absence, 0, iguid)]);
                }
            }

            // Equals the LabourHours cost type Guid built in the loop and serves as child Guid for
            // every project task below.
            Guid activityGuid = ToGuid((long)AttendanceAbsenceTypes.LabourHours);
            // Shared by the missing-project cost type and cost unit; its identifier 0 matches the
            // MissingProjectNumber task key.
            Guid missingIguid = ToGuid(0, 1);

            var mpStr = BasePlugin.GetLanguageText(clk_ProjectNumber_MissingProjectNumber);
            costTypes_.Add(new CostType(missingIguid, $"{(long)ProjectTypes.MissingProjectNumber:0000} / {mpStr}"));
            projectNumbers_.Add(new CostUnit($"{CUPD_MissingProjectNumber} / {mpStr}") { Projectnumber = CUPN_MissingProjectNumber, Guid = missingIguid });
            proNumTasks_.Add((long)ProjectTypes.MissingProjectNumber, GetTaskListFromEnum<MissingProjectNumberTasks>(0, missingIguid));

            // From here on project numbers get no cost type of their own; their Guids carry the
            // ProjectTypes value that keys their task list.
            projectNumbers_.Add(new CostUnit(CUPD_GeneralActivity + " / " + BasePlugin.GetLanguageText(clk_ProjectNumber_GeneralActivities))
            {
                Projectnumber = CUPN_GeneralActivity,
                Guid = ToGuid((long)ProjectTypes.GeneralActivity)
            });
            proNumTasks_.Add((long)ProjectTypes.GeneralActivity, GetTaskListFromEnum<GeneralActivitiesTasks>(0, activityGuid));

            projectNumbers_.Add(new CostUnit(CUPD_SupportActivity + " / " + BasePlugin.GetLanguageText(clk_ProjectNumber_SupportActivities))
            {
                Projectnumber = CUPN_SupportActivity,
                Guid = ToGuid((long)ProjectTypes.SupportActivity)
            });
            proNumTasks_.Add((long)ProjectTypes.SupportActivity, GetTaskListFromEnum<SupportActivitiesTasks>(0, activityGuid));

            // Ids will be assigned when reading the projectnumbers.
            projectNumbers_.Add(new CostUnit(CUPD_LegacyProjectApp + " / " + BasePlugin.GetLanguageText(clk_ProjectNumber_LegacyProjectApp))
            {
                Projectnumber = CUPN_LegacyProjectApp,
                Guid = ToGuid((long)ProjectTypes.LegacyProjectApp)
            });
            proNumTasks_.Add((long)ProjectTypes.LegacyProjectApp, GetTaskListFromEnum<LegacyProjectTasks>(0, activityGuid));

            projectNumbers_.Add(new CostUnit(CUPD_LegacyProjectComm + " / " + BasePlugin.GetLanguageText(clk_ProjectNumber_LegacyProjectComm))
            {
                Projectnumber = CUPN_LegacyProjectComm,
                Guid = ToGuid((long)ProjectTypes.LegacyProjectApp)
            });
            proNumTasks_.Add((long)ProjectTypes.LegacyProjectComm, GetTaskListFromEnum<LegacyProjectTasks>(0, activityGuid
));

            projectNumbers_.Add(new CostUnit(CUPD_LegacyProjectSupp + " / " + BasePlugin.GetLanguageText(clk_ProjectNumber_LegacyProjectSupp))
            {
                Projectnumber = CUPN_LegacyProjectSupp,
                Guid = ToGuid((long)ProjectTypes.LegacyProjectApp)
            });
            proNumTasks_.Add((long)ProjectTypes.LegacyProjectSupp, GetTaskListFromEnum<LegacyProjectTasks>(0, activityGuid));

            projectNumbers_.Add(new CostUnit(CUPD_SLAProject + " / " + BasePlugin.GetLanguageText(clk_ProjectNumber_SLAProject))
            {
                Projectnumber = CUPN_SLAProject,
                Guid = ToGuid((long)ProjectTypes.SLAProject)
            });
            proNumTasks_.Add((long)ProjectTypes.SLAProject, GetTaskListFromEnum<SLAProjectTasks>(0, activityGuid));

            projectNumbers_.Add(new CostUnit(CUPD_E2EProjectEng + " / " + BasePlugin.GetLanguageText(clk_ProjectNumber_E2EProjectEng))
            {
                Projectnumber = CUPN_E2EProjectEng,
                Guid = ToGuid((long)ProjectTypes.E2EProjectEng)
            });
            proNumTasks_.Add((long)ProjectTypes.E2EProjectEng, GetTaskListFromEnum<E2EProjectTasks>(0, activityGuid));

            projectNumbers_.Add(new CostUnit(CUPD_E2EProjectComm + " / " + BasePlugin.GetLanguageText(clk_ProjectNumber_E2EProjectComm))
            {
                Projectnumber = CUPN_E2EProjectComm,
                Guid = ToGuid((long)ProjectTypes.E2EProjectComm)
            });
            proNumTasks_.Add((long)ProjectTypes.E2EProjectComm, GetTaskListFromEnum<E2ECommTasks>(0, activityGuid));
        }

        /// <summary>
        /// Checks the three stored dependencies for null, subscribes to setting changes and then
        /// calls the handler once with the current configured prefix, so BuildDatas runs with that
        /// value instead of the static AA default.
        /// </summary>
        public SAPProjectNumber(IApplicationConfiguration applicationConfiguration, IShowWindow showWindow, ILogProvider logProvider, IPluginProxy<ICostUnitProvider> costUnitProvider)
        {
            applicationConfiguration_ = applicationConfiguration ?? throw new ArgumentNullException(nameof(applicationConfiguration));
            logProvider_ = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
            costUnitProvider_ = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider));

            applicationConfiguration_.SettingChanged += ApplicationConfiguration_SettingChanged;
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingAttendanceAbsencePostfix, applicationConfiguration_.GetOptionAsString(SettingAttendanceAbsencePostfix), false));
        }
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            GC.SuppressFinalize(this);
        }
        private readonly IApplicationConfiguration applicationConfiguration_;
        private readonly ILogProvider logProvider_;
        private readonly IPluginProxy<ICostUnitProvider> costUnitProvider_;
        private bool isConnected_;

        /// <summary>
        /// Rebuilds the shared data only for the absence-prefix setting, treating a null value as
        /// an empty prefix; because the data is static, a change seen by one instance affects all.
        /// </summary>
        protected virtual void ApplicationConfiguration_SettingChanged(object sender, SettingEventArgs e)
        {
            if (e.SettingName == SettingAttendanceAbsencePostfix)
            {
                BuildDatas(e.NewValue ?? "");
            }
        }

        public string PluginName => pluginName_;

        /// <summary>
        /// Connection is only a flag here, and Connect always reports success.
        /// </summary>
        public bool Connect()
        {
            isConnected_ = true;
            return isConnected_;
        }
        public void Disconnect()
        {
            isConnected_ = false;
        }
        public bool IsConnected()
        {
            return isConnected_;
        }

        /// <summary>
        /// Returns the shared static list itself, so a later BuildDatas clears and refills what
        /// callers hold.
        /// </summary>
        public IEnumerable<CostType> ReadCostTypes()
            => costTypes_;

        public IEnumerable<CostUnit> ReadProjectNumbers()
            => ReadProjectNumbers(DateTime.Now);

        /// <summary>
        /// Re-stamps the Guids of the legacy, SLA and E2E entries in place with the current Unix
        /// time as offset; the identifier half stays the project type, so IdentifierFromGuid still
        /// yields the task key, e.g. the SLA entry becomes ToGuid(200000, now). Other entries keep
        /// their BuildDatas Guids.
        /// </summary>
        public IEnumerable<CostUnit> ReadProjectNumbers(DateTime selectedDate)
        {
            foreach (var projectNumber in projectNumbers_)
            {
                switch (projectNumber.Projectnumber)
                {
                    case CUPN_LegacyProjectApp:
                        projectNumber.Guid = ToGuid((long)ProjectTypes.LegacyProjectApp, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                        break;

                    case CUPN_LegacyProjectComm:
                        projectNumber.Guid = ToGuid((long)ProjectTypes.LegacyProjectComm, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                        break;

                    case CUPN_LegacyProjectSupp:
                        projectNumber.Guid = ToGuid((long)ProjectTypes.LegacyProjectSupp, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                        break;

                    case CUPN_SLAProject:
                        projectNumber.Guid = ToGuid((long)ProjectTypes.SLAProject, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                        break;

                    case CUPN_E2EProjectEng:
                        projectNumber.Guid = ToGuid((long)ProjectTypes.E2EProjectEng, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                        break;

                    case CUPN_E2EProjectComm:
                        projectNumber.Guid = ToGuid((long)ProjectTypes.E2EProjectComm, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                        break;
                }
            }

            return projectNumbers_;
        }

        /// <summary>
        /// Resolves tasks in three steps: the current cost unit provider maps projectKey to a unit,
        /// IdentifierFromGuid takes the identifier from its Guid, and proNumTasks_ maps that to a
        /// list. Returns null if either lookup misses and throws if no provider is current.
        /// </summary>
        public IEnumerable<Base.Model.Task>? ReadTasksForCostUnit(int projectKey)
        {
            if (costUnitProvider_.Current == null)
            {
                throw new InvalidOperationException(ResManager.GetLanguageText("WorkScheduler.SAP.General", "SAPExport.Exception.ProjectnumberProviderNotFound"));
            }
            if (!costUnitProvider_.Current.CostUnits.TryGetValue(projectKey, out var projectNumber))
            {
                return null;
            }

            var guid = IdentifierFromGuid(projectNumber.Guid);
            if (proNumTasks_.TryGetValue(guid, out var tasks))
            {
                return tasks;
            }

            return null;
        }

    }
}
