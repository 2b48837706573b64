// Stand-in for the process agent of a running client, a host program that can't be had here.
// It serves the named pipe "nwbc-process-agent-<its process id>" to any number of URL handlers one
// after another, one line of text a message, a tab between fields. Its arguments are the startup
// commands that its running client takes, as prefixes matched without case. It writes each message
// that it gets, and its answer, to standard output.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;

namespace com.sap.nw.nwbc.processagent.standin
{
    static class Program
    {
        private const string DispatchCommand = "DispatchExtStartup";

        static void Main(string[] prefixes)
        {
            string pipeName = "nwbc-process-agent-" + Process.GetCurrentProcess().Id;
            Console.WriteLine("Serving " + pipeName);
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut))
                {
                    pipe.WaitForConnection();
                    var reader = new StreamReader(pipe);
                    var writer = new StreamWriter(pipe) { AutoFlush = true };
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            Console.WriteLine(line);
                            string[] fields = line.Split(new[] { '\t' }, 3);
                            if (fields[0] == DispatchCommand && fields.Length == 3)
                            {
                                bool taken = prefixes.Any(p => fields[2].StartsWith(p, StringComparison.OrdinalIgnoreCase));
                                string answer = DispatchCommand + "\t" + (taken ? "true" : "false");
                                writer.WriteLine(answer);
                                Console.WriteLine(answer);
                            }
                        }
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine("Channel lost: " + e.Message);
                    }
                }
            }
        }
    }
}
