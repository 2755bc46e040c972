/*
 * Bridges COM connection-point events to .NET delegates for four events: session creation, session
 * destruction, ignored session and error. Each add_ method finds the connection point on the
 * wrapped container the first time it is needed, creates a new sink helper that holds only that
 * handler, advises it, and records it in a shared list. Each remove_ method finds the first helper
 * holding an equal delegate for the same event, unadvises it by its cookie and drops it. When the
 * last helper of any kind is removed, the connection point is released and both fields are
 * cleared, so the next add starts over through Init. Every add and remove call locks on the
 * instance.
 */
namespace SAPFEWSELib
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;
    using System.Threading;
    internal sealed partial class _DsapfewseEvents_EventProvider : _DsapfewseEvents_Event, IDisposable
    {
        /// <summary>
        /// Set once by the constructor; Init needs it to look up the connection point.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one entry per advise call, shared by all four events; it is null before the first
        /// add and after the last remove.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means not connected; the add_ methods test it to decide whether Init must run
        /// first.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Asks the container for the connection point of the event interface identified by the
        /// byte array, then starts an empty helper list. It only runs under the lock while
        /// m_ConnectionPoint is null, which is also when the list is null, so replacing the list
        /// loses no registered helpers.
        /// </summary>
        private void Init()
        {
            IConnectionPoint point = null;
            Guid tmp = new Guid(new byte[] { 0x25, 0x41, 0x40, 0x53, 0xff, 0xe1, 0xcd, 0x45, 0xb3, 0x35, 0x30, 0x01, 0xc7, 0x62, 0x8e, 0x72 });
            // The ComTypes declaration turns a failing HRESULT into an exception, which leaves
            // m_ConnectionPoint null so that a later add tries again.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tmp, out point);
            this.m_ConnectionPoint = point;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Each call advises a new sink, so adding the same handler twice registers two sinks and
        /// the handler runs twice for each event.
        /// </summary>
        public void add_CreateSession(_DsapfewseEvents_CreateSessionEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                // Locking on the instance makes Init, Advise and the list update one step with
                // respect to any other add or remove call.
                Monitor.Enter(this, ref lockTaken);
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DsapfewseEvents_SinkHelper item = new _DsapfewseEvents_SinkHelper();
                int pdwCookie = 0;
                // The cookie identifies this one advise, and it is what remove later uses to
                // detach exactly this sink.
                this.m_ConnectionPoint.Advise(item, out pdwCookie);
                item.m_dwCookie = pdwCookie;
                // The delegate is assigned after Advise, so an event raised in between reaches a
                // helper whose delegate is still null, and the helper skips it.
                item.m_CreateSessionDelegate = handler;
                this.m_aEventSinkHelpers.Add(item);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Removes only the first helper whose CreateSession delegate equals the handler; a handler
        /// that was never added, or null, matches nothing and the call changes nothing.
        /// </summary>
        public void remove_CreateSession(_DsapfewseEvents_CreateSessionEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (this.m_aEventSinkHelpers != null)
                {
                    // count is read before removal, and returning right after RemoveAt stops the
                    // loop from indexing past the shortened list.
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _DsapfewseEvents_SinkHelper helper = (_DsapfewseEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if ((helper.m_CreateSessionDelegate != null) && helper.m_CreateSessionDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // count is the size before removal, so 1 means the list is now empty.
                            // For example, with one CreateSession and one Error handler, the first
                            // remove sees count 2 and keeps the connection, and the second sees
                            // count 1 and releases it.
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            return;
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same steps as add_CreateSession, but the handler goes into the DestroySession slot of
        /// its own new helper.
        /// </summary>
        public void add_DestroySession(_DsapfewseEvents_DestroySessionEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DsapfewseEvents_SinkHelper item = new _DsapfewseEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(item, out pdwCookie);
                item.m_dwCookie = pdwCookie;
                item.m_DestroySessionDelegate = handler;
                this.m_aEventSinkHelpers.Add(item);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches only helpers whose DestroySession delegate equals the handler; the release rule
        /// counts helpers of all four events.
        /// </summary>
        public void remove_DestroySession(_DsapfewseEvents_DestroySessionEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _DsapfewseEvents_SinkHelper helper = (_DsapfewseEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if ((helper.m_DestroySessionDelegate != null) && helper.m_DestroySessionDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            return;
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same steps as add_CreateSession, with the handler stored in the IgnoreSession slot.
        /// </summary>
        public void add_IgnoreSession(_DsapfewseEvents_IgnoreSessionEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DsapfewseEvents_SinkHelper item = new _DsapfewseEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(item, out pdwCookie);
                item.m_dwCookie = pdwCookie;
                item.m_IgnoreSessionDelegate = handler;
                this.m_aEventSinkHelpers.Add(item);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches only on the IgnoreSession slot; the connection point is released only when this
        /// removes the last helper of any kind.
        /// </summary>
        public void remove_IgnoreSession(_DsapfewseEvents_IgnoreSessionEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _DsapfewseEvents_SinkHelper helper = (_DsapfewseEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if ((helper.m_IgnoreSessionDelegate != null) && helper.m_IgnoreSessionDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            return;
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same steps as add_CreateSession, with the handler stored in the Error slot.
        /// </summary>
        public void add_Error(_DsapfewseEvents_ErrorEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DsapfewseEvents_SinkHelper item = new _DsapfewseEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(item, out pdwCookie);
                item.m_dwCookie = pdwCookie;
                item.m_ErrorDelegate = handler;
                this.m_aEventSinkHelpers.Add(item);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches only on the Error slot, and the same last-helper release rule applies.
        /// </summary>
        public void remove_Error(_DsapfewseEvents_ErrorEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _DsapfewseEvents_SinkHelper helper = (_DsapfewseEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if ((helper.m_ErrorDelegate != null) && helper.m_ErrorDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            return;
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the object does not implement
        /// IConnectionPointContainer; nothing connects until the first add.
        /// </summary>
        public _DsapfewseEvents_EventProvider(object connectionPointContainer)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer)connectionPointContainer;
        }

        public void Dispose()
        {
            // Runs the non-public Finalize method found by reflection, then suppresses
            // finalization so the garbage collector does not run it a second time.
            this.GetType().GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
}
