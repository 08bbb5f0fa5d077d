// Stand-in for System.Management.Automation (Windows only, not on Mono): the objects of a shell's
// answer, as this project reads them. A multi-valued property is a PSObject with a GetEnumerator method.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;

namespace System.Management.Automation
{
    public class PSCredential
    {
        public PSCredential(string strUserName, SecureString password)
        {
            UserName = strUserName;
        }

        public string UserName { get; private set; }
    }

    public class PSMemberInfoCollection<T> : IEnumerable<T>
    {
        private readonly List<T> m_members = new List<T>();

        internal void Add(T member) { m_members.Add(member); }

        public IEnumerator<T> GetEnumerator() { return m_members.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PSPropertyInfo
    {
        internal PSPropertyInfo(string strName, object value)
        {
            Name = strName;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class PSMethodInfo
    {
        private readonly Func<object[], object> m_method;

        internal PSMethodInfo(string strName, Func<object[], object> method)
        {
            Name = strName;
            m_method = method;
        }

        public string Name { get; private set; }

        public object Invoke(params object[] arguments) { return m_method(arguments); }
    }

    public class PSObject
    {
        public PSObject()
        {
            Properties = new PSMemberInfoCollection<PSPropertyInfo>();
            Methods = new PSMemberInfoCollection<PSMethodInfo>();
        }

        /// <summary>Wraps a collection as the shell does: its items are read through GetEnumerator.</summary>
        internal PSObject(IEnumerable collection) : this()
        {
            Methods.Add(new PSMethodInfo("GetEnumerator", a => collection.GetEnumerator()));
        }

        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; private set; }
        public PSMemberInfoCollection<PSMethodInfo> Methods { get; private set; }
    }

    public class ErrorRecord
    {
        internal ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class RemoteException : Exception
    {
        public RemoteException(string strMessage) : base(strMessage)
        {
        }
    }
}
