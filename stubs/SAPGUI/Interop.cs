// Stand-in for SAP GUI for Windows (a host program): the SAP GUI scripting interop types
// (SAPFEWSELib) that WorkScheduler's SAP command program and event helpers use. The scripting
// objects behind them are the in-memory engine in Engine.cs.
namespace SAPFEWSELib
{
    public interface GuiComponent
    {
        string Id { get; }
        string Name { get; }
    }

    /// <summary>
    /// A visible element; Text is what it shows or what is typed into it.
    /// </summary>
    public interface GuiVComponent : GuiComponent
    {
        string Text { get; set; }
    }

    public interface GuiComponentCollection
    {
        int Count { get; }
        GuiComponent ElementAt(int index);
    }

    public interface GuiApplication : GuiComponent
    {
        /// <summary>
        /// The open connections.
        /// </summary>
        GuiComponentCollection Children { get; }

        GuiConnection OpenConnection(string description, bool sync);
    }

    public interface GuiConnection : GuiComponent
    {
        /// <summary>
        /// The sessions of the connection.
        /// </summary>
        GuiComponentCollection Children { get; }
    }

    public interface GuiSession : GuiComponent
    {
        void StartTransaction(string transaction);

        /// <summary>
        /// The element with the id (for example "wnd[0]/usr/ctxtCATSFIELDS-PERNR"); an unknown id
        /// throws.
        /// </summary>
        GuiComponent FindById(string id);
    }

    public interface GuiFrameWindow : GuiVComponent
    {
        /// <summary>
        /// A virtual key: 0 Enter, 11 Save.
        /// </summary>
        void SendVKey(int vKey);
    }

    public interface GuiStatusbar : GuiVComponent
    {
        /// <summary>
        /// "S" success, "W" warning, "E" error, "" none.
        /// </summary>
        string MessageType { get; }
    }

    public interface GuiTableControl : GuiVComponent
    {
        int RowCount { get; }

        GuiComponentCollection Columns { get; }

        GuiVComponent GetCell(int row, int column);
    }

    // Engine events of the scripting engine: the types that the event helpers (003) implement;
    // nothing here raises them, so the interfaces name no members.
    public interface _DsapfewseEvents { }

    public delegate void _DsapfewseEvents_CreateSessionEventHandler(GuiSession session);
    public delegate void _DsapfewseEvents_DestroySessionEventHandler(GuiSession session);
    public delegate void _DsapfewseEvents_IgnoreSessionEventHandler(int session);
    public delegate void _DsapfewseEvents_ErrorEventHandler(int errorId, string description1, string description2, string description3, string description4);

    public interface _DsapfewseEvents_Event { }

    // Session events: the types that the event helpers (003) implement.
    public interface ISapSessionEvents { }

    public delegate void ISapSessionEvents_ChangeEventHandler(GuiSession session, GuiComponent component, object commandArray);
    public delegate void ISapSessionEvents_StartRequestEventHandler(GuiSession session);
    public delegate void ISapSessionEvents_EndRequestEventHandler(GuiSession session);
    public delegate void ISapSessionEvents_DestroyEventHandler(GuiSession session);
    public delegate void ISapSessionEvents_ErrorEventHandler(GuiSession session, int errorId, string description1, string description2, string description3, string description4);
    public delegate void ISapSessionEvents_HitEventHandler(GuiSession session, GuiComponent component, string innerObject);
    public delegate void ISapSessionEvents_ContextMenuEventHandler(GuiSession session, GuiVComponent component);
    public delegate void ISapSessionEvents_AutomationFCodeEventHandler(GuiSession session, string functionCode);
    public delegate void ISapSessionEvents_ActivatedEventHandler(GuiSession session);
    public delegate void ISapSessionEvents_FocusChangedEventHandler(GuiSession session, GuiVComponent component);
    public delegate void ISapSessionEvents_HistoryOpenedEventHandler(GuiSession session, GuiVComponent component);
    public delegate void ISapSessionEvents_ProgressIndicatorEventHandler(int percentage, string text);
    public delegate void ISapSessionEvents_AbapScriptingEventEventHandler(string parameter);

    public interface ISapSessionEvents_Event { }
}
