// Stand-in for the maker's process agent library, which can't be had here: only the members that
// the URL handler calls. It speaks to the process agent of a running client over the named pipe
// "nwbc-process-agent-<the agent's process id>", one line of text a message, a tab between fields.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using com.sap.nw.nwbc.model.runtime;
using com.sap.nw.nwbc.processagent.contract;
using com.sap.nw.nwbc.remoting.implementation;

namespace com.sap.nw.nwbc.processagent.contract
{
    /// <summary>
    /// Takes what the process agent sends.
    /// </summary>
    public interface IClientListener
    {
        void CommandReceived(string cmdName);
        void RefreshJumpList();
        void ConfigPropertyChanged(int propertyId, string sNewValue);
        bool TryExecStartupCmd(string startupCmd, StartupType type);
        void SyncData(string serviceId, DataSource dataSource);
    }
}

namespace com.sap.nw.nwbc.processagent.utils
{
    public static class AgentUtil
    {
        /// <summary>
        /// The id of a running process named NwbcProcessAgent, else 0.
        /// </summary>
        public static int CheckIfAProcAgentIsRunning()
        {
            return Process.GetProcessesByName("NwbcProcessAgent").Select(p => p.Id).FirstOrDefault();
        }
    }
}

namespace com.sap.nw.nwbc.processagent
{
    /// <summary>
    /// Channel to the process agent.
    /// </summary>
    public class AgentClient
    {
        private const string DispatchCommand = "DispatchExtStartup";
        private const int TimeoutMilliseconds = 5000;

        private readonly IClientListener _listener;
        private readonly BlockingCollection<string> _answers = new BlockingCollection<string>();
        private NamedPipeClientStream _pipe;
        private StreamWriter _writer;
        private volatile bool _closing;

        public event Action CommunicationChannelReady;
        public event Action CommunicationChannelClosed;
        public event Action CommunicationChannelFaulted;

        public AgentClient(IClientListener listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// Connects to the agent with this process id and raises
        /// <see cref="CommunicationChannelReady"/>; throws when it can't connect.
        /// </summary>
        public bool OpenChannel(int processId)
        {
            var pipe = new NamedPipeClientStream(".", "nwbc-process-agent-" + processId, PipeDirection.InOut);
            pipe.Connect(TimeoutMilliseconds);
            _closing = false;
            _pipe = pipe;
            _writer = new StreamWriter(pipe) { AutoFlush = true };
            var reader = new StreamReader(pipe);
            new Thread(() => Read(reader)) { Name = "AgentClient", IsBackground = true }.Start();
            CommunicationChannelReady?.Invoke();
            return true;
        }

        public void CloseChannel()
        {
            _closing = true;
            _pipe?.Dispose();
        }

        public void UrlHandlerConnected()
        {
            _writer.WriteLine("UrlHandlerConnected");
        }

        /// <summary>
        /// True when the agent says that a running client took the command.
        /// </summary>
        public bool DispatchExtStartup(string command, StartupType type)
        {
            _writer.WriteLine(DispatchCommand + "\t" + type + "\t" + command);
            if (!_answers.TryTake(out string answer, TimeoutMilliseconds))
            {
                throw new TimeoutException("No answer of the process agent to " + DispatchCommand);
            }
            return answer == DispatchCommand + "\ttrue";
        }

        private void Read(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith(DispatchCommand + "\t"))
                    {
                        _answers.Add(line);
                    }
                    else
                    {
                        _listener.CommandReceived(line);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                if (!_closing)
                {
                    CommunicationChannelFaulted?.Invoke();
                    return;
                }
            }
            CommunicationChannelClosed?.Invoke();
        }
    }
}
