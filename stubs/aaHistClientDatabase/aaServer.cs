// Stand-in for the historian server class of the aaHistClientDatabase assembly, which can't be
// had here. LogOn reads the server's data file, <name>.xml, from the folder that the setting
// HISTCLIENT_DATA names (by default the folder of this assembly), and the library's SQL is
// answered from its tables by aaQueryEvaluator. Members that nothing calls throw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml;
using ElleLix.HistClient.Util;

namespace ElleLix.HistClient.Database
{
    public class aaServer : IServerInterface, IComparable
    {
        private string m_name;
        private DataSet m_data;
        private aaQueryEvaluator m_evaluator;
        private Version m_version;
        private object m_connectionLock = new object();
        private Dictionary<string, string> m_cursors = new Dictionary<string, string>();
        private int m_cursorCount;

        public aaServer(string name)
        {
            m_name = name;
        }

        public int CompareTo(object obj)
        {
            return string.Compare(m_name, ((IServerBase)obj).Name, StringComparison.OrdinalIgnoreCase);
        }

        #region Logon
        public bool LogOn(out string statusMessage)
        {
            string folder = Environment.GetEnvironmentVariable("HISTCLIENT_DATA");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.GetDirectoryName(typeof(aaServer).Assembly.Location);
            }
            string path = Path.Combine(folder, m_name + ".xml");
            if (!File.Exists(path))
            {
                m_evaluator = null;
                statusMessage = "Unable to log on to " + m_name + ": no historian of that name was found.";
                return false;
            }

            m_data = new DataSet();
            m_data.ReadXml(path, XmlReadMode.ReadSchema);
            DataRow server = m_data.Tables["Server"].Rows[0];
            m_version = new Version((string)server["Version"]);
            TimeZoneRegistryName = (string)server["TimeZone"];
            m_evaluator = new aaQueryEvaluator(m_data);
            statusMessage = "Logged on to " + m_name + ", version " + m_version + ".";
            return true;
        }

        public bool QuickLogon()
        {
            string message;
            return LogOn(out message);
        }

        public void LogOff()
        {
            m_evaluator = null;
        }

        public bool LoggedOn
        {
            get { return m_evaluator != null; }
        }

        public aaServerState State
        {
            get { return LoggedOn ? aaServerState.LoggedOn : aaServerState.LoggedOff; }
        }
        #endregion

        #region Identity and version
        public string Name
        {
            get { return m_name; }
        }

        public string ServerName
        {
            get { return m_name; }
        }

        public string TimeZoneRegistryName { get; private set; }

        public Version ServerVersion
        {
            get { return m_version; }
        }

        public bool IsVersion9OrHigher
        {
            get { return m_version >= new Version(9, 0); }
        }

        public bool IsVersion10Pt2OrHigher
        {
            get { return m_version >= new Version(10, 2); }
        }

        public bool IsVersion20Major1MinorOrHigher
        {
            get { return m_version >= new Version(20, 1); }
        }

        public bool IsVersion23OrHigher
        {
            get { return m_version >= new Version(23, 0); }
        }

        public bool IsVersion231OrHigher
        {
            get { return m_version >= new Version(23, 1); }
        }

        public bool UseHttp { get; set; }
        #endregion

        #region Queries
        public object ConnectionLock
        {
            get { return m_connectionLock; }
        }

        public DataView CreateDataView(string commandText)
        {
            lock (m_connectionLock)
            {
                return CreateDataViewNoLock(commandText);
            }
        }

        public virtual DataView CreateDataViewNoLock(string commandText)
        {
            if (m_evaluator == null)
            {
                throw new InvalidOperationException(m_name + " is not logged on.");
            }
            Match fetch = Regex.Match(commandText.Trim(), @"^FETCH ABSOLUTE (\d+) FROM (\w+)$", RegexOptions.IgnoreCase);
            if (fetch.Success)
            {
                return m_evaluator.Fetch(m_cursors[fetch.Groups[2].Value], int.Parse(fetch.Groups[1].Value));
            }
            return m_evaluator.Execute(commandText);
        }

        /// <summary>
        /// The parameters' values go into the text, quoted, before it is evaluated.
        /// </summary>
        public DataView CreateDataViewForWorker(string commandText, List<SqlParameter> param = null)
        {
            if (param != null)
            {
                foreach (SqlParameter p in param)
                {
                    commandText = commandText.Replace(p.ParameterName, aaQueryBuilder.SingleQuote(Convert.ToString(p.Value)));
                }
            }
            return CreateDataView(commandText);
        }

        public int ExecuteSingleIntValueCommandNoLock(string commandText)
        {
            return Convert.ToInt32(CreateDataViewNoLock(commandText)[0][0]);
        }

        public string CreateCursorNoLock(string sqlQuery)
        {
            string name = "HistClientCursor" + (++m_cursorCount);
            m_cursors[name] = sqlQuery;
            return name;
        }

        public void OpenCursorNoLock(string cursorName)
        {
            if (!m_cursors.ContainsKey(cursorName))
            {
                throw new InvalidOperationException("A cursor with the name '" + cursorName + "' does not exist.");
            }
        }

        public void CloseCursor(string cursorName)
        {
        }

        public void DeallocateCursor(string cursorName)
        {
            m_cursors.Remove(cursorName);
        }

        /// <summary>
        /// A null list is filled with the ranges of the server's time zone.
        /// </summary>
        public void BuildTimeRanges(ref ArrayList timeRanges, DateTime startTime, DateTime endTime)
        {
            if (timeRanges == null)
            {
                timeRanges = new aaTimeZoneList().GetTimeZoneByRegistryName(TimeZoneRegistryName).ConvertToRanges(startTime, endTime);
            }
        }

        public IGroup GetRestrictedGrpNode()
        {
            return new aaTagGroup(this);
        }

        public Color GetDimensionColor(string dimension, string unit)
        {
            return Color.Empty;
        }
        #endregion

        #region Settings
        public int LoginTimeout { get; set; }
        public bool RetainPassword { get; set; }
        public bool TrustedConnection { get; set; }
        public string LoginID { get; set; }
        public SecureString Password { get; set; }
        public string Domain { get; set; }
        public string BaseURLAddress { get; set; }
        public int QueryTimeout { get; set; }
        public string Database { get; set; }
        public bool QuotedIdentifier { get; set; }
        public string VirtualDirectoryName { get; set; }
        public aaServerType ServerType { get; set; }
        public bool RestrictedMode { get; set; }
        public bool RestrGroupFound { get; set; }
        public string RestrictedPath { get; set; }
        public string UNCPath { get; set; }
        public bool IsDualModeEnabled { get; set; }
        public bool AIMSSOEnabled { get; set; }
        public bool IsManagedConnection { get; set; }
        #endregion

        #region Not called
        public string MachineName => throw new NotImplementedException();
        public string RevisionNumber => throw new NotImplementedException();
        public string Build => throw new NotImplementedException();
        public string PatchLevel => throw new NotImplementedException();
        public string SchemaVersion => throw new NotImplementedException();
        public string AuthenticationMethod => throw new NotImplementedException();
        public string AccessMethod => throw new NotImplementedException();
        public bool IsCaseSensitive => throw new NotImplementedException();
        public DateTime ServerTime => throw new NotImplementedException();
        public string SystemVersion => throw new NotImplementedException();
        public aaInterpolationType InterpolationTypeInteger => throw new NotImplementedException();
        public aaInterpolationType InterpolationTypeReal => throw new NotImplementedException();
        public string EXPECTEDAFRWSSITEVERSION => throw new NotImplementedException();
        public ArrayList Databases => throw new NotImplementedException();
        public int UTCOffset => throw new NotImplementedException();
        public string ConnectedServer => throw new NotImplementedException();
        public void RefreshServerTime() => throw new NotImplementedException();
        public int ExecuteNonQuery(string commandText) => throw new NotImplementedException();
        public void UpdateAnnotation(int key, aaTag tag, DateTime startTime, bool publicUser, string content) => throw new NotImplementedException();
        public void RemoveAnnotation(int key) => throw new NotImplementedException();
        public int AddAnnotation(aaTag tag, DateTime startTime, bool publicUser, string content) => throw new NotImplementedException();
        public bool SummaryDataAvailable(DateTime startTime, DateTime endTime, string tagName, int summaryFrequency) => throw new NotImplementedException();
        public bool LogOnNoDBCheck(out string statusMessage) => throw new NotImplementedException();
        public int[] CountTags(ICollection tags) => throw new NotImplementedException();
        public bool LogonObeyingAutoConnect() => throw new NotImplementedException();
        public void Update() => throw new NotImplementedException();
        public void SetRestrictedGrpNode(IGroup group) => throw new NotImplementedException();
        public DataView GetAlarmLimitContexts() => throw new NotImplementedException();
        public DataView GetAlarmLimits(ICollection tags, int contextKey) => throw new NotImplementedException();
        public DataView GetSnapshotTags(aaTag eventTag, int tagType) => throw new NotImplementedException();
        public DataView GetStorageNodeComputers() => throw new NotImplementedException();
        public DataView GetIOServerComputers() => throw new NotImplementedException();
        public DataView GetProcessData(ArrayList tags, aaRetrievalOptions options, DateTime startTime, DateTime endTime) => throw new NotImplementedException();
        public DataView GetAnnotations(IEnumerable tags, IEnumerable ignoredTags, DateTime startTime, DateTime endTime, bool publicUser, bool allUsers) => throw new NotImplementedException();
        public void TriggerStateNotification() => throw new NotImplementedException();
        public void SetServerList(IServersInterface serverList) => throw new NotImplementedException();
        public void CreateXml(XmlDocument doc, XmlElement element) => throw new NotImplementedException();
        public DataView GetAlarmsData(ArrayList tags, DateTime startTime, DateTime endTime) => throw new NotImplementedException();
        public List<string> GetSameDimensionEnggUnits(string inputEngineeringUnit) => throw new NotImplementedException();
        public string GetLicenseServer() => throw new NotImplementedException();
        public bool LogIn(out string statusMessage, bool passiveCall) => throw new NotImplementedException();
        #endregion
    }

    /// <summary>
    /// Stand-in for the server's group of all tags: it adds no SQL of its own.
    /// </summary>
    public class aaTagGroup : IGroup
    {
        private IServerInterface m_server;

        public aaTagGroup(IServerInterface server)
        {
            m_server = server;
        }

        public string Name
        {
            get { return m_server.Name; }
        }

        public IServerInterface GetServer()
        {
            return m_server;
        }

        public string SQLString
        {
            get { return ""; }
        }

        public IGroup[] GetGroups() => throw new NotImplementedException();
        public bool PasteAllowed => throw new NotImplementedException();
        public bool RenamingAllowed => throw new NotImplementedException();
        public bool DeletionAllowed => throw new NotImplementedException();
        public bool TagAdditionAllowed => throw new NotImplementedException();
        public bool GroupAdditionAllowed => throw new NotImplementedException();
    }
}
