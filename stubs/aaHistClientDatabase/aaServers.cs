// Stand-in for the server list class of the aaHistClientDatabase assembly: it holds servers by
// name, and nothing more. Members that nothing calls throw.
using System;
using System.Collections.Generic;
using System.Security;
using ElleLix.HistClient.Util;

namespace ElleLix.HistClient.Database
{
    public class aaServers : IServersInterface
    {
        private SortedList<string, IServerInterface> m_servers = new SortedList<string, IServerInterface>(StringComparer.OrdinalIgnoreCase);

        public aaServers()
        {
        }

        public aaServers(bool persistToFile)
        {
        }

        public aaServers(bool persistToFile, bool enableInTouchHistory)
        {
        }

        public IServerInterface Add(string name, bool useHttp = false)
        {
            IServerInterface server = useHttp ? new aaHttpServer(name) : new aaServer(name);
            m_servers[name] = server;
            return server;
        }

        public IServerInterface GetServer(string name)
        {
            IServerInterface server;
            return m_servers.TryGetValue(name, out server) ? server : null;
        }

        public int Count
        {
            get { return m_servers.Count; }
        }

        public IServerInterface[] Items
        {
            get
            {
                IServerInterface[] items = new IServerInterface[m_servers.Count];
                m_servers.Values.CopyTo(items, 0);
                return items;
            }
        }

        public IServerInterface ItemByIndex(int index)
        {
            return m_servers.Values[index];
        }

#pragma warning disable 67
        public event ServerListChangeDelegate OnServerAdded;
        public event ServerListChangeDelegate OnServerRemoved;
        public event ServerListChangeDelegate OnServerUpdated;
        public event ServerStateChangeDelegate OnServerStateChange;
        public event NotifyUserDelegate OnNotifyUser;
        public event UpdateTagList OnUpdateTagList;
#pragma warning restore 67

        public string ApplicationName { get; set; }
        public bool Remove(IServerInterface server) => throw new NotImplementedException();
        public bool Update(IServerInterface server) => throw new NotImplementedException();
        public bool AddServer(IServerInterface server) => throw new NotImplementedException();
        public aaTimeZoneList TimeZones => throw new NotImplementedException();
        public aaTag CreateTag(string serverName, string tagName, bool bObeyAutoConnect) => throw new NotImplementedException();
        public aaServersStatus GetStatus(out int loggedOn, out int loggedOff) => throw new NotImplementedException();
        public void QuickLogon() => throw new NotImplementedException();
        public void DisposeServersCollection() => throw new NotImplementedException();
        public void SetAuthenticationToken(SecureString strToken) => throw new NotImplementedException();
        public SecureString GetAuthenticationToken() => throw new NotImplementedException();
        public void SetEntitled(bool bEntitled) => throw new NotImplementedException();
        public bool GetEntitled() => throw new NotImplementedException();
    }
}
