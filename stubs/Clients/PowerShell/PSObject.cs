// Stand-in for System.Management.Automation (Windows only, not on Mono): the objects of a shell's
// answer, as this project reads them. A multi-valued property is a PSObject with a GetEnumerator method;
// a nested object is a PSObject without one that shows its text, as deserialized remote objects do.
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

    [Serializable]
    public class PSMemberInfoCollection<T> : IEnumerable<T>
    {
        private readonly List<T> m_members = new List<T>();

        internal void Add(T member) { m_members.Add(member); }

        public IEnumerator<T> GetEnumerator() { return m_members.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    [Serializable]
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

    [Serializable]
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

    [Serializable]
    public class PSObject
    {
        private readonly string m_strText;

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

        /// <summary>A nested object of the answer, shown by its text.</summary>
        internal PSObject(string strText) : this()
        {
            m_strText = strText;
        }

        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; private set; }
        public PSMemberInfoCollection<PSMethodInfo> Methods { get; private set; }

        public override string ToString() { return m_strText ?? base.ToString(); }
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
