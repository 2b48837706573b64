// Stand-in for the maker's trace library, which can't be had here: only the members that the URL
// handler calls. Each line goes to standard error.
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security;

namespace com.sap.nw.nwbc.util.trace
{
    /// <summary>
    /// Settings of the trace.
    /// </summary>
    public static class LogInfrastructure
    {
        /// <summary>
        /// Lines above this level are not written.
        /// </summary>
        public static TraceLevel TraceLevel { get; set; } = TraceLevel.Off;
    }

    /// <summary>
    /// Writes trace lines to standard error.
    /// </summary>
    public static class Log
    {
        private static bool _started;

        /// <summary>
        /// Password of the command line; masked in every line written.
        /// </summary>
        public static SecureString CmdLinePassword { get; set; }

        /// <summary>
        /// Proxy password of the command line; masked in every line written.
        /// </summary>
        public static SecureString CmdLineProxyPassword { get; set; }

        /// <summary>
        /// Nothing is written before this call.
        /// </summary>
        public static void StartLogging()
        {
            _started = true;
        }

        public static void Verbose(string message)
        {
            Write(TraceLevel.Verbose, message);
        }

        public static void Warn(string message)
        {
            Write(TraceLevel.Warning, message);
        }

        public static void LogException(Exception ex, string context)
        {
            Write(TraceLevel.Error, context + ": " + ex);
        }

        internal static void Write(TraceLevel level, string message)
        {
            if (!_started || level > LogInfrastructure.TraceLevel)
            {
                return;
            }
            foreach (SecureString secret in new[] { CmdLinePassword, CmdLineProxyPassword })
            {
                string plain = secret == null ? null : new NetworkCredential("", secret).Password;
                if (plain.IsSet())
                {
                    message = message.Replace(plain, new string('*', plain.Length));
                }
            }
            Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + message);
        }
    }

    /// <summary>
    /// Writes an enter line for the calling method and, on Dispose, a leave line.
    /// </summary>
    public sealed class Footprint : IDisposable
    {
        private readonly string _method;

        public Footprint() : this(null)
        {
        }

        public Footprint(string text, params object[] values)
        {
            var frame = new StackTrace().GetFrames().FirstOrDefault(f => f.GetMethod().DeclaringType != typeof(Footprint));
            _method = frame?.GetMethod().Name;
            string details = text + string.Concat(values.Select(v => v is IEnumerable items && !(v is string)
                ? string.Join(" ", items.Cast<object>())
                : Convert.ToString(v)));
            Log.Write(TraceLevel.Verbose, "Enter " + _method + (details.IsSet() ? " " + details : ""));
        }

        public void Dispose()
        {
            Log.Write(TraceLevel.Verbose, "Leave " + _method);
        }
    }
}
