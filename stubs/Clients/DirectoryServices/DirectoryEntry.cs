// Stand-in for System.DirectoryServices (Mono's cannot bind LDAP://RootDSE and types every value as a
// string): entries, searches and their results, as this project calls them, over LdapDirectory.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace System.DirectoryServices
{
    public enum SearchScope { Base, Subtree }

    public class PropertyValueCollection : IEnumerable
    {
        private readonly object[] m_values;

        internal PropertyValueCollection(object[] values) { m_values = values ?? new object[0]; }

        /// <summary>Null when empty, the value when single, else all values.</summary>
        public object Value
        {
            get { return m_values.Length == 0 ? null : m_values.Length == 1 ? m_values[0] : m_values; }
        }

        public int Count { get { return m_values.Length; } }
        public object this[int iIndex] { get { return m_values[iIndex]; } }
        public IEnumerator GetEnumerator() { return m_values.GetEnumerator(); }
    }

    public class PropertyCollection
    {
        private readonly Dictionary<string, object[]> m_values;

        internal PropertyCollection(Dictionary<string, object[]> values) { m_values = values; }

        public PropertyValueCollection this[string strName]
        {
            get
            {
                object[] values;
                m_values.TryGetValue(strName, out values);
                return new PropertyValueCollection(values);
            }
        }
    }

    public class DirectoryEntry : IDisposable
    {
        private PropertyCollection m_properties;

        public DirectoryEntry(string strPath)
        {
            Path = strPath;
        }

        public string Path { get; private set; }

        internal string Dn { get { return LdapDirectory.DnFromPath(Path); } }

        /// <summary>Every attribute of the entry, read on first use.</summary>
        public PropertyCollection Properties
        {
            get
            {
                if (m_properties == null)
                {
                    var entry = LdapDirectory.Search(Dn, SearchScope.Base, "(objectClass=*)", null, 0).Single();
                    m_properties = new PropertyCollection(entry.Value);
                }
                return m_properties;
            }
        }

        /// <summary>
        /// Does nothing in this stub; the real DirectoryEntry releases its underlying ADSI object
        /// here.
        /// </summary>
        public void Dispose() { }
    }

    public class ResultPropertyValueCollection : ReadOnlyCollectionBase
    {
        internal ResultPropertyValueCollection(object[] values)
        {
            InnerList.AddRange(values ?? new object[0]);
        }

        public object this[int iIndex] { get { return InnerList[iIndex]; } }
        public bool Contains(object value) { return InnerList.Contains(value); }
    }

    public class ResultPropertyCollection
    {
        private readonly Dictionary<string, object[]> m_values;

        internal ResultPropertyCollection(Dictionary<string, object[]> values) { m_values = values; }

        public ResultPropertyValueCollection this[string strName]
        {
            get
            {
                object[] values;
                m_values.TryGetValue(strName, out values);
                return new ResultPropertyValueCollection(values);
            }
        }
    }

    public class SearchResult
    {
        internal SearchResult(string strDn, Dictionary<string, object[]> values)
        {
            Path = "LDAP://" + strDn;
            Properties = new ResultPropertyCollection(values);
        }

        public string Path { get; private set; }
        public ResultPropertyCollection Properties { get; private set; }

        public DirectoryEntry GetDirectoryEntry() { return new DirectoryEntry(Path); }
    }

    public class SearchResultCollection : ReadOnlyCollectionBase, IDisposable
    {
        internal SearchResultCollection(IEnumerable<SearchResult> results) { InnerList.AddRange(results.ToList()); }

        public SearchResult this[int iIndex] { get { return (SearchResult)InnerList[iIndex]; } }
        /// <summary>
        /// Does nothing here, while the real SearchResultCollection frees its search results.
        /// </summary>
        public void Dispose() { }
    }

    public class DirectorySearcher : IDisposable
    {
        public DirectorySearcher(DirectoryEntry searchRoot) : this(searchRoot, "(objectClass=*)")
        {
        }

        public DirectorySearcher(DirectoryEntry searchRoot, string strFilter)
        {
            SearchRoot = searchRoot;
            Filter = strFilter;
            SearchScope = SearchScope.Subtree;
            CacheResults = true;
            PropertiesToLoad = new StringCollection();
        }

        public DirectoryEntry SearchRoot { get; set; }
        public string Filter { get; set; }
        public SearchScope SearchScope { get; set; }
        public bool CacheResults { get; set; }
        public int PageSize { get; set; }
        public StringCollection PropertiesToLoad { get; private set; }

        public SearchResultCollection FindAll()
        {
            string[] properties = PropertiesToLoad.Cast<string>().ToArray();
            var entries = LdapDirectory.Search(SearchRoot.Dn, SearchScope, Filter, properties, PageSize);
            return new SearchResultCollection(entries.Select(e => new SearchResult(e.Key, e.Value)));
        }

        public SearchResult FindOne()
        {
            SearchResultCollection results = FindAll();
            return results.Count > 0 ? results[0] : null;
        }

        public void Dispose() { }
    }
}
