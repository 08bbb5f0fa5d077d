using System;
using System.Collections.Generic;
using PRINELOR.Exchange.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace PRINELOR.Exchange
{
    /// <summary>
    /// Delegates and events are not serialized, so after deserialization they are null until they
    /// are set again.
    /// </summary>
    [Serializable]
    public class CEwsUrlCache
    {
        [NonSerialized]
        protected System.Action<CEwsUrlCache> m_funcAutoSave;

        [field: NonSerialized]
        public event System.Action OnDiscoverBegin;

        [field: NonSerialized]
        public event System.Action<string> OnDiscoverEnd;

        private System.Collections.Generic.Dictionary<string, CEwsUrlCacheItem> m_data =
            new System.Collections.Generic.Dictionary<string, CEwsUrlCacheItem>(System.StringComparer.InvariantCultureIgnoreCase);

        public CEwsUrlCache()
        {
        }

        /// <summary>
        /// Сохранит содержимое тогда, когда что-то поменяется в кэше.
        /// </summary>
        public System.Action<CEwsUrlCache> AutoSaveAction
        {
            set
            {
                m_funcAutoSave = value;
            }
            get
            {
                return m_funcAutoSave;
            }
        }

        /// <summary>
        /// Clears cache
        /// </summary>
        public void Clear()
        {
            // Every operation locks the instance. Autodiscover, events and the auto-save callback
            // all run under this lock, so other lookups wait, even for other addresses.
            lock (this)
            {
                m_data.Clear();
                this.AutoSave();
            }
        }

        public string GetUrlOnPremises(
            string strEmailAddress)
        {
            lock (this)
            {
                string cachedUrl = FindUrl(strEmailAddress);
                // A cached empty string counts as a miss and triggers a new lookup.
                if (string.IsNullOrEmpty(cachedUrl))
                {
                    if (OnDiscoverBegin != null)
                    {
                        OnDiscoverBegin();
                    }

                    CAutodiscoverLocal autodiscover = new PRINELOR.Exchange.Autodiscover.CAutodiscoverLocal();
                    // If autodiscover throws, nothing is cached and OnDiscoverEnd is not raised.
                    cachedUrl = autodiscover.Proceed(strEmailAddress);
                    AddUrl(strEmailAddress, cachedUrl);

                    if (OnDiscoverEnd != null)
                    {
                        OnDiscoverEnd(cachedUrl);
                    }
                }

                return cachedUrl;
            }
        }

        public string GetUrlHosted(
            string strEmailAddress,
            string strPassword)
        {
            // The password is used only on a cache miss.
            lock (this)
            {
                string cachedUrl = FindUrl(strEmailAddress);
                if (string.IsNullOrEmpty(cachedUrl))
                {
                    if (OnDiscoverBegin != null)
                    {
                        OnDiscoverBegin();
                    }

                    WebCredentials credentials = new WebCredentials(strEmailAddress, strPassword);

                    CAutodiscoverRemote autodiscover = new PRINELOR.Exchange.Autodiscover.CAutodiscoverRemote();
                    CAutodiscoverRemoteResponse response = autodiscover.Proceed(strEmailAddress, credentials);
                    // What is cached is the Uri's ToString form of the discovered URL.
                    cachedUrl = response.ServerUrl.ToString();
                    AddUrl(strEmailAddress, cachedUrl);

                    if (OnDiscoverEnd != null)
                    {
                        OnDiscoverEnd(cachedUrl);
                    }
                }

                return cachedUrl;
            }
        }

        /// <summary>
        /// Tries to find url in cache
        /// </summary>
        public string FindUrl(
            string strEmailAddress)
        {
            lock (this)
            {
                CEwsUrlCacheItem value = null;
                // A null address makes the dictionary throw.
                m_data.TryGetValue(strEmailAddress, out value);

                if (value != null)
                {
                    return value.Url;
                }

                return null;
            }
        }

        protected void AddUrl(
            string strEmailAddress,
            string strUrl)
        {
            lock (this)
            {
                CEwsUrlCacheItem oldUrl = null;
                bool bFoundOld = m_data.TryGetValue(strEmailAddress, out oldUrl);
                // An unchanged URL skips the save callback.
                if (bFoundOld && oldUrl != null && oldUrl.Url == strUrl)
                {
                    // value is not changed --> do not raise events.
                    return;
                }

                // The old entry is removed so that Add does not throw on a duplicate key.
                if (bFoundOld)
                {
                    m_data.Remove(strEmailAddress);
                }

                m_data.Add(strEmailAddress, new CEwsUrlCacheItem(strUrl));
                this.AutoSave();
            }
        }

        /// <summary>
        /// Callers invoke this while holding the lock.
        /// </summary>
        protected void AutoSave()
        {
            if (m_funcAutoSave != null)
            {
                m_funcAutoSave(this);
            }
        }
    }

    [Serializable]
    internal class CEwsUrlCacheItem
    {
        private string m_strUrl;
        private System.DateTime m_timeCreation;

        public CEwsUrlCacheItem(string strUrl)
        {
            m_timeCreation = System.DateTime.Now;
            m_strUrl = strUrl;
        }

        public string Url
        {
            get
            {
                return m_strUrl;
            }
        }
    }
}
