/*
 * Exposes COM connection-point callbacks as .NET events. Each event's add accessor creates a sink
 * object and registers it with the source's connection point. The remove accessor finds the first
 * sink holding an equal delegate, unregisters it by its cookie, and releases the connection point
 * once no sinks are left. The connection point is looked up lazily on the first add, together with
 * a new sink list, and all thirteen events share that one connection point and list. Every
 * accessor locks the provider instance, so adds and removes run one at a time.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SAPFEWSELib
{
  internal sealed partial class ISapSessionEvents_EventProvider : ISapSessionEvents_Event, IDisposable
  {
    /// <summary>
    /// Source object given to the constructor. Only Init reads it, and it is kept for the
    /// provider's whole lifetime so Init can run again after the last handler was removed and the
    /// connection point released.
    /// </summary>
    private IConnectionPointContainer m_ConnectionPointContainer;
    /// <summary>
    /// Holds one sink helper per subscribed handler, for every event together. It is null until the
    /// first add and set back to null when the last sink is removed, so a remove before any add
    /// finds nothing and returns.
    /// </summary>
    private ArrayList m_aEventSinkHelpers;
    /// <summary>
    /// Null means "not connected"; every add accessor checks it to decide whether Init must run
    /// before Advise.
    /// </summary>
    private IConnectionPoint m_ConnectionPoint;

    /// <summary>
    /// Must run before the first Advise. It asks the container for the connection point of the
    /// event interface and creates an empty sink list, overwriting whatever the two fields held.
    /// </summary>
    private void Init()
    {
      IConnectionPoint ppCP = null;
      // The 16 bytes form the interface ID of the outgoing event interface requested from
      // FindConnectionPoint.
      Guid guid = new Guid(new byte[16]
      {
        164,
        31,
        167,
        103,
        129,
        147,
        97,
        64,
        179,
        187,
        116,
        165,
        69,
        199,
        88,
        116
      });
      // The guid goes by ref only because the interop signature declares it that way; it is a
      // local, so nothing outside this method sees it.
      this.m_ConnectionPointContainer.FindConnectionPoint(ref guid, out ppCP);
      this.m_ConnectionPoint = ppCP;
      // A fresh list is made on each Init. Init only runs while m_ConnectionPoint is null, and the
      // release in every remove accessor nulls the list at the same moment, so no live sinks are
      // dropped here.
      this.m_aEventSinkHelpers = new ArrayList();
    }

    /// <summary>
    /// Each handler added here gets its own sink with only m_ChangeDelegate set. The connection
    /// point calls every method on every sink, but the sink's null checks let only Change through
    /// to this handler.
    /// </summary>
    public event ISapSessionEvents_ChangeEventHandler Change
    {
      add
      {
        lock (this)
        {
          // Lazy connect: the first add, or the first add after the last remove released the
          // connection point, runs Init.
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          // Advise happens before the delegate is stored. A callback arriving in between reaches a
          // sink whose delegates are all null and is ignored. If Advise throws, the sink never
          // enters the list, though any Init above has already run.
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          // This cookie is what remove later passes to Unadvise to drop exactly this sink and no
          // other.
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          sessionEventsSinkHelper.m_ChangeDelegate = value;
          // Adding the same handler twice creates two sinks and two cookies, so the handler is
          // called twice per event and must be removed twice.
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          // A null list means nothing was added since construction or since the last full release,
          // so removing does nothing.
          if (this.m_aEventSinkHelpers != null)
          {
            // count is read before RemoveAt. Because the loop breaks right after a removal, this
            // older value is only used to tell whether the removed sink was the last one.
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              // Delegate equality compares target and method, so a new delegate built from the
              // same method and object still matches. Only the first matching sink is removed per
              // call, and a handler that was never added matches nothing.
              if (aEventSinkHelper.m_ChangeDelegate != null && object.Equals(aEventSinkHelper.m_ChangeDelegate, value))
              {
                // The sink leaves the list before Unadvise is called on its cookie.
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                // count <= 1 means the list held only this sink, across all events. Example: with
                // one Change and one Error handler, count is 2, so removing Change keeps the
                // connection; removing Error next sees count 1 and releases it.
                if (count <= 1)
                {
                  // Drops the runtime's reference to the connection point. Nulling both fields
                  // makes the next add on any event call Init again, which fetches the connection
                  // point anew and starts an empty list.
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Same pattern as Change: one sink per handler, with only m_StartRequestDelegate filled in.
    /// </summary>
    public event ISapSessionEvents_StartRequestEventHandler StartRequest
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          // Each Advise is a separate registration on the shared connection point, even when
          // several handlers belong to this one event.
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          sessionEventsSinkHelper.m_StartRequestDelegate = value;
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              // Sinks created for other events have a null m_StartRequestDelegate, so the null
              // test skips them before the equality check.
              if (aEventSinkHelper.m_StartRequestDelegate != null && object.Equals(aEventSinkHelper.m_StartRequestDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                // The shared list is counted here, so handlers of other events keep the connection
                // point alive after the last StartRequest handler is gone.
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Subscribes through its own sink with only m_EndRequestDelegate set; otherwise identical to
    /// the accessors above.
    /// </summary>
    public event ISapSessionEvents_EndRequestEventHandler EndRequest
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          // If Init found no connection point, m_ConnectionPoint is still null here and Advise
          // cannot be called on it.
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          sessionEventsSinkHelper.m_EndRequestDelegate = value;
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              // Worked case: handlers h1 and h2 give list [s1, s2]. Removing h2 sees count 2,
              // skips s1, matches s2 at index 1, removes it and unadvises its cookie; 2 > 1, so it
              // only breaks. Removing h1 then sees count 1 and releases.
              if (aEventSinkHelper.m_EndRequestDelegate != null && object.Equals(aEventSinkHelper.m_EndRequestDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Destroy handlers are wired the same way, through a sink carrying only m_DestroyDelegate.
    /// </summary>
    public event ISapSessionEvents_DestroyEventHandler Destroy
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          // The delegate is stored on the sink and not in a multicast field on the provider; the
          // list of sinks is the only record of subscribers.
          sessionEventsSinkHelper.m_DestroyDelegate = value;
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              // A handler added once and removed twice finds no match the second time, and nothing
              // changes.
              if (aEventSinkHelper.m_DestroyDelegate != null && object.Equals(aEventSinkHelper.m_DestroyDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Error handlers receive the session, an error id and four description strings through their
    /// own sink.
    /// </summary>
    public event ISapSessionEvents_ErrorEventHandler Error
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          // Only this field is set, so the sink ignores every callback except Error.
          sessionEventsSinkHelper.m_ErrorDelegate = value;
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              if (aEventSinkHelper.m_ErrorDelegate != null && object.Equals(aEventSinkHelper.m_ErrorDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                // After the release, a later Error add goes through Init again and gets a new
                // cookie from a fresh Advise.
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Hit subscriptions follow the same add and remove rules as the other events.
    /// </summary>
    public event ISapSessionEvents_HitEventHandler Hit
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          sessionEventsSinkHelper.m_HitDelegate = value;
          // The list grows by one per add, regardless of which event the handler belongs to.
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              // The search runs in list order, so with duplicate Hit handlers the earliest-added
              // sink is removed first.
              if (aEventSinkHelper.m_HitDelegate != null && object.Equals(aEventSinkHelper.m_HitDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// ContextMenu uses a dedicated sink per handler, holding only m_ContextMenuDelegate.
    /// </summary>
    public event ISapSessionEvents_ContextMenuEventHandler ContextMenu
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          // Set after the cookie; both are set before the sink is added to the list, so remove
          // never sees a sink without its cookie.
          sessionEventsSinkHelper.m_ContextMenuDelegate = value;
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              if (aEventSinkHelper.m_ContextMenuDelegate != null && object.Equals(aEventSinkHelper.m_ContextMenuDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                // The last remaining sink triggers the release even if it belongs to ContextMenu
                // and all earlier ones belonged to other events.
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// AutomationFCode handlers receive the session and a function code string through their own
    /// sink.
    /// </summary>
    public event ISapSessionEvents_AutomationFCodeEventHandler AutomationFCode
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          // Other delegate fields on this sink stay null from the sink's constructor.
          sessionEventsSinkHelper.m_AutomationFCodeDelegate = value;
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              // Matching is by delegate equality, not by cookie; callers cannot target a specific
              // registration.
              if (aEventSinkHelper.m_AutomationFCodeDelegate != null && object.Equals(aEventSinkHelper.m_AutomationFCodeDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Activated follows the shared pattern: lazy Init, one sink and one Advise per handler.
    /// </summary>
    public event ISapSessionEvents_ActivatedEventHandler Activated
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          // Only m_ActivatedDelegate is set, so this sink forwards nothing but Activated.
          sessionEventsSinkHelper.m_ActivatedDelegate = value;
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              if (aEventSinkHelper.m_ActivatedDelegate != null && object.Equals(aEventSinkHelper.m_ActivatedDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                // When this was the only sink, the connection point is released, and both fields
                // go null before the break.
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// FocusChanged handlers each get their own sink and cookie.
    /// </summary>
    public event ISapSessionEvents_FocusChangedEventHandler FocusChanged
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          // The handler is stored after Advise, so a FocusChanged callback during Advise does not
          // reach it.
          sessionEventsSinkHelper.m_FocusChangedDelegate = value;
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              // Sinks of other events fail the null test and are passed over without comparing
              // delegates.
              if (aEventSinkHelper.m_FocusChangedDelegate != null && object.Equals(aEventSinkHelper.m_FocusChangedDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// HistoryOpened subscriptions are wired through a sink with only m_HistoryOpenedDelegate set.
    /// </summary>
    public event ISapSessionEvents_HistoryOpenedEventHandler HistoryOpened
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          // The same delegate added to HistoryOpened and to another event lives in two separate
          // sinks.
          sessionEventsSinkHelper.m_HistoryOpenedDelegate = value;
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              // A remove on HistoryOpened only matches sinks whose HistoryOpened field is set, so
              // it never takes out that delegate's registration under another event.
              if (aEventSinkHelper.m_HistoryOpenedDelegate != null && object.Equals(aEventSinkHelper.m_HistoryOpenedDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// ProgressIndicator handlers get the percentage and text, with no session, through their own
    /// sink.
    /// </summary>
    public event ISapSessionEvents_ProgressIndicatorEventHandler ProgressIndicator
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          // Each added handler costs one connection-point registration until it is removed.
          sessionEventsSinkHelper.m_ProgressIndicatorDelegate = value;
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              if (aEventSinkHelper.m_ProgressIndicatorDelegate != null && object.Equals(aEventSinkHelper.m_ProgressIndicatorDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                // Releasing here leaves the provider in the same state as right after
                // construction, apart from the stored container.
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// AbapScriptingEvent is the last of the thirteen events and uses the same lock, lazy Init and
    /// per-handler sink.
    /// </summary>
    public event ISapSessionEvents_AbapScriptingEventEventHandler AbapScriptingEvent
    {
      add
      {
        lock (this)
        {
          if (this.m_ConnectionPoint == null)
            this.Init();
          ISapSessionEvents_SinkHelper sessionEventsSinkHelper = new ISapSessionEvents_SinkHelper();
          int pdwCookie = 0;
          this.m_ConnectionPoint.Advise(sessionEventsSinkHelper, out pdwCookie);
          sessionEventsSinkHelper.m_dwCookie = pdwCookie;
          // Only this delegate is stored, so the sink forwards the parameter string for this event
          // alone.
          sessionEventsSinkHelper.m_AbapScriptingEventDelegate = value;
          this.m_aEventSinkHelpers.Add(sessionEventsSinkHelper);
        }
      }
      remove
      {
        lock (this)
        {
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
              ISapSessionEvents_SinkHelper aEventSinkHelper = (ISapSessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              // A handler removed here is unadvised by its own cookie; other AbapScriptingEvent
              // handlers stay registered.
              if (aEventSinkHelper.m_AbapScriptingEventDelegate != null && object.Equals(aEventSinkHelper.m_AbapScriptingEventDelegate, value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                  Marshal.ReleaseComObject(this.m_ConnectionPoint);
                  this.m_ConnectionPoint = null;
                  this.m_aEventSinkHelpers = null;
                  break;
                }
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// No connection is made here; Init waits for the first add.
    /// </summary>
    public ISapSessionEvents_EventProvider(object connectionPointContainer)
    {
      // The cast throws InvalidCastException if the object does not implement
      // IConnectionPointContainer.
      this.m_ConnectionPointContainer = (IConnectionPointContainer) connectionPointContainer;
    }

    /// <summary>
    /// Calls Finalize through reflection, then GC.SuppressFinalize keeps the collector from calling it a
    /// second time.
    /// </summary>
    public void Dispose()
    {
      // A finalizer is a protected instance method, hence NonPublic | Instance in the lookup;
      // Invoke passes null because it takes no arguments.
      this.GetType().GetMethod("Finalize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(this, null);
      GC.SuppressFinalize(this);
    }
  }
}
