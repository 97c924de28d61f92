using System;
using System.Collections;
using System.Security;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    /// <summary>
    /// Dual interface. Early-bound COM clients reach members by declaration order, and late-bound
    /// ones by DispId. Neither the order nor any DispId may change, and new members are appended
    /// with unused ids. IServerInterface repeats several of these DispIds on purpose, so a change
    /// here must be copied there.
    /// </summary>
    [
    Guid("103a3e85-8d4e-11dc-9cdf-001372310503"),
    ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsDual)
    ]
    public interface IServerBase
    {
        [DispId(0x60020006)]
        int LoginTimeout { get; set; }

        [DispId(0x60020008)]
        string MachineName { get; }

        [DispId(0x60020009)]
        string Name { get; }

        [DispId(0x60020010)]
        bool RetainPassword { get; set; }

        [DispId(0x60020015)]
        bool TrustedConnection { get; set; }

        [DispId(0x60020004)]
        string LoginID { get; set; }

        /// <summary>
        /// SecureString keeps the password out of ordinary immutable strings, which cannot be
        /// cleared from memory once created.
        /// </summary>
        [DispId(0x6002000B)]
        SecureString Password { get; set; }

        [DispId(0x60020017)]
        string Domain { get; set; }

        [DispId(0x60020019)]
        bool UseHttp { get; set; }

        [DispId(0x6002001B)]
        string BaseURLAddress { get; set; }

        [DispId(0x6002000E)]
        int QueryTimeout { get; set; }

        [DispId(0x60020012)]
        string RevisionNumber { get; }

        [DispId(0x60020002)]
        string Build { get; }

        [DispId(0x6002000D)]
        string PatchLevel { get; }

        [DispId(0x60020013)]
        string SchemaVersion { get; }

        [DispId(0x60020003)]
        bool LoggedOn { get; }

        [DispId(0x6002003F)]
        string Database { get; set; }

        [DispId(0x60080002)]
        string AuthenticationMethod { get; }

        [DispId(0x6002002B)]
        string AccessMethod { get; }

        [DispId(0x60020026)]
        bool QuotedIdentifier { get; set; }

        [DispId(0x60020034)]
        bool IsCaseSensitive { get; }

        [DispId(0x60020023)]
        DateTime ServerTime { get; }

        [DispId(0x60020025)]
        bool IsVersion9OrHigher { get; }

        [DispId(0x60020028)]
        string SystemVersion { get; }

        /// <summary>
        /// Refreshes this tags server time from the SQL server.
        /// </summary>
        [DispId(0x60020050)]
        void RefreshServerTime();

        /// <summary>
        /// The int has the same meaning as rowsAffected in ExecuteNonQueryCompleted.
        /// </summary>
        [DispId(0x60020022)]
        int ExecuteNonQuery(string commandText);

        /// <summary>
        /// Interpolation type for integer values based on array system tag setting.
        /// </summary>
        [DispId(0x60020048)]
        aaInterpolationType InterpolationTypeInteger
        {
            get;
        }

        /// <summary>
        /// Interpolation type for real values based on array system tag settings.
        /// </summary>
        [DispId(0x60020049)]
        aaInterpolationType InterpolationTypeReal
        {
            get;
        }


        /// <summary>
        /// Passed by ref, so the implementation may replace the list instance and not only fill it.
        /// Callers should read the variable again after the call rather than keep an earlier
        /// reference.
        /// </summary>
        [DispId(0x6002004A)]
        void BuildTimeRanges(ref ArrayList timeRanges, DateTime startTime,
            DateTime endTime);

        /// <summary>
        /// The key has the same int type that AddAnnotation returns, and RemoveAnnotation takes the
        /// same key.
        /// </summary>
        [DispId(0x6002004D)]
        void UpdateAnnotation(int key, aaTag tag, DateTime startTime, Boolean publicUser,
            string content);

        [DispId(0x6002004E)]
        void RemoveAnnotation(int key);

        [DispId(0x6002004F)]
        int AddAnnotation(aaTag tag, DateTime startTime,
            Boolean publicUser, string content);

        /// <summary>
        /// Check if summary data available for given range of time and tag name
        /// </summary>
        /// <param name="startTime">Start time</param>
        /// <param name="endTime">End time</param>
        /// <param name="tagName">Tag name</param>
        /// <param name="summaryFrequency">Summary frequency</param>
        /// <returns>True if summary data available; false otherwise</returns>
        [DispId(0x60020051)]
        bool SummaryDataAvailable(DateTime startTime, DateTime endTime, string tagName,
            int summaryFrequency);

        /// <summary>
        /// For the list of max members like MaxBelowAlarmHiHiTriggerDuration to return all associated max tables together,
        /// This flag decides whether we can use new UNION method or not.
        /// </summary>
        [DispId(0x60020052)]
        bool IsVersion10Pt2OrHigher
        {
            get;
        }

        [DispId(0x60020053)]
        Version ServerVersion 
        {
            get;
        }

        /// <summary>
        /// If current server version >= 2.0 release with minor version set to 1
        /// This flag can be used to check whether to include requested member
        /// or not for the max summary types
        /// </summary>
        [DispId(0x60020054)]
        bool IsVersion20Major1MinorOrHigher
        {
            get;
        }

        /// <summary>
        /// If current server version >= 2.3 release this flag could be used to check
        /// whether to call new access methods GetAlarmLimits to check
        /// </summary>
        [DispId(0x60020055)]
        bool IsVersion23OrHigher
        {
            get;
        }

        /// <summary>
        /// If current server version >= 2.3.1 release this flag could be used to check
        /// whether to call new access methods GetAlarmLimits to check
        /// </summary>
        [DispId(0x60020056)]
        bool IsVersion231OrHigher
        {
            get;
        }
    }
}
