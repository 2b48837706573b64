// Stand-in for the maker's UI and translation libraries, which can't be had here: only the members
// that the URL handler calls.
using System;
using System.Threading;

namespace com.sap.nw.nwbc.uiutil.api
{
    /// <summary>
    /// Runs work on foreground STA threads of one name.
    /// </summary>
    public class StaThread
    {
        private readonly string _name;

        public StaThread(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Runs the work on a new foreground STA thread, so the process lives until it ends.
        /// </summary>
        public void Run(Action<object, object[]> work)
        {
            var thread = new Thread(() => work(null, new object[0])) { Name = _name, IsBackground = false };
            thread.TrySetApartmentState(ApartmentState.STA);
            thread.Start();
        }
    }
}

namespace com.sap.nw.nwbc.translation.api
{
    /// <summary>
    /// Ids of the texts.
    /// </summary>
    public enum NwbcTextID
    {
        SH_SELECT_NWBC_VERSION,
        SH_OK_BUTTON
    }

    /// <summary>
    /// Gives the texts in English.
    /// </summary>
    public static class Translation
    {
        public static string Get(NwbcTextID id)
        {
            return id == NwbcTextID.SH_OK_BUTTON ? "OK" : "Select the version of the client to start";
        }
    }
}
