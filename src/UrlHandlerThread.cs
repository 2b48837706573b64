using com.sap.nw.nwbc.uiutil.api;

namespace com.sap.nw.nwbc.urlhandler
{
    /// <summary>
    /// STA thread on which the url handler runs its work.
    /// </summary>
    public static class UrlHandlerThread
    {
        /// <summary>
        /// The thread instance.
        /// </summary>
        public static readonly StaThread Thread = new StaThread("UrlHandler");
    }
}
