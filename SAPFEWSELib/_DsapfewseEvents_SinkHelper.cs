/*
 * Acts as the COM sink object that the provider advises on the connection point; each instance
 * carries the handler for one event in one of its four delegate fields, plus the cookie from its
 * advise call. Each event method passes its arguments to the matching delegate and does nothing
 * when that delegate is null, so a helper reacts only to the event it was created for.
 */
namespace SAPFEWSELib
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    /// <summary>
    /// ClassInterfaceType.None exposes only the implemented event interface to COM, and FHidden
    /// keeps the type out of type-library browsers.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _DsapfewseEvents_SinkHelper : _DsapfewseEvents
    {
        public _DsapfewseEvents_CreateSessionEventHandler m_CreateSessionDelegate;

        public _DsapfewseEvents_DestroySessionEventHandler m_DestroySessionDelegate;

        public _DsapfewseEvents_IgnoreSessionEventHandler m_IgnoreSessionDelegate;

        public _DsapfewseEvents_ErrorEventHandler m_ErrorDelegate;

        /// <summary>
        /// Assigned by the provider from Advise; remove passes it to Unadvise.
        /// </summary>
        public int m_dwCookie;

        public void CreateSession(GuiSession session)
        {
            if (this.m_CreateSessionDelegate != null)
            {
                this.m_CreateSessionDelegate(session);
            }
        }

        public void DestroySession(GuiSession session)
        {
            if (this.m_DestroySessionDelegate != null)
            {
                this.m_DestroySessionDelegate(session);
            }
        }

        /// <summary>
        /// The session argument here is an int rather than a GuiSession, and it is passed on
        /// unchanged.
        /// </summary>
        public void IgnoreSession(int session)
        {
            if (this.m_IgnoreSessionDelegate != null)
            {
                this.m_IgnoreSessionDelegate(session);
            }
        }

        public void Error(int errorId, string description1, string description2, string description3, string description4)
        {
            if (this.m_ErrorDelegate != null)
            {
                this.m_ErrorDelegate(errorId, description1, description2, description3, description4);
            }
        }

        internal _DsapfewseEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_CreateSessionDelegate = null;
            this.m_DestroySessionDelegate = null;
            this.m_IgnoreSessionDelegate = null;
            this.m_ErrorDelegate = null;
        }
    }
}
