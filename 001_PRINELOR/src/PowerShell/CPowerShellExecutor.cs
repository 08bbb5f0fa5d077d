/*
 * Runs PowerShell commands against a remote Exchange endpoint and returns their output as plain
 * collections. CPowerShellExecutor opens a WSMan runspace on the first Proceed and reuses it for
 * later calls until Dispose; each call runs one command in its own pipeline. Output objects become
 * a CPowerShellExecutorResultset of CPowerShellExecutorResult rows. Each row is a case-insensitive
 * map from property name to CPowerShellExecutorResultValue. When a call produces error records and
 * no output, the errors are gathered into a CPowerShellException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using System.Collections.ObjectModel;

namespace PRINELOR.PowerShell
{
    public class CPowerShellException : Exception
    {
        private List<Exception> m_listExceptions = new List<Exception>();

        /// <summary>
        /// Takes the Exception of each ErrorRecord the reader still holds and ignores other items.
        /// If none is found it adds a generic one, so the list always has at least one entry.
        /// </summary>
        public CPowerShellException(PipelineReader<object> pipelineErrorReader)
        {
            if (pipelineErrorReader != null)
            {
                foreach (ErrorRecord err in pipelineErrorReader.ReadToEnd().OfType<ErrorRecord>())
                {
                    m_listExceptions.Add(err.Exception);
                }
            }

            if (m_listExceptions.Count < 1)
            {
                m_listExceptions.Add(new Exception("Unknown powershell error returned."));
            }
        }

        /// <summary>
        /// Joins every collected message, each followed by a line break. For example, errors A and
        /// B give A, newline, B, newline.
        /// </summary>
        public override string Message
        {
            get
            {
                StringBuilder message = new StringBuilder();

                foreach (Exception ex in m_listExceptions)
                {
                    message.Append(ex.Message);
                    message.AppendLine();
                }

                return message.ToString();
            }
        }

        public override string ToString()
        {
            return Message;
        }
    }


    public class CPowerShellExecutor : IDisposable
    {
        private Uri m_serverUri;
        private PSCredential m_credentials;

        private bool m_bOffice365Connection = false;

        private Runspace m_runspace;

        /// <summary>
        /// Public constructor for the executor class.
        /// </summary>
        /// <param name="strServerName">Specifies the exchange server to connect with.</param>
        public CPowerShellExecutor(string strServerName)
        {
            // No credentials are set here, so m_credentials stays null and InitializeRunspace
            // skips the hosted settings.
            m_serverUri = new Uri(string.Format("http://{0}/powershell?serializationLevel=Full", strServerName));
        }

        public CPowerShellExecutor(string strServerName, string strUserName, string strUserPassword)
        {
            m_serverUri = new Uri(string.Format("http://{0}/powershell?serializationLevel=Full", strServerName));

            SecureString securePassword = new SecureString();
            // The password is copied char by char into a SecureString because PSCredential takes
            // the password in that form.
            foreach (char chr in strUserPassword)
            {
                securePassword.AppendChar(chr);
            }
            m_credentials = new PSCredential(strUserName, securePassword);
        }


        /// <summary>
        /// Public constructor for the executor class.
        /// </summary>
        /// <param name="strUserName">Specifies the email of the user what is used to connect with.</param>
        /// <param name="strUserPassword">Specifies the password corresponding to email account to connect with.</param>
        public CPowerShellExecutor(string strUserName, string strUserPassword)
        {
            // Only this constructor sets the hosted flag, and it always sets credentials. The
            // Basic authentication branch in InitializeRunspace therefore applies whenever this
            // form is used.
            m_bOffice365Connection = true;
            m_serverUri = new Uri("https://ps.outlook.com/PowerShell-LiveID?PSVersion=2.0");

            SecureString securePassword = new SecureString();
            foreach (char chr in strUserPassword)
            {
                securePassword.AppendChar(chr);
            }
            m_credentials = new PSCredential(strUserName, securePassword);
        }

        public CPowerShellExecutorResultset Proceed(string strScript, bool bIsScript)
        {
            // bIsScript tells Command whether strScript is script text or a command name.
            Command cmd = new Command(strScript, bIsScript);
            return Proceed(cmd);
        }

        /// <summary>
        /// Opens the runspace on first use. If there is any output, it is returned and errors are
        /// not examined. With no output, an empty error stream gives an empty resultset; otherwise
        /// the errors are thrown as CPowerShellException.
        /// </summary>
        public CPowerShellExecutorResultset Proceed(Command command)
        {
            if (m_runspace == null)
            {
                m_runspace = InitializeRunspace();
            }

            // Each call gets a new pipeline, disposed when the call ends, while the runspace is
            // shared across calls.
            using (Pipeline pipeline = m_runspace.CreatePipeline())
            {
                pipeline.Commands.Add(command);
                Collection<PSObject> results = pipeline.Invoke();
            
                if (results != null && results.Count > 0)
                {
                    return new CPowerShellExecutorResultset(results);
                }

                var errors = pipeline.Error;
                if (errors.Count < 1)
                {
                    return new CPowerShellExecutorResultset();
                }

                throw new CPowerShellException(errors);
            }
        }

        /// <summary>
        /// Create, open and return the remote runspace.
        /// </summary>
        private Runspace InitializeRunspace()
        {
            string schemaUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";

            RunspaceConfiguration runcfg = RunspaceConfiguration.Create();
            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(m_serverUri, schemaUri, m_credentials);
            // Basic authentication and up to four redirections are set only for the hosted
            // connection; server connections keep the WSManConnectionInfo defaults.
            if (m_credentials != null)
            {
                if (m_bOffice365Connection)
                {
                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                }
            }


            var runspace = RunspaceFactory.CreateRunspace(connectionInfo);
            // If Open fails, the runspace is disposed and the error rethrown. m_runspace is
            // assigned only on success, so the next Proceed tries to open again.
            try
            {
                runspace.Open();
            }
            catch
            {
                runspace.Dispose();
                throw;
            }
           return runspace;
        }

        /// <summary>
        /// Closes and disposes the runspace only if Proceed opened one.
        /// </summary>
        public void Dispose()
        {
            if (m_runspace != null)
            {
                m_runspace.Close();
                m_runspace.Dispose();
            }
        }

    }

    [Serializable]
    public class CPowerShellExecutorResult : IEnumerable<KeyValuePair<string, CPowerShellExecutorResultValue>>
    {
        /// <summary>
        /// Names compare case-insensitively, so FindValue("identity") finds a property output as
        /// "Identity". Two properties whose names differ only in case would make Add throw.
        /// </summary>
        private Dictionary<string, CPowerShellExecutorResultValue> m_values = new Dictionary<string, CPowerShellExecutorResultValue>(StringComparer.InvariantCultureIgnoreCase);

        public CPowerShellExecutorResult(PSObject result)
        {
            var properties = result.Properties;
            foreach (PSPropertyInfo prop in properties)
            {
                // SerializationData is left out of the stored values.
                if (prop.Name == "SerializationData")
                    continue;

                m_values.Add(prop.Name, new CPowerShellExecutorResultValue(prop));
            }
        }

        /// <summary>
        /// Returns an empty value instead of null for an unknown name, so callers can use ToString
        /// or IsEmpty without a null check.
        /// </summary>
        public CPowerShellExecutorResultValue FindValue(string strValueName)
        {
            CPowerShellExecutorResultValue val = null;
            m_values.TryGetValue(strValueName, out val);
            if (val == null)
                return new CPowerShellExecutorResultValue();
            return val;
        }

        public IEnumerator<KeyValuePair<string, CPowerShellExecutorResultValue>> GetEnumerator() { return m_values.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return m_values.GetEnumerator(); }
    }

    [Serializable]
    public class CPowerShellExecutorResultset : List<CPowerShellExecutorResult>
    {
        public CPowerShellExecutorResultset()
        {
        }

        /// <summary>
        /// Creates one result row per output object, in pipeline order.
        /// </summary>
        public CPowerShellExecutorResultset(Collection<PSObject> results)
        {
            foreach (var result in results)
            {
                this.Add(new CPowerShellExecutorResult(result));
            }
        }

        /// <summary>
        /// Returns the value from the first row whose text for that name is non-empty. For example,
        /// rows where the name reads "" and then "X" yield the second row's value. With no match an
        /// empty value comes back, never null.
        /// </summary>
        public CPowerShellExecutorResultValue FindValue(string strValueName)
        {
            foreach (var result in this)
            {
                CPowerShellExecutorResultValue val = result.FindValue(strValueName);
                if (val != null && !string.IsNullOrEmpty(val.ToString()))
                {
                    return val;
                }
            }

            return new CPowerShellExecutorResultValue();
        }
    }

    [Serializable]
    public class CPowerShellExecutorResultValue
    {
        /// <summary>
        /// Holds zero, one or many items; the properties below use the count to tell these cases
        /// apart.
        /// </summary>
        private List<object> m_values = new List<object>();

        public CPowerShellExecutorResultValue() { }
        public CPowerShellExecutorResultValue(string strValue) 
        { 
            m_values.Add(strValue); 
        }

        public CPowerShellExecutorResultValue(PSPropertyInfo prop)
        {
            // A missing property or a null value leaves the list empty.
            if (prop == null || prop.Value == null)
                return;

            // A wrapped PSObject with a GetEnumerator is treated as a collection and read through
            // it; one without is kept as a single value.
            try
            {
                PSObject value = prop.Value  as PSObject;
                if (value == null || !value.Methods.Any(m => m.Name == "GetEnumerator"))
                {
                    m_values.Add(prop.Value);
                }
                else
                {
                    var methodGetEnumerator = value.Methods.First(m => m.Name == "GetEnumerator");

                    System.Collections.IEnumerator result = methodGetEnumerator.Invoke(new object[] { }) as System.Collections.IEnumerator;
                    // Any exception while reading, including an Invoke result that is not an
                    // enumerator, is swallowed, and the items added so far are kept.
                    while (result.MoveNext())
                    {
                        m_values.Add(result.Current);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Concatenates the items with no separator. For example, items "a" and "b" give "ab", and
        /// no items give an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            foreach (object val in m_values)
            {
                result.Append(val);
            }

            return result.ToString();
        }

        public bool IsMultiValue { get { return m_values.Count > 1; } }
        /// <summary>
        /// Null both for no items and for several; IsMultiValue and InnerValue tell those cases
        /// apart.
        /// </summary>
        public object Value { get { if (m_values.Count != 1) return null; return m_values[0]; } }
        /// <summary>
        /// Returns the list itself, so changes made through it show in every other member.
        /// </summary>
        public List<object> InnerValue { get { return m_values; } }
        public bool IsEmpty { get { return m_values.Count < 1; } }
    }

}
