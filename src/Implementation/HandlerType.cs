namespace com.sap.nw.nwbc.urlhandler.Implementation
{
    /// <summary>
    /// The kind of argument handled by the url handler
    /// </summary>
    public enum HandlerType
    {
        /// <summary>
        /// Values are fixed at 0 and 1.
        /// </summary>
        ExternalUrl = 0,
        Shortcut = 1
    }
}
