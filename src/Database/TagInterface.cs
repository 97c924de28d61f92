/*
 * Defines the numeric codes shared over COM for tag kinds, retrieval and query options, server
 * state and type, storage, sorting and summary settings. Each enum holds only constants, and
 * several fix explicit values with gaps or high sentinel numbers, so code that casts integers to
 * these types must use the listed numbers rather than positions.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    /// <summary>
    /// Tag data
    /// </summary>
    [Guid("B15AF3E5-C8B1-4071-9598-70BE5C93C02D")]
    [ComVisible(true)]
    public enum aaTagType
    {
        UnknownTag = 0,

        Analog = 1,

        Discrete = 2,

        String = 3,

        Complex = 4,

        Event = 5, 

        /// <summary>
        /// Value 6 is skipped, so casting 6 to aaTagType yields an unnamed value rather than
        /// Summary.
        /// </summary>
        Summary = 7
    }

    [Guid("BA88934C-A0D7-4298-ADD0-399532D9CDC4")]
    [ComVisible(true)]
    public enum aaRetrievalSource
    {
        ExtensionTablesOnly = 0,

        ManualHistoryOnly = 1,

        Both = 2
    }

    [Guid("0BA826F0-B3B1-40e3-84A3-F186DF7284AE")]
    [ComVisible(false)]
    public enum aaFilterTagType
    {
        /// <summary>
        /// Shares numbers 1 through 7 with aaTagType, including the gap at 6, so a tag type cast to
        /// this enum keeps its meaning; only 0 differs, standing for All instead of UnknownTag.
        /// </summary>
        All = 0,

        Analog = 1,

        Discrete = 2,

        String = 3,

        Complex = 4,

        Event = 5,

        Summary = 7
    }

    [Guid("013183DF-72FF-41d7-AA00-BD055867E7F1")]
    [ComVisible(true)]
    public enum aaServerState
    {
        LoggedOn = 0, // Connection state.

        Error = 1, // There is a problem with the connection. Consult the error indications and messages.

        LoggedOff = 2, // Client is not connected to this server.

        LoggingOn = 3, // Connection state.
    }

    [Guid("8EB5D862-AFFA-4f46-A434-1F92BB65C2FF")]
    [ComVisible(true)]
    public enum aaServerType
    {
        /// <summary>
        /// Only the first member is numbered; the rest take 1, 2 and 3 by declaration order, so
        /// inserting a member shifts every later value.
        /// </summary>
        isSvrPdssrv = 0,
        
        isSvrSQLServer, 

        isSvrNotInSQL, 
        
        isSvrLGHServer
    }

    /// <summary>
    /// The underlying type is short, so values convert to and from 16-bit integers.
    /// </summary>
    [Guid("C0072D24-E5ED-45b7-9428-19C59E989466")]
    public enum aaStorageType : short
    {
        NotStored = 0, 
        
        Cyclic = 1,

        Delta = 2,

        Forced = 3
    }

    [Guid("FFD84CC2-3B22-4849-B2C5-A65AC2605396")]
    [ComVisible(false)]
    public enum aaSortColumn
    {
        /// <summary>
        /// Members take 0 through 4 in declaration order.
        /// </summary>
        ByName,

        ByDescription,

        ByAddress,

        BySourceTag,

        BySourceServer
    }

    [Guid("E7192854-FD59-445b-86A4-596C30426C0C")]
    [ComVisible(false)]
    public enum aaSortDirection
    {
        Ascending,

        Descending
    }

    [Guid("C14A10B3-C7EB-4cbb-A0BB-5811F9E491B5")]
    public enum aaSummaryType
    {
        /// <summary>
        /// Numbering starts at 1, so default(aaSummaryType) is 0 and matches no member.
        /// </summary>
        AnalogSummary = 1,

        StateSummary = 2
    }

    public enum aaAnalogFilter
    {
        NoFilter = 0,

        SigmaLimit = 1,

        ToDiscrete = 2,

        SnapTo = 3,

        ApplicationSetting = 4,

        SLR = 5
    }

    public enum aaControlType
    {
        Trend = 0,

        Query = 1,

        AddIns = 2
    }

    [ComVisible(true)]
    public enum aaInterpolationType
    {
        Stairstep = 0,

        Linear = 1,

        ApplicationSetting = 2,

        /// <summary>
        /// ServerDefault sits at 254 rather than 3, leaving a gap after ApplicationSetting at 2.
        /// </summary>
        ServerDefault = 254
    }

    [ComVisible(true)]
    public enum aaQualityRules
    {
        Extended = 0,

        Good = 1,

        ApplicationSetting = 2,

        ServerDefault = 3,

        /// <summary>
        /// Optimistic takes 4, after the two setting entries at 2 and 3.
        /// </summary>
        Optimistic = 4
    }

    [ComVisible(true)]
    public enum aaRetrievalMode
    {
        Cyclic = 0,

        Delta = 1,

        Full = 2,

        Interpolated = 3,

        BestFit = 4,

        Average = 5,

        Min = 6,

        Max = 7,

        Integral = 8,

        Slope = 9,

        Counter = 10,

        ValueState = 11,

        RoundTrip = 12,

        ApplicationSetting = 13,

        /// <summary>
        /// None is the last value at 14, after ApplicationSetting at 13.
        /// </summary>
        None = 14
    }

    [ComVisible(true)]
    public enum aaRetrievalVersion
    {
        Latest = 0,

        Original = 1
    }

    public enum aaSource
    {
        Extension = 0,

        ManualHistory = 1,

        Summary = 2,

        EventHistory = 3
    }

    [ComVisible(true)]
    public enum aaStateCalculation
    {
        Min = 0,

        Max = 1,

        Average = 2,

        Total = 3,

        Percent = 4,

        AvgContained = 5,

        MinContained = 6,

        MaxContained = 7,

        TotalContained = 8,

        PercentContained = 9,

        ApplicationSetting = 10
    }

    [ComVisible(true)]
    public enum aaTimeStampRules
    {
        Start = 0,

        End = 1,

        ApplicationSetting = 2,

        ServerDefault = 3
    }
}
