namespace SAPFEWSELib
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    /// <summary>
    /// No class interface is generated, so COM callers see this type only through the event
    /// interface it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _DsapfewseEvents_SinkHelper : _DsapfewseEvents
    {
        /// <summary>
        /// The provider fills exactly one of these delegate slots per helper, so each helper
        /// forwards only the event it was advised for.
        /// </summary>
        public _DsapfewseEvents_CreateSessionEventHandler m_CreateSessionDelegate;

        public _DsapfewseEvents_DestroySessionEventHandler m_DestroySessionDelegate;

        public _DsapfewseEvents_IgnoreSessionEventHandler m_IgnoreSessionDelegate;

        public _DsapfewseEvents_ErrorEventHandler m_ErrorDelegate;

        /// <summary>
        /// Cookie from Advise, handed back to Unadvise when this helper's handler is removed.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// A null delegate means this helper serves a different event, so the callback is ignored.
        /// </summary>
        public void CreateSession(GuiSession a)
        {
            if (this.m_CreateSessionDelegate != null)
            {
                this.m_CreateSessionDelegate(a);
            }
        }

        public void DestroySession(GuiSession a)
        {
            if (this.m_DestroySessionDelegate != null)
            {
                this.m_DestroySessionDelegate(a);
            }
        }

        public void IgnoreSession(int a)
        {
            if (this.m_IgnoreSessionDelegate != null)
            {
                this.m_IgnoreSessionDelegate(a);
            }
        }

        public void Error(int a, string b, string c, string d, string e)
        {
            if (this.m_ErrorDelegate != null)
            {
                this.m_ErrorDelegate(a, b, c, d, e);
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
