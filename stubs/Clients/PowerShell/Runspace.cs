// Stand-in for System.Management.Automation.Runspaces (Windows only, not on Mono): a remote runspace
// whose pipelines are sent to the Exchange stand-in's management shell at the connection URI.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Stubs;

namespace System.Management.Automation.Runspaces
{
    public enum AuthenticationMechanism { Default, Basic }

    public class CommandParameter
    {
        public CommandParameter(string strName, object value)
        {
            Name = strName;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class CommandParameterCollection : Collection<CommandParameter>
    {
        public void Add(string strName, object value) { Add(new CommandParameter(strName, value)); }
    }

    public class Command
    {
        public Command(string strCommand) : this(strCommand, false)
        {
        }

        public Command(string strCommand, bool bIsScript)
        {
            CommandText = strCommand;
            IsScript = bIsScript;
            Parameters = new CommandParameterCollection();
        }

        public string CommandText { get; private set; }
        public bool IsScript { get; private set; }
        public CommandParameterCollection Parameters { get; private set; }
    }

    public class CommandCollection : Collection<Command>
    {
    }

    public class RunspaceConfiguration
    {
        public static RunspaceConfiguration Create() { return new RunspaceConfiguration(); }
    }

    public class WSManConnectionInfo
    {
        public WSManConnectionInfo(Uri uri, string strShellUri, PSCredential credential)
        {
            ConnectionUri = uri;
        }

        public Uri ConnectionUri { get; private set; }
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
        public int MaximumConnectionRedirectionCount { get; set; }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo) { return new Runspace(connectionInfo); }
    }

    public class Runspace : IDisposable
    {
        private readonly WSManConnectionInfo m_connectionInfo;

        internal Runspace(WSManConnectionInfo connectionInfo) { m_connectionInfo = connectionInfo; }

        public void Open() { }
        public void Close() { }
        public void Dispose() { }

        public Pipeline CreatePipeline() { return new Pipeline(m_connectionInfo); }
    }

    public class PipelineReader<T>
    {
        private readonly Queue<T> m_items = new Queue<T>();

        internal void Write(T item) { m_items.Enqueue(item); }

        public int Count { get { return m_items.Count; } }

        /// <summary>Every object not read yet.</summary>
        public Collection<T> ReadToEnd()
        {
            Collection<T> items = new Collection<T>(m_items.ToList());
            m_items.Clear();
            return items;
        }
    }

    public class Pipeline : IDisposable
    {
        private readonly WSManConnectionInfo m_connectionInfo;

        internal Pipeline(WSManConnectionInfo connectionInfo)
        {
            m_connectionInfo = connectionInfo;
            Commands = new CommandCollection();
            Error = new PipelineReader<object>();
        }

        public CommandCollection Commands { get; private set; }
        public PipelineReader<object> Error { get; private set; }

        /// <summary>Runs the commands in the remote shell; its errors go to Error, one record each.</summary>
        public Collection<PSObject> Invoke()
        {
            XElement request = new XElement("Pipeline", Commands.Select(c => new XElement("Command",
                new XAttribute("Name", c.CommandText), new XAttribute("IsScript", c.IsScript),
                c.Parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Name), p.Value)))));
            XElement answer = XElement.Parse(StubTransport.Post(m_connectionInfo.ConnectionUri, request.ToString(),
                m => new RemoteException(m)));

            Collection<PSObject> results = new Collection<PSObject>();
            foreach (XElement xmlObject in answer.Elements("Object"))
            {
                PSObject psObject = new PSObject();
                foreach (XElement property in xmlObject.Elements("Property"))
                {
                    object value = property.Elements("Value").Any()
                        ? new PSObject(property.Elements("Value").Select(v => v.Value).ToList())
                        : property.Element("Object") != null ? new PSObject(property.Element("Object").Value) : (object)property.Value;
                    psObject.Properties.Add(new PSPropertyInfo((string)property.Attribute("Name"), value));
                }
                results.Add(psObject);
            }
            foreach (XElement error in answer.Elements("Error"))
            {
                Error.Write(new ErrorRecord(new RemoteException(error.Value)));
            }
            return results;
        }

        public void Dispose() { }
    }
}
