// Stand-in for SAP GUI for Windows (a host program): the running SAP GUI, found through the
// Running Object Table wrapper (SapROTWr) as "SAPGUI", with an in-memory scripting engine. It has
// one logged-on connection with one session, in which transaction CAT2 shows a time sheet
// (personnel number and date, then the week's table tblSAPLCATSTC_CATSD). Saved weeks are kept in
// memory as long as the process runs. The user's date format is dd.MM.yyyy, numbers are
// 1,234.56.
using System.Globalization;

namespace SapROTWr
{
    /// <summary>
    /// Finds running programs by their name in the Running Object Table.
    /// </summary>
    public class CSapROTWrapper
    {
        /// <summary>
        /// The static SapGui.Running is built on first use with one connection and its session, so
        /// GetROTEntry("SAPGUI") always finds a running SAP GUI here, unlike the real wrapper,
        /// which gives null when SAP GUI is not running. A session's FindById resolves only the ids
        /// its current screen shows. Enter and Ctrl+S arrive through SendVKey 0 and 11. Save checks
        /// the hour columns before replacing the saved lines of the person's week, which
        /// Application keys by personnel number and Monday.
        /// </summary>
        public object GetROTEntry(string name) => name == "SAPGUI" ? SAPFEWSELib.Engine.SapGui.Running : null;
    }
}

namespace SAPFEWSELib.Engine
{
    /// <summary>
    /// The running SAP GUI; GetScriptingEngine gives its scripting application.
    /// </summary>
    public sealed class SapGui
    {
        public static SapGui Running { get; } = new();

        private readonly Application application_ = new();

        public object GetScriptingEngine() => application_;
    }

    internal class Component : GuiComponent
    {
        public Component(string id) => Id = id;

        public string Id { get; }
        public string Name => Id[(Id.LastIndexOf('/') + 1)..];
    }

    internal sealed class Collection : GuiComponentCollection
    {
        private readonly IReadOnlyList<GuiComponent> items_;

        public Collection(IReadOnlyList<GuiComponent> items) => items_ = items;

        public int Count => items_.Count;

        public GuiComponent ElementAt(int index) => items_[index];
    }

    internal sealed class Application : Component, GuiApplication
    {
        private readonly List<GuiComponent> connections_ = new();
        private readonly Dictionary<(string, DateTime), List<string[]>> sheets_ = new();

        public Application() : base("/app")
        {
            connections_.Add(new Connection(this, 0));
        }

        public GuiComponentCollection Children => new Collection(connections_);

        /// <summary>
        /// The description and sync arguments are ignored here: each call just adds another
        /// connection holding one session on no screen, whereas SAP GUI opens a connection to the
        /// system that the description names.
        /// </summary>
        public GuiConnection OpenConnection(string description, bool sync)
        {
            var connection = new Connection(this, connections_.Count);
            connections_.Add(connection);
            return connection;
        }

        /// <summary>
        /// The saved lines of a person's week.
        /// </summary>
        internal List<string[]> Sheet(string personalNumber, DateTime monday)
        {
            if (!sheets_.TryGetValue((personalNumber, monday), out var lines))
                sheets_[(personalNumber, monday)] = lines = new List<string[]>();
            return lines;
        }
    }

    internal sealed class Connection : Component, GuiConnection
    {
        private readonly List<GuiComponent> sessions_ = new();

        public Connection(Application application, int index) : base($"/app/con[{index}]")
        {
            sessions_.Add(new Session(application, Id + "/ses[0]"));
        }

        public GuiComponentCollection Children => new Collection(sessions_);
    }

    internal sealed class Field : Component, GuiVComponent
    {
        public Field(string id) : base(id) { }

        public string Text { get; set; } = "";
    }

    internal sealed class Statusbar : Component, GuiStatusbar
    {
        public Statusbar(string id) : base(id) { }

        public string Text { get; set; } = "";
        public string MessageType { get; private set; } = "";

        public void Set(string type, string text)
        {
            MessageType = type;
            Text = text;
        }
    }

    internal sealed class Window : Component, GuiFrameWindow
    {
        private readonly Session session_;

        public Window(Session session, string id) : base(id) => session_ = session;

        public string Text { get; set; } = "SAP";

        public void SendVKey(int vKey) => session_.OnVKey(vKey);
    }

    internal sealed class Table : Component, GuiTableControl
    {
        internal static readonly string[] ColumnNames =
        {
            "txtCATSFIELDS-ASTERISK", "ctxtCATSD-RKOSTL", "ctxtCATSD-RNPLNR", "ctxtCATSD-VORNR", "ctxtCATSD-AWART", "ctxtCATSD-VERSL",
            "txtCATSD-DAY1", "txtCATSD-DAY2", "txtCATSD-DAY3", "txtCATSD-DAY4", "txtCATSD-DAY5", "txtCATSD-DAY6", "txtCATSD-DAY7",
        };

        private const int c_EmptyRows = 10;

        public Table(string id) : base(id) { }

        public string Text { get; set; } = "";

        /// <summary>
        /// The rows shown: the saved lines, then empty rows.
        /// </summary>
        internal List<string[]> Rows { get; } = new();

        public int RowCount => Rows.Count;

        public GuiComponentCollection Columns => new Collection(ColumnNames.Select(x => (GuiComponent)new Component($"{Id}/{x}")).ToList());

        public GuiVComponent GetCell(int row, int column)
        {
            if (row < 0 || row >= Rows.Count || column < 0 || column >= ColumnNames.Length)
                throw new ArgumentOutOfRangeException(nameof(row), $"No cell [{column},{row}] in {Id}");
            return new Cell(this, row, column);
        }

        internal void Show(IEnumerable<string[]> lines)
        {
            Rows.Clear();
            Rows.AddRange(lines.Select(x => (string[])x.Clone()));
            for (int i = 0; i < c_EmptyRows; i++)
                Rows.Add(ColumnNames.Select(x => "").ToArray());
        }

        private sealed class Cell : Component, GuiVComponent
        {
            private readonly Table table_;
            private readonly int row_;
            private readonly int column_;

            public Cell(Table table, int row, int column) : base($"{table.Id}/{ColumnNames[column]}[{column},{row}]")
            {
                table_ = table;
                row_ = row;
                column_ = column;
            }

            public string Text
            {
                get => table_.Rows[row_][column_];
                set
                {
                    // The line type is shown by SAP and cannot be typed.
                    if (column_ > 0)
                        table_.Rows[row_][column_] = value?.Trim() ?? "";
                }
            }
        }
    }

    /// <summary>
    /// A logged-on session: CAT2's first screen takes the personnel number and a date, Enter
    /// shows the week of the date, Save (Ctrl+S) keeps the filled rows.
    /// </summary>
    internal sealed class Session : Component, GuiSession
    {
        private const string c_DateFormat = "dd.MM.yyyy";
        private enum Screen { None, Initial, Entry }

        private readonly Application application_;
        private readonly Window window_;
        private readonly Statusbar statusbar_;
        private readonly Field personalNumber_;
        private readonly Field inputDate_;
        private readonly Table table_;
        private Screen screen_;
        private DateTime monday_;

        public Session(Application application, string id) : base(id)
        {
            application_ = application;
            window_ = new Window(this, id + "/wnd[0]");
            statusbar_ = new Statusbar(id + "/wnd[0]/sbar");
            personalNumber_ = new Field(id + "/wnd[0]/usr/ctxtCATSFIELDS-PERNR");
            inputDate_ = new Field(id + "/wnd[0]/usr/ctxtCATSFIELDS-INPUTDATE");
            table_ = new Table(id + "/wnd[0]/usr/tblSAPLCATSTC_CATSD");
        }

        public void StartTransaction(string transaction)
        {
            statusbar_.Set("", "");
            if (!string.Equals(transaction, "CAT2", StringComparison.OrdinalIgnoreCase))
            {
                screen_ = Screen.None;
                statusbar_.Set("E", $"Transaction {transaction} does not exist");
                return;
            }
            screen_ = Screen.Initial;
            personalNumber_.Text = "";
            inputDate_.Text = DateTime.Today.ToString(c_DateFormat, CultureInfo.InvariantCulture);
        }

        public GuiComponent FindById(string id)
        {
            var local = id.StartsWith(Id + "/", StringComparison.Ordinal) ? id[(Id.Length + 1)..] : id;
            GuiComponent found = local switch
            {
                "wnd[0]" => window_,
                "wnd[0]/sbar" => statusbar_,
                "wnd[0]/usr/ctxtCATSFIELDS-PERNR" when screen_ == Screen.Initial => personalNumber_,
                "wnd[0]/usr/ctxtCATSFIELDS-INPUTDATE" when screen_ != Screen.None => inputDate_,
                "wnd[0]/usr/tblSAPLCATSTC_CATSD" when screen_ == Screen.Entry => table_,
                _ => null,
            };
            return found ?? throw new ArgumentException($"The control could not be found by id: {id}", nameof(id));
        }

        internal void OnVKey(int vKey)
        {
            statusbar_.Set("", "");
            if (vKey == 0 && screen_ != Screen.None)
                Enter();
            else if (vKey == 11 && screen_ == Screen.Entry)
                Save();
        }

        private void Enter()
        {
            if (screen_ == Screen.Entry)
            {
                Check();
                return;
            }
            if (!DateTime.TryParseExact(inputDate_.Text, c_DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                statusbar_.Set("E", $"Invalid date {inputDate_.Text}");
                return;
            }
            if (personalNumber_.Text.Length == 0 || !personalNumber_.Text.All(char.IsDigit))
            {
                statusbar_.Set("E", $"Personnel number {personalNumber_.Text} does not exist");
                return;
            }
            monday_ = date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
            table_.Show(application_.Sheet(personalNumber_.Text, monday_));
            screen_ = Screen.Entry;
        }

        /// <summary>
        /// The filled rows, or null with an error in the status bar when an hour is no number.
        /// </summary>
        private List<string[]> Check()
        {
            var filled = table_.Rows.Where(row => row.Skip(1).Any(x => x.Length > 0)).ToList();
            var wrong = filled.SelectMany(row => row.Skip(6)).FirstOrDefault(x => x.Length > 0 && !double.TryParse(x, NumberStyles.Number, CultureInfo.InvariantCulture, out _));
            if (wrong == null)
                return filled;
            statusbar_.Set("E", $"Enter a numeric value ({wrong})");
            return null;
        }

        private void Save()
        {
            var filled = Check();
            if (filled == null)
                return;
            var sheet = application_.Sheet(personalNumber_.Text, monday_);
            sheet.Clear();
            sheet.AddRange(filled.Select(x => { var line = (string[])x.Clone(); line[0] = "*"; return line; }));
            table_.Show(sheet);
            statusbar_.Set("S", "Data saved");
        }
    }
}
