/*
 * Receives callbacks from the session's event connection point and forwards each one to a matching
 * delegate field, which the event provider fills in after creating the sink. A new sink has every
 * delegate null and a zero cookie. The provider sets one delegate and the cookie returned by
 * Advise, so each callback method forwards only when its own delegate is set and returns
 * otherwise. Because the connection point calls every method on every registered sink, these null
 * checks keep a handler for one event from seeing the others.
 */
namespace SAPFEWSELib
{
  /// <summary>
  /// FHidden marks the type as hidden in a type library. ClassInterfaceType.None stops COM from
  /// generating a class interface, so it is reached only through the event interface it implements.
  /// </summary>
  [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
  [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
  public sealed class ISapSessionEvents_SinkHelper : ISapSessionEvents
  {
    /// <summary>
    /// The delegate fields are public so the provider's add accessors can set them directly; each
    /// add sets only one of them.
    /// </summary>
    public ISapSessionEvents_ChangeEventHandler m_ChangeDelegate;
    public ISapSessionEvents_StartRequestEventHandler m_StartRequestDelegate;
    public ISapSessionEvents_EndRequestEventHandler m_EndRequestDelegate;
    public ISapSessionEvents_DestroyEventHandler m_DestroyDelegate;
    public ISapSessionEvents_ErrorEventHandler m_ErrorDelegate;
    public ISapSessionEvents_HitEventHandler m_HitDelegate;
    public ISapSessionEvents_ContextMenuEventHandler m_ContextMenuDelegate;
    public ISapSessionEvents_AutomationFCodeEventHandler m_AutomationFCodeDelegate;
    public ISapSessionEvents_ActivatedEventHandler m_ActivatedDelegate;
    public ISapSessionEvents_FocusChangedEventHandler m_FocusChangedDelegate;
    public ISapSessionEvents_HistoryOpenedEventHandler m_HistoryOpenedDelegate;
    public ISapSessionEvents_ProgressIndicatorEventHandler m_ProgressIndicatorDelegate;
    public ISapSessionEvents_AbapScriptingEventEventHandler m_AbapScriptingEventDelegate;
    /// <summary>
    /// Holds the registration cookie from Advise. It is zero until the provider stores it, and
    /// remove passes it to Unadvise.
    /// </summary>
    public int m_dwCookie;

    /// <summary>
    /// Forwards all three arguments unchanged; commandArray stays a plain object.
    /// </summary>
    public void Change(GuiSession session, GuiComponent component, object commandArray)
    {
      if (this.m_ChangeDelegate == null)
        return;
      this.m_ChangeDelegate(session, component, commandArray);
    }

    public void StartRequest(GuiSession session)
    {
      if (this.m_StartRequestDelegate == null)
        return;
      this.m_StartRequestDelegate(session);
    }

    public void EndRequest(GuiSession session)
    {
      if (this.m_EndRequestDelegate == null)
        return;
      this.m_EndRequestDelegate(session);
    }

    public void Destroy(GuiSession session)
    {
      if (this.m_DestroyDelegate == null)
        return;
      this.m_DestroyDelegate(session);
    }

    /// <summary>
    /// Passes the error id and all four description strings through in the order received.
    /// </summary>
    public void Error(
      GuiSession session,
      int errorId,
      string description1,
      string description2,
      string description3,
      string description4)
    {
      if (this.m_ErrorDelegate == null)
        return;
      this.m_ErrorDelegate(session, errorId, description1, description2, description3, description4);
    }

    /// <summary>
    /// innerObject is forwarded as given, together with the session and component.
    /// </summary>
    public void Hit(GuiSession session, GuiComponent component, string innerObject)
    {
      if (this.m_HitDelegate == null)
        return;
      this.m_HitDelegate(session, component, innerObject);
    }

    public void ContextMenu(GuiSession session, GuiVComponent component)
    {
      if (this.m_ContextMenuDelegate == null)
        return;
      this.m_ContextMenuDelegate(session, component);
    }

    public void AutomationFCode(GuiSession session, string functionCode)
    {
      if (this.m_AutomationFCodeDelegate == null)
        return;
      this.m_AutomationFCodeDelegate(session, functionCode);
    }

    public void Activated(GuiSession session)
    {
      if (this.m_ActivatedDelegate == null)
        return;
      this.m_ActivatedDelegate(session);
    }

    public void FocusChanged(GuiSession session, GuiVComponent component)
    {
      if (this.m_FocusChangedDelegate == null)
        return;
      this.m_FocusChangedDelegate(session, component);
    }

    public void HistoryOpened(GuiSession session, GuiVComponent component)
    {
      if (this.m_HistoryOpenedDelegate == null)
        return;
      this.m_HistoryOpenedDelegate(session, component);
    }

    /// <summary>
    /// The only callback here without a session argument; percentage and text are forwarded as
    /// received.
    /// </summary>
    public void ProgressIndicator(int percentage, string text)
    {
      if (this.m_ProgressIndicatorDelegate == null)
        return;
      this.m_ProgressIndicatorDelegate(percentage, text);
    }

    /// <summary>
    /// Forwards the single parameter string when a handler is set.
    /// </summary>
    public void AbapScriptingEvent(string parameter)
    {
      if (this.m_AbapScriptingEventDelegate == null)
        return;
      this.m_AbapScriptingEventDelegate(parameter);
    }

    /// <summary>
    /// Internal, so sinks are created only inside this assembly. The explicit null and zero
    /// assignments match the field defaults and leave every callback inert until a delegate is set.
    /// </summary>
    internal ISapSessionEvents_SinkHelper()
    {
      this.m_dwCookie = 0;
      this.m_ChangeDelegate = (ISapSessionEvents_ChangeEventHandler) null;
      this.m_StartRequestDelegate = (ISapSessionEvents_StartRequestEventHandler) null;
      this.m_EndRequestDelegate = (ISapSessionEvents_EndRequestEventHandler) null;
      this.m_DestroyDelegate = (ISapSessionEvents_DestroyEventHandler) null;
      this.m_ErrorDelegate = (ISapSessionEvents_ErrorEventHandler) null;
      this.m_HitDelegate = (ISapSessionEvents_HitEventHandler) null;
      this.m_ContextMenuDelegate = (ISapSessionEvents_ContextMenuEventHandler) null;
      this.m_AutomationFCodeDelegate = (ISapSessionEvents_AutomationFCodeEventHandler) null;
      this.m_ActivatedDelegate = (ISapSessionEvents_ActivatedEventHandler) null;
      this.m_FocusChangedDelegate = (ISapSessionEvents_FocusChangedEventHandler) null;
      this.m_HistoryOpenedDelegate = (ISapSessionEvents_HistoryOpenedEventHandler) null;
      this.m_ProgressIndicatorDelegate = (ISapSessionEvents_ProgressIndicatorEventHandler) null;
      this.m_AbapScriptingEventDelegate = (ISapSessionEvents_AbapScriptingEventEventHandler) null;
    }
  }
}
