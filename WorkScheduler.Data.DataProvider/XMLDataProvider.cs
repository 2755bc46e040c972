using System.Xml.Linq;
using System.Xml;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.Base.Interface;
using System;
using System.Collections.Generic;
using RIS = WorkScheduler.Base.Interface;
using System.Linq;
using System.IO;
using System.Text;

namespace WorkScheduler.Data.DataProvider
{
    [Obsolete("Please no longer use the XMLDataProvider, use the LiteDBProvider",false)]
    public class XMLDataProvider: IDataProvider
    {
        #region interface Event handler
        /// <summary>
        /// event if a time element is added
        /// </summary>
        public event ElementAddedEventHandler ElementAdded;
        /// <summary>
        /// raises the  element added event 
        /// </summary>
        /// <param name="entry">time element with all informations</param>
        protected void OnElementAdded(RIS.EntryRef entry)
        {
            ElementAdded?.Invoke(entry);
        }
        /// <summary>
        /// event if time element is changed
        /// </summary>
        public event ElementChangedEventHandler ElementChanged;
        /// <summary>
        /// raises element changed event
        /// </summary>
        /// <param name="entry">time element  with all informations</param>
        protected void OnElementChanged(RIS.EntryRef entry)
        {
            ElementChanged?.Invoke(entry);
        }
        /// <summary>
        /// event if a time element is deleted
        /// </summary>
        public event ElementDeletedEventHandler ElementDeleted;
        /// <summary>
        /// raises the element deleted event
        /// </summary>
        /// <param name="entry">the deleted time element with all informations</param>
        protected void OnElementDeleted(RIS.EntryRef entry)
        {
            ElementDeleted?.Invoke(entry);
        }
        #endregion
        private string _filename;
        private XDocument _xDoc;

        protected ILogProvider LogProvider { get; private set; }
        /// <summary>
        /// Default constructor to create a new xml data provider
        /// </summary>
        /// <param name="logProvider">log provider</param>
        /// <param name="appInformation">Application information Getter interface</param>
        [PreferredConstructor]
        public XMLDataProvider(ILogProvider logProvider, IAppInformation appInformation)
        {
            LogProvider = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
            if (appInformation == null)
            {
                throw new ArgumentNullException(nameof(appInformation));
            }
            _filename = Path.Combine(appInformation.DataLocation, "timeitem" + Extension);
        }
        /// <summary>
        /// Creates a new XML Data provider
        /// </summary>
        /// <param name="logProvider">log provider</param>
        /// <param name="filename">Filename (without extension) for database File</param>
        public XMLDataProvider(ILogProvider logProvider, string filename)
        {
            LogProvider = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentNullException(nameof(filename));
            }
            _filename = filename+Extension;
        }
        /// <summary>
        /// Writes te Xdocument to file (with correct formatting)
        /// </summary>
        private void WriteDocToFile()
        {
            // Writes to a side file first and swaps it in, so the old file stays whole until the
            // new one is fully written; ReadDBFile promotes a leftover ".new" file when the main
            // file is missing.
            try
            {
                using (var writer = new XmlTextWriter(_filename + ".new", Encoding.UTF8) {Formatting = Formatting.Indented} )
                {
                    _xDoc.WriteTo(writer);
                }
                File.Delete(_filename);
                File.Move(_filename + ".new", _filename);
            }
            catch (Exception e)
            {
                LogProvider.Error(e);
                throw;
            }
        }
        /// <summary>
        /// Returns Name of plugin
        /// </summary>
        public string PluginName => "XMLDataProvider";
        /// <summary>
        /// Returns the file extension
        /// </summary>
        public string Extension => ".wsx";
        /// <summary>
        /// Create a new empty database file
        /// Caution, if a database is present it will be overwritten
        /// </summary>
        public void CreateNewDBFile()
        {
            _xDoc = new XDocument(
                new XDeclaration("1.0", null, null),
                new XElement("WorkScheduler"));
            WriteDocToFile();
        }
        /// <summary>
        /// Opens the file with timeelements
        /// </summary>
        public void ReadDBFile()
        {
            // A missing file is recovered from a finished ".new" side file if one exists,
            // otherwise an empty database is created before loading.
            if (!File.Exists(_filename))
            {
                if (File.Exists(_filename + ".new"))
                {
                    File.Move(_filename + ".new", _filename);
                }
                else
                {
                    CreateNewDBFile();
                }
            }
            _xDoc = XDocument.Load(_filename);
        }
        /// <summary>
        /// Opens the file with  given filename
        /// </summary>
        /// <param name="filename">FileName including path but without extension</param>
        public void ReadDBFile(string filename)
        {
            // Like the constructor, this appends the extension.
            _filename = filename + Extension;
            ReadDBFile();
        }
        /// <summary>
        /// Read all time elements (all dates)
        /// </summary>
        /// <param name="filename">from a different database file</param>
        /// <returns>all time elements </returns>
        public EntryRef[] ExportAllElements(string filename)
        {
            // The extension is appended here and again by the constructor, so the filename must
            // come without extension.
            if (!File.Exists(filename + Extension))
            {
                throw new Exception("File does not exists");
            }
            // A separate provider reads the other file, so this instance's document and filename
            // stay untouched.
            var dp = new XMLDataProvider(LogProvider, filename);
            dp.ReadDBFile();
            var nodes = dp.ReadINodes();
            // Capacity guess of 60 entries per month; with 12 month nodes the list starts at 720
            // slots.
            var list = new List<EntryRef>(60 * nodes.Length);
            foreach (var node in nodes)
            {
                list.AddRange(dp.ReadElements(node.Year, node.Month));
            }
            return list.ToArray();
        }
        /// <summary>
        /// Read all time elements of given year and month
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public EntryRef[] ReadElements(int year, int month)
        {
            // Attributes are compared as text, so "3" matches month 3 but a stored "03" would not.
            var yms = from ws in _xDoc.Root.Elements() where ws.Attribute("year").Value == year.ToString() && ws.Attribute("month").Value == month.ToString() select ws;
            var res = new List<EntryRef>();
            foreach (var ym in yms)
            {
                foreach (var ele in ym.Elements())
                {
                    // Caption is optional on stored elements.
                    res.Add(new EntryRef
                    {
                        Idx = int.Parse(ele.Attribute("Idx").Value),
                        From = DateUtils.FromTimestampOffset(ulong.Parse(ele.Attribute("From").Value)),
                        Till = DateUtils.FromTimestampOffset(ulong.Parse(ele.Attribute("Till").Value)),
                        Type = int.Parse(ele.Attribute("Type").Value),
                        CostUnit = int.Parse(ele.Attribute("CostUnit").Value),
                        Task = int.Parse(ele.Attribute("Task").Value),
                        Caption = ele.Attribute("Caption")?.Value,
                        Guid = Guid.Parse(ele.Attribute("Guid").Value)
                    });
                }
            }
            // Returns an empty array when the month has no node; several nodes for the same month
            // are merged.
            return res.ToArray();
        }
        /// <summary>
        /// read all year/month elements. These node informations have no further information, just year and month
        /// </summary>
        /// <returns></returns>
        public INodeRef[] ReadINodes()
        {
            var res = new List<INodeRef>();
            // Every child of the root must carry numeric year and month attributes, otherwise
            // int.Parse throws.
            foreach (var ele in _xDoc.Root.Elements())
            {
                res.Add(new INodeRef
                {
                    Year = int.Parse(ele.Attribute("year").Value),
                    Month = int.Parse(ele.Attribute("month").Value)
                });
            }
            return res.ToArray();
        }
        /// <summary>
        /// Delete a  time element
        /// </summary>
        /// <param name="year">Year of the element that will be deleted</param>
        /// <param name="month">Month of the element that will be deleted</param>
        /// <param name="idx">per month unique index</param>
        public void ResetElement(int year, int month, int idx)
        {
            var yms = from ws in _xDoc.Root.Elements() where ws.Attribute("year").Value == year.ToString() && ws.Attribute("month").Value == month.ToString() select ws;
            if (yms.Count() > 0)
            {
                var els = from e in yms.Elements() where  e.Attribute("Idx").Value == idx.ToString() select e;
                if (els.Count() > 0)
                {
                    var el = els.First();
                    // The removed element keeps its attributes, so the event item can still be
                    // built from it after saving.
                    el.Remove();
                    // The file is written before listeners are told, so a handler that rereads
                    // sees the entry already gone.
                    WriteDocToFile();
                    var evItem = new EntryRef
                    {
                        Idx = int.Parse(el.Attribute("Idx").Value),
                        From = DateUtils.FromTimestampOffset(ulong.Parse(el.Attribute("From").Value)),
                        Till = DateUtils.FromTimestampOffset(ulong.Parse(el.Attribute("Till").Value)),
                        Type = int.Parse(el.Attribute("Type").Value),
                        CostUnit = int.Parse(el.Attribute("CostUnit").Value),
                        Task = int.Parse(el.Attribute("Task").Value),
                        Guid = Guid.Parse(el.Attribute("Guid").Value)

                    };
                    // Caption is optional on stored elements.
                    if (el.Attribute("Caption") != null)
                    {
                        evItem.Caption = el.Attribute("Caption").Value;
                    }
                    OnElementDeleted(evItem);
                }
            }
        }
        /// <summary>
        /// Save/create a timeentry element
        /// </summary>
        /// <param name="year">year of day element</param>
        /// <param name="month">month of day element</param>
        /// <param name="idx">id of day element, if negative a new idx will be created.
        /// Id will be returned</param>
        /// <param name="from">from time that will be saved</param>
        /// <param name="till">till time that will be saved</param>
        /// <param name="type">Work type id</param>
        /// <param name="costUnit">Cost unit id</param>
        /// <param name="task">Task id</param>
        /// <param name="caption">Caption that will be saved</param>
        /// <param name="guid">identification guid of the entry</param>
        /// <returns>idx of element (will be the same as the idx parameter unless this is negative or not available)</returns>
        public int SaveElement(int year, int month, int idx, DateTimeOffset from, DateTimeOffset till, int type, int costUnit, int task, string caption, Guid guid)
        {
            return SaveElement(year, month, idx, new EntryRef
            {
                From = from,
                Till = till,
                Type = type,
                CostUnit = costUnit,
                Task = task,
                Caption = caption,
                Guid = guid
            });
        }
        /// <summary>
        /// Save/create a timeentry element
        /// </summary>
        /// <param name="year">year of day element</param>
        /// <param name="month">month of day element</param>
        /// <param name="idx">id of day element, if negative a new idx will be created.
        /// Id will be returned</param>
        /// <param name="element">the timeentry</param>
        /// <returns>idx of element (will be the same as the idx parameter unless this is negative or not available)</returns>
        public int SaveElement(int year, int month, int idx, EntryRef element)
        {
            // Only the first matching month node is used; a new one is appended to the root when
            // none exists.
            var yms = from ws in _xDoc.Root.Elements() where ws.Attribute("year").Value == year.ToString() && ws.Attribute("month").Value == month.ToString() select ws;
            XElement y;
            if (yms.Count() > 0)
            {
                y = yms.First();
            }
            else
            {
                y = new XElement("yearmonth", new XAttribute("year", year), new XAttribute("month", month));
                _xDoc.Root.Add(y);
            }
            // Copies the entry so the caller's object is never changed; the Idx passed in the
            // element is ignored in favour of the idx parameter.
            var item = new EntryRef
            {
                Idx = idx,
                From = element.From,
                Till = element.Till,
                Caption = element.Caption,
                Type = element.Type,
                CostUnit = element.CostUnit,
                Task = element.Task,
                Guid = element.Guid
            };
            // The entry is found by its Guid, as the index is unique only within a month: an entry of
            // another month is taken out there and saved as new in this month.
            var el = _xDoc.Root.Elements().Elements().FirstOrDefault(e => e.Attribute("Guid").Value == item.Guid.ToString());
            if (el != null && el.Parent != y)
            {
                el.Remove();
                el = null;
            }
            // A negative idx always creates a new entry. Changed and added events are raised once
            // the attributes are set and the file is written.
            var added = el == null || idx < 0;
            if (added)
            {
                if (y.Elements().Count() > 0)
                {
                    // The new index is the month's highest plus one, e.g. indexes 0, 1 and 4 give
                    // 5; gaps from deletions are never refilled.
                    idx = (from ele in y.Elements() select int.Parse(ele.Attribute("Idx").Value)).Max() + 1;
                }
                else
                {
                    // The first entry of a month gets index 0.
                    idx = 0;
                }
                el = new XElement("work", new XAttribute("Idx", idx));
                y.Add(el);
                item.Idx = idx;
            }
            // Times are stored as the local clock time, so the original offset is not kept and the
            // value is read back through FromTimestampOffset.
            el.SetAttributeValue("From", DateUtils.ToTimestamp(item.From.LocalDateTime));
            el.SetAttributeValue("Till", DateUtils.ToTimestamp(item.Till.LocalDateTime));
            el.SetAttributeValue("Type", item.Type);
            el.SetAttributeValue("CostUnit", item.CostUnit);
            el.SetAttributeValue("Task", item.Task);
            // A null caption removes the attribute, which is why readers treat Caption as
            // optional.
            el.SetAttributeValue("Caption", item.Caption);
            el.SetAttributeValue("Guid", item.Guid);
            WriteDocToFile();
            if (added)
                OnElementAdded(item);
            else
                OnElementChanged(item);
            // Returns the index actually used, which differs from the argument when a new element
            // was created.
            return idx;
        }
    }
}
