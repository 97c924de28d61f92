/*
 * Declares the COM-visible callback signatures for user notices, tag-list updates and server list
 * and state changes, plus the notice kinds that the notify callback receives.
 */
using System;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    /// <summary>
    /// notify user delegate
    /// </summary>
    [ComVisible(true)]
    public delegate bool NotifyUserDelegate(IServerInterface server, aaUserNotification notice, string message, ref object data);

    /// <summary>
    /// update tag list delegate
    /// </summary>
    [ComVisible(true)]
    public delegate void UpdateTagList(IServerInterface primaryServer, string connectedServerName);

    [ComVisible(true)]
    public delegate void ServerListChangeDelegate(Object source, aaServerListChangeArgs args);

    [ComVisible(true)]
    public delegate void ServerStateChangeDelegate(Object source, aaServerStateChangeArgs args);

    [ComVisible(true)]
    public enum aaUserNotification
    {
        /// <summary>
        /// Values are fixed explicitly at 0 and 1, so COM clients that compare numbers keep the
        /// same meaning even if members are reordered in source.
        /// </summary>
        IncompatibleVersion = 0,

        MissingDatabaseObjects = 1
    }
}
