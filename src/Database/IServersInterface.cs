using System;
using System.Security;
using ElleLix.HistClient.Util;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    [
    Guid("672460C3-28C3-44c6-8B2C-6E9A9ABAC118"),
    ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsDual)
    ]
    public interface IServersInterface
    {
        /// <summary>
        /// The default false is compiled into callers. Rebuilt callers pick up a changed default,
        /// existing ones do not.
        /// </summary>
        [DispId(0x60020000)]
        IServerInterface Add(string name, Boolean useHttp = false);

        [DispId(0x60020001)]
        IServerInterface GetServer(string name);

        [DispId(0x60020002)]
        Boolean Remove(IServerInterface server);

        [DispId(0x60020003)]
        Boolean Update(IServerInterface server);

        [DispId(0x60020004)]
        int Count { get; }

        [DispId(0x60020005)]
        IServerInterface[] Items { get; }

        [DispId(0x60020006)]
        string ApplicationName { get; set; }
        
        [DispId(0x60020008)]
        bool AddServer(IServerInterface server);

        [DispId(0x60020009)]
        aaTimeZoneList TimeZones { get; }
        
        #region Events
        /// <summary>
        /// A COM client sees these events only as add and remove methods unless the implementing
        /// class also declares a COM source interface.
        /// </summary>
        event ServerListChangeDelegate OnServerAdded;

        event ServerListChangeDelegate OnServerRemoved;

        event ServerListChangeDelegate OnServerUpdated;

        event ServerStateChangeDelegate OnServerStateChange;

        event NotifyUserDelegate OnNotifyUser;
        #endregion

        [DispId(0x60020014)]
        aaTag CreateTag(String serverName, String tagName, Boolean bObeyAutoConnect);

        /// <summary>
        /// The return value summarises the collection, and the out parameters give the logged-on
        /// and logged-off server counts.
        /// </summary>
        [DispId(0x60020015)]
        aaServersStatus GetStatus(out int loggedOn, out int loggedOff);

        [DispId(0x60020016)]
        void QuickLogon();

        /// <summary>
        /// Index access alongside Items, so COM callers can walk the collection by position without
        /// receiving the whole array.
        /// </summary>
        [DispId(0x60020018)]
        IServerInterface ItemByIndex(int index);

        /// <summary>
        /// Call this API to clear the Collection of all the Server objects in this collection
        /// This call is done on UserChange or ApplicationChange
        /// </summary>
        [DispId(0x60020020)]
        void DisposeServersCollection();

        /// <summary>
        /// Holds the Auth token of the logged on user, sent by the client and stored here.
        /// </summary>
        /// <param name="strToken">O365 token sent by client service</param>
        void SetAuthenticationToken(SecureString strToken);

        /// <summary>
        /// Gets the Auth token of the logged on user, stored in this instance
        /// </summary>
        /// <returns>Auth Token for the logged on user</returns>
        SecureString GetAuthenticationToken();

        /// <summary>
        /// Hold the entitlement information of the logged on user
        /// </summary>
        /// <param name="bEntitled">Flag to indicate if a user is entitled to any
        /// historian or not</param>
        void SetEntitled(Boolean bEntitled);

        /// <summary>
        ///  Gives the entitlement information of the logged on user
        /// </summary>
        /// <returns>Flag to indicate if a user is entitled to any
        /// historian or not</returns>
        Boolean GetEntitled();

        #region Events
        event UpdateTagList OnUpdateTagList;
        #endregion
    }
}
