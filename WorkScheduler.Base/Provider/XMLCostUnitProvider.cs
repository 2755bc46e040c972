/*
 * Reads and writes cost units, each with its list of tasks, in costunits.xml in the application
 * data folder, using XMLProviderBase for file access and the format Version. Load rebuilds the
 * collection from the file. It drops entries whose number is invalid and upgrades older files:
 * project numbers are padded to six digits, and a missing project number is filled in from the
 * unit number. It also adds zero tasks, adds a "<None>" unit when nothing was loaded, and calls
 * Save whenever it repaired or upgraded something. Save always builds a complete new document from
 * CostUnits. It writes whatever Version holds, which is 1 until Load has run.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Provider
{
    /// <summary>
    /// This class provides the functionality do read and save CostUnits.
    /// </summary>
    public class XMLCostUnitProvider : XMLProviderBase, ICostUnitProvider
    {
        /// <summary>
        /// Load does not check element names. It reads every child of the root as a cost unit and
        /// every child of a cost unit as a task, and only the attribute names below matter.
        /// </summary>
        private const string c_RootElem = "CostUnits";
        private const string c_CostUnitElem = "CostUnit";
        private const string c_CostUnitAttrNumber = "number";
        private const string c_CostUnitAttrInactive = "inactive";
        private const string c_CostUnitAttrProjectnumber = "projectnumber"; // was added in version 2
        private const string c_CostUnitAttrDescription = "description";
        private const string c_CostUnitAttrGuid = "guid";
        private const string c_TaskElem = "task";
        private const string c_TaskAttrNumber = "number";
        private const string c_TaskAttrInactive = "inactive";
        private const string c_TaskAttrDescription = "description";
        private const string c_TaskAttrGuid = "guid";
        private const string c_TaskAttrChildGuid = "childGuid";

        /// <summary>
        /// Key of the default unit that Load adds when the file yields no cost units at all.
        /// </summary>
        private const int c_ZeroCostUnit = 0;
        private const string c_ZeroCostUnitDesc = "<None>";

        /// <summary>
        /// Files with a lower version are upgraded while loading and then saved again at this
        /// version.
        /// </summary>
        private const int c_CurrentVersion = 2;

        [PreferredConstructor]
        public XMLCostUnitProvider(LogProviderProxy logProvider, IAppInformation appInformation) : base(logProvider)
        {
            CostUnits = CostUnitBindingList.CreateWithSorting();

            // The provider reads and writes this full path, plus a ".new" file beside it used
            // during writes.
            Filename = System.IO.Path.Combine(appInformation.DataLocation, "costunits.xml");
        }

        protected string Filename { get; private set; }

        private static XDocument CreateNewDocument(int version)
        {
            return CreateNewDocument(c_RootElem, version);
        }

        public string PluginName { get { return "XMLCostUnitProvider"; } }

        /// <summary>
        /// Loads the CostUnit collection from file.
        /// </summary>
        public void Load()
        {
            // Clearing first means a repeated Load replaces the entries instead of appending
            // duplicates.
            CostUnits.Clear();

            var saveNeeded = false;
            // The result is null when neither the file nor its ".new" copy exists. Reading also
            // sets Version from the root's version attribute, or to 1 if it has none.
            var xdoc = ReadDocFromFile(Filename);
            if (xdoc != null)
            {
                saveNeeded = Version < c_CurrentVersion;

                foreach(var costUnitElem in xdoc.Root.Elements())
                {
                    var attr = costUnitElem.Attribute(c_CostUnitAttrNumber);
                    int number;
                    // An entry without a parseable integer number is dropped, and the file is
                    // saved so the dropped entry disappears from disk.
                    if(attr == null || !int.TryParse(attr.Value, out number))
                    {
                        saveNeeded = true;
                        continue;
                    }

                    attr = costUnitElem.Attribute(c_CostUnitAttrInactive);
                    var costUnitInactive = false;
                    // A value other than true or false, in any letter case, makes bool.Parse throw
                    // and ends Load with an exception.
                    if (attr != null) costUnitInactive = bool.Parse(attr.Value);

                    attr = costUnitElem.Attribute(c_CostUnitAttrProjectnumber);
                    // A missing project number defaults to the unit number as text. The flag
                    // records this for the description prefix below, and the file is marked for
                    // saving.
                    var projectNumber = number.ToString();
                    bool projectNumberDefault = false;
                    if(attr != null) projectNumber = attr.Value;
                    else  saveNeeded = projectNumberDefault = true;

                    // For example, number 42 in a version 1 file becomes "000042". PadLeft never
                    // shortens values that are already longer.
                    if(Version < c_CurrentVersion) projectNumber = projectNumber.PadLeft(6, '0');

                    attr = costUnitElem.Attribute(c_CostUnitAttrDescription);
                    var description = string.Empty;
                    if (attr != null) description = attr.Value;
                    int projNo;
                    // Only for a defaulted project number. A description of at least 6 characters
                    // whose first six do not parse as an integer is prefixed, so in a version 1
                    // file, 42 with "Support" becomes "000042 / Support". Shorter descriptions,
                    // and ones starting with six digits, stay as they are.
                    if(projectNumberDefault && description.Length >= 6 && !int.TryParse(description.Substring(0 , 6), out projNo))
                    {
                        description = $"{projectNumber} / {description}";
                        saveNeeded = true;
                    }
                    attr = costUnitElem.Attribute(c_CostUnitAttrGuid);
                    var guid = Guid.Empty;
                    // A missing guid gives Guid.Empty. A malformed one makes Guid.Parse throw.
                    if (attr != null) guid = Guid.Parse(attr.Value);

                    var costUnit = new CostUnit(number, description) {Inactive = costUnitInactive, Projectnumber = projectNumber, Guid = guid };

                    foreach (var element in costUnitElem.Elements())
                    {
                        attr = element.Attribute(c_TaskAttrNumber);
                        int num;
                        // As with cost units, a task without a parseable integer number is skipped
                        // and the file is marked for saving.
                        if (attr == null || !int.TryParse(attr.Value, out num))
                        {
                            saveNeeded = true;
                            continue;
                        }

                        attr = element.Attribute(c_TaskAttrInactive);
                        var taskInactive = false;
                        if (attr != null) taskInactive = bool.Parse(attr.Value);

                        attr = element.Attribute(c_TaskAttrDescription);
                        var taskDescription = string.Empty;
                        if (attr != null) taskDescription = attr.Value;

                        attr = element.Attribute(c_TaskAttrGuid);
                        var taskGuid = Guid.Empty;
                        if (attr != null) taskGuid = Guid.Parse(attr.Value);

                        attr = element.Attribute(c_TaskAttrChildGuid);
                        var childGuid = Guid.Empty;
                        // A missing childGuid gives Guid.Empty, the same as the task guid.
                        if (attr != null) childGuid = Guid.Parse(attr.Value);

                        costUnit.Tasks.Add(new Task(num, taskDescription) { Inactive = taskInactive, Guid = taskGuid, ChildGuid = childGuid});
                    }

                    // A true result from AddZeroTasks means the unit was changed, so the file is
                    // saved.
                    if (costUnit.AddZeroTasks()) saveNeeded = true;

                    // The flags are reset after construction and repair, so freshly loaded units
                    // and tasks count as unmodified.
                    costUnit.IsChanged = false;
                    foreach(var item in costUnit.Tasks) item.IsChanged = false;

                    CostUnits.Add(costUnit);
                }
            }

            // Raising Version here makes the following Save write version 2, so the next Load does
            // not upgrade again.
            Version = c_CurrentVersion;

            if(CostUnits.Count == 0)
            {
                // there is no default Cost unit - so add one. Otherwise there will be no registrations possible on a new installation
                var noUnit = new CostUnit(c_ZeroCostUnit, c_ZeroCostUnitDesc);
                // The default unit's project number is "000000".
                noUnit.Projectnumber = c_ZeroCostUnit.ToString().PadLeft(6, '0');
                noUnit.AddZeroTasks();
                CostUnits.Add(noUnit);

                saveNeeded = true;
            }

            // A file that was read cleanly at the current version is not rewritten.
            if(saveNeeded) Save();
        }

        /// <summary>
        /// Saves the current CostUnit collection to a file.
        /// </summary>
        public void Save()
        {
            // Every attribute is written for every unit and task, so a saved file always carries
            // projectnumber, guid and childGuid.
            var xdoc = CreateNewDocument(Version);

            foreach(var costUnit in CostUnits)
            {
                var costUnitElem = new XElement(c_CostUnitElem,
                    new XAttribute(c_CostUnitAttrNumber, costUnit.Key),
                    new XAttribute(c_CostUnitAttrInactive, costUnit.Inactive),
                    new XAttribute(c_CostUnitAttrProjectnumber, costUnit.Projectnumber),
                    new XAttribute(c_CostUnitAttrDescription, costUnit.Description),
                    new XAttribute(c_CostUnitAttrGuid, costUnit.Guid));

                foreach(var task in costUnit.Tasks)
                {
                    var taskElem = new XElement(c_TaskElem,
                        new XAttribute(c_TaskAttrNumber, task.Key),
                        new XAttribute(c_TaskAttrInactive, task.Inactive),
                        new XAttribute(c_TaskAttrDescription, task.Description),
                        new XAttribute(c_TaskAttrGuid, task.Guid),
                        new XAttribute(c_TaskAttrChildGuid, task.ChildGuid));

                    costUnitElem.Add(taskElem);
                }

                xdoc.Root.Add(costUnitElem);
            }

            // WriteDocToFile writes through a ".new" file and logs any exception instead of
            // throwing it.
            WriteDocToFile(xdoc, Filename);
        }

        /// <summary>
        /// The collection is keyed by cost unit number, and Save writes each Key as the number
        /// attribute.
        /// </summary>
        public KeyedCollection<int, CostUnit> CostUnits { get; private set; }
    }
}
