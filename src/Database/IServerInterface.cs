/*
 * Defines the main COM dual interface for one historian server connection: logon and logoff,
 * state, queries that return DataView results, cursors, tag and alarm lookups, restricted-group
 * navigation and display helpers. It extends IServerBase, but the first sixteen base members,
 * LoginTimeout through LoggedOn, are redeclared with new and the base DispIds, because the COM
 * view of a .NET interface does not include members of the interface it derives from.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.Runtime.InteropServices;
using ElleLix.HistClient.Util;

namespace ElleLix.HistClient.Database
{
    [
    Guid("62518190-F2EF-49c4-BB98-260D652B3E3D"),
    ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsDual)
    ]
    public interface IServerInterface : IServerBase
    {
        [DispId(0x60020000)]
        void LogOff();

        /// <summary>
        /// Returns whether logon succeeded and hands back a status text through statusMessage;
        /// LogOnNoDBCheck and LogIn use the same out parameter, and LogIn adds a passiveCall flag.
        /// </summary>
        [DispId(0x60020001)]
        bool LogOn(out string statusMessage);

        [DispId(0x6002000A)]
        string ServerName { get; }

        [DispId(0x60020014)]
        aaServerState State { get; }

        [DispId(0x6002001D)]
        string VirtualDirectoryName { get; set; }

        [DispId(0x6002001F)]
        aaServerType ServerType { get; set; }

        [DispId(0x60020020)]
        bool LogOnNoDBCheck(out string statusMessage);

        [DispId(0x60020021)]
        DataView CreateDataView(string commandText);

        [DispId(0x60020024)]
        string EXPECTEDAFRWSSITEVERSION { get; }

        [DispId(0x60020029)]
        int[] CountTags(ICollection tags);

        [DispId(0x6002002C)]
        string TimeZoneRegistryName { get; }

        [DispId(0x6002002D)]
        bool LogonObeyingAutoConnect();

        [DispId(0x6002002E)]
        bool RestrictedMode { get; set; }

        /// <summary>
        /// Read side of the restricted group node that SetRestrictedGrpNode assigns; the node is an
        /// IGroup, whose GetServer leads back to an IServerInterface.
        /// </summary>
        [DispId(0x60020030)]
        IGroup GetRestrictedGrpNode();

        [DispId(0x60020031)]
        bool RestrGroupFound { get; set; }

        [DispId(0x60020033)]
        void Update();

        [DispId(0x60020035)]
        void SetRestrictedGrpNode(IGroup group);

        [DispId(0x60020036)]
        string RestrictedPath { get; set; }

        /// <summary>
        /// Typed as Object, which a caller can pass to a C# lock statement.
        /// </summary>
        [DispId(0x60020038)]
        Object ConnectionLock { get; }

        [DispId(0x60020039)]
        DataView CreateDataViewNoLock(string commandText);

        [DispId(0x6002003A)]
        void CloseCursor(string cursorName);

        [DispId(0x6002003B)]
        void DeallocateCursor(string cursorName);

        [DispId(0x6002003C)]
        void OpenCursorNoLock(string cursorName);

        [DispId(0x6002003D)]
        int ExecuteSingleIntValueCommandNoLock(string commandText);

        /// <summary>
        /// Returns a string, the type that OpenCursorNoLock, CloseCursor and DeallocateCursor take
        /// as cursorName.
        /// </summary>
        [DispId(0x6002003E)]
        string CreateCursorNoLock(string sqlQuery);

        [DispId(0x60020041)]
        ArrayList Databases { get; }

        [DispId(0x60020042)]
        DataView GetAlarmLimitContexts();

        [DispId(0x60020043)]
        DataView GetAlarmLimits(ICollection tags, int contextKey);

        [DispId(0x60020044)]
        DataView GetSnapshotTags(aaTag eventTag, int tagType);

        [DispId(0x60020045)]
        DataView GetStorageNodeComputers();

        [DispId(0x60020046)]
        DataView GetIOServerComputers();

        [DispId(0x60020047)]
        int UTCOffset { get; }

        /// <summary>
        /// Same parameters as IServerDCM.GetHistorianData, but the result comes back as a DataView
        /// rather than a DataSet.
        /// </summary>
        [DispId(0x6002004B)]
        DataView GetProcessData(ArrayList tags, aaRetrievalOptions options,
            DateTime startTime, DateTime endTime);

        /// <summary>
        /// Same parameters as IServerDCM.GetAnnotations, but the result comes back as a DataView
        /// rather than a DataSet.
        /// </summary>
        [DispId(0x6002004C)]
        DataView GetAnnotations(IEnumerable tags,
            IEnumerable ignoredTags, DateTime startTime, DateTime endTime,
            bool publicUser, bool allUsers);

        [DispId(0x60020052)]
        void TriggerStateNotification();

        [DispId(0x60020053)]
        bool QuickLogon();

        [DispId(0x60020054)]
        string UNCPath { get; set; }

        /// <summary>
        /// param defaults to null, so callers may omit the SqlParameter list entirely.
        /// </summary>
        [DispId(0x60020055)]
        DataView CreateDataViewForWorker(string commandText,
            List<SqlParameter> param = null);

        [DispId(0x60020056)]
        bool IsDualModeEnabled { get; set; }


        [DispId(0x60020057)]
        string ConnectedServer { get; }

        /// <summary>
        /// Links this server to an IServersInterface, the collection type whose Add and GetServer
        /// return IServerInterface instances.
        /// </summary>
        [DispId(0x60020058)]
        void SetServerList(IServersInterface serverList);

        [DispId(0x60020059)]
        void CreateXml(XmlDocument doc, XmlElement element);

        [DispId(0x60020060)]
        DataView GetAlarmsData(ArrayList tags, DateTime startTime, DateTime endTime);

        [DispId(0x60020061)]
        List<String> GetSameDimensionEnggUnits(string inputEngineeringUnit);

        /// <summary>
        /// Returns a System.Drawing.Color chosen from a dimension and unit pair.
        /// </summary>
        [DispId(0x60020062)]
        Color GetDimensionColor(string dimension, string unit);

        [DispId(0x60020063)]
        string GetLicenseServer();

        [DispId(0x60020064)]
        bool LogIn(out string statusMessage, Boolean passiveCall);

        /// <summary>
        /// Redeclared with new and the same DispId as IServerBase.LoginTimeout so the COM view of
        /// this interface lists it; the fifteen members that follow keep the same rule.
        /// </summary>
        [DispId(0x60020006)]
        new int LoginTimeout { get; set; }

        [DispId(0x60020008)]
        new string MachineName { get; }

        [DispId(0x60020009)]
        new string Name { get; }

        [DispId(0x60020010)]
        new bool RetainPassword { get; set; }

        [DispId(0x60020015)]
        new bool TrustedConnection { get; set; }

        [DispId(0x60020004)]
        new string LoginID { get; set; }

        [DispId(0x6002000B)]
        new SecureString Password { get; set; }

        [DispId(0x60020017)]
        new string Domain { get; set; }

        [DispId(0x60020019)]
        new bool UseHttp { get; set; }

        [DispId(0x6002001B)]
        new string BaseURLAddress { get; set; }

        [DispId(0x6002000E)]
        new int QueryTimeout { get; set; }

        [DispId(0x60020012)]
        new string RevisionNumber { get; }

        [DispId(0x60020002)]
        new string Build { get; }

        [DispId(0x6002000D)]
        new string PatchLevel { get; }

        [DispId(0x60020013)]
        new string SchemaVersion { get; }

        [DispId(0x60020003)]
        new bool LoggedOn { get; }

        [DispId(0x60020016)]
        bool AIMSSOEnabled { get; set; }

        [DispId(0x60020011)]
        bool IsManagedConnection { get; set; }
    }
}
