using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.sap.nw.nwbc.urlhandler.Tests
{
    /// <summary>
    /// The stand-in process agent, started by stubs/start-agent, with the lines it writes.
    /// </summary>
    internal sealed class StandInAgent : IDisposable
    {
        private const string Serving = "Serving nwbc-process-agent-";
        private readonly Process _agent;
        private readonly List<string> _lines = new List<string>();

        public StandInAgent(params string[] takenPrefixes)
        {
            // Mono names a process that it started itself by the whole path of its binary, so the
            // agent is started in the background of a shell that ends at once.
            string script = Path.Combine(RepositoryRoot, "stubs", "start-agent");
            Process shell = Process.Start(new ProcessStartInfo("bash", Quote(new[] { "-c", "\"$0\" \"$@\" &", script }.Concat(takenPrefixes)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            shell.OutputDataReceived += (sender, e) =>
            {
                lock (_lines)
                {
                    if (e.Data != null) _lines.Add(e.Data);
                }
            };
            shell.BeginOutputReadLine();
            Assert.True(WaitFor(Serving), "the stand-in agent did not start");
            _agent = Process.GetProcessById(int.Parse(Lines[0].Substring(Serving.Length)));
        }

        public string[] Lines
        {
            get { lock (_lines) return _lines.ToArray(); }
        }

        /// <summary>
        /// Waits a while for a line that begins with <paramref name="start"/>.
        /// </summary>
        public bool WaitFor(string start)
        {
            for (int i = 0; i < 200 && !Lines.Any(l => l.StartsWith(start)); i++)
            {
                Thread.Sleep(50);
            }
            return Lines.Any(l => l.StartsWith(start));
        }

        public void Dispose()
        {
            _agent.Kill();
            _agent.WaitForExit();
        }

        /// <summary>
        /// Runs the URL handler as its user runs it; gives its exit code and standard error.
        /// </summary>
        public static (int ExitCode, string Trace) RunHandler(string arguments)
        {
            string handler = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NwbcUrlHandler.exe");
            using (Process process = Process.Start(new ProcessStartInfo("mono", Quote(new[] { handler }) + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            }))
            {
                string trace = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(30000), "the URL handler did not exit");
                return (process.ExitCode, trace);
            }
        }

        public static string Quote(IEnumerable<string> arguments)
        {
            return string.Join(" ", arguments.Select(a => "\"" + a.Replace("\"", "\\\"") + "\""));
        }

        private static string RepositoryRoot
        {
            get
            {
                var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(folder.FullName, "stubs", "start-agent")))
                {
                    folder = folder.Parent;
                }
                return folder.FullName;
            }
        }
    }
}

namespace com.sap.nw.nwbc.urlhandler.Tests
{
    /// <summary>
    /// A value of the program's settings key, removed again on Dispose.
    /// </summary>
    internal sealed class UserSetting : IDisposable
    {
        private const string Key = @"Software\NwbcUrlHandler";
        private readonly string _name;

        public UserSetting(string name, string value)
        {
            _name = name;
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key))
            {
                key.SetValue(name, value);
            }
        }

        public void Dispose()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key))
            {
                key.DeleteValue(_name, false);
            }
        }
    }
}
