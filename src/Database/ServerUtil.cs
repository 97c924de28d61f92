using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.Permissions;
using System.Text;
using System.Threading;

using ElleLix.HistClient.Util;

namespace ElleLix.HistClient.Database {
    // This class represents changes of the server list. It holds the server that was added or removed.
    [ProgId("ElleLix.HistClient.Database.aaServerListChangeArgs")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C28632C6-A046-4ed2-9979-9BE733D06EAB")]
    [ComVisible(true)]
    public class aaServerListChangeArgs : EventArgs, IServerListChangeArgsInterface {
        private IServerInterface m_server;

        // A reference to the server which changed in the list.
        public IServerInterface Server {
            get { return m_server; }
        }

        // The constructor.
        public aaServerListChangeArgs(IServerInterface s) {
            m_server = s;
        }
    }

    // This class represents State changes on the Server object. The state can be Offline or Online.
    // See enumeration aaServerState.
    [ProgId("ElleLix.HistClient.Database.aaServerStateChangeArgs")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("AE598561-8D41-4b70-96E9-C4D34F2923D9")]
    [ComVisible(true)]
    public class aaServerStateChangeArgs : EventArgs, IServerStateChangeArgsInterface {
        private IServerInterface m_server;
        private aaServerState m_state;
        private DateTime m_when;
        private string m_message;

        // A reference to the server which is going offline or online.
        public IServerInterface Server {
            get { return m_server; }
        }

        // The current state of the server (Online or Offline).
        public aaServerState State {
            get { return m_state; }
        }

        // When the server state was changed.
        public DateTime When {
            get { return m_when; }
        }

        // An optional message why a server may have changed state.
        public string Message {
            get { return m_message; }
        }

        // The constructor.
        public aaServerStateChangeArgs(IServerInterface s, aaServerState state, DateTime when, string message) {
            m_server = s;
            m_state = state;
            m_when = when;
            m_message = message;
        }
    }

    // This class represents an asynchronous logon attempt to the server.
    // Instances of this class can be used in multi-threaded scenarios.
    public class aaAsyncServerConnect {
        private IServerInterface m_Server;
        private bool m_bConnected;

        public aaAsyncServerConnect() {
            m_Server = null;
            m_bConnected = false;
        }

        public void QuickLogon() {
            if (m_Server != null) {
                // Connected is set only when a server is assigned. With no server it keeps the
                // result of the previous attempt, which is false for a new instance.
                m_bConnected = m_Server.QuickLogon();
            }
        }

        public void Logon() {
            if (m_Server != null) {
                string s;
                // The text returned through the out parameter is discarded, and only the success
                // flag is kept.
                m_bConnected = m_Server.LogOn(out s);
            }
        }

        // Change the server. Good for multi-threaded scenarios.
        public IServerInterface Server {
            get { return m_Server; }
            set { m_Server = value; }
        }

        // Return logon result.
        public bool Connected {
            get { return m_bConnected; }
        }
    }

    [PermissionSet(SecurityAction.Demand, Name = "Execution")]
    public class aaSqlTools {
        public static string SingleQuote(string statement) {
            return aaQueryBuilder.SingleQuote(statement);
        }

        // Append the single-quoted names of the tags to the StringBuilder, separated with ','.
        public static void AppendTags(StringBuilder sb, System.Collections.IEnumerable tags) {
            if (tags != null) {
                // Each item is cast to aaTag, so an item of any other type throws
                // InvalidCastException. A null tags argument appends nothing.
                foreach (aaTag tag in tags) {
                    AppendToList(sb, SingleQuote(tag.Name));
                }
            }
        }

        // Write the element to the StringBuilder, separated with ',' if necessary.
        public static void AppendToList(StringBuilder sb, string element) {
            if (null == sb) {
                throw new ArgumentNullException("sb");
            }

            // A comma is written whenever the builder already has text. Pass an empty builder to
            // get a list without a leading comma.
            if (sb.Length > 0) {
                sb.Append(',');
            }

            sb.Append(element);
        }

        public static void AppendClause(StringBuilder sb, string clauseName, string clauseValue) {
            if (null == sb) {
                throw new ArgumentNullException("sb");
            }

            // Only the value is single-quoted. The clause name is inserted as given.
            sb.Append(" AND ").Append(clauseName).Append("=").Append(SingleQuote(clauseValue));
        }

        public static void AppendClause(StringBuilder sb, string clauseName, int clauseValue) {
            if (null == sb) {
                throw new ArgumentNullException("sb");
            }

            sb.Append(" AND ").Append(clauseName).Append("=").Append(clauseValue);
        }

        public static void AppendClause(StringBuilder sb, string clauseName, double clauseValue) {
            if (null == sb) {
                throw new ArgumentNullException("sb");
            }

            // regional settings are not taken into account
            sb.Append(" AND ").Append(clauseName).Append("=").Append(clauseValue.ToString(CultureInfo.InvariantCulture));
        }

        // An offset given in minutes, to adjust for time zone difference
        public static string UtcDateTimeColumn(int offset, string returnedColumnName, string columnName) {
            // With a zero offset the column is only aliased, so no Dateadd call appears in the
            // query.
            if (0 == offset) {
                return returnedColumnName + "=" + columnName;
            } else {
                // A non-zero offset is negated before being added, so an offset of 60 yields
                // Dateadd(mi, -60, column), shifting stored times back by an hour to UTC.
                return returnedColumnName + "=Dateadd(mi, " + (-offset).ToString() + ", " + columnName + ")";
            }
        }

        // Format DateTime to the format suitable for SQL (maybe a little misleading formatting, but this will do). 
        // This way it is independent of local/UTC settings and can be used with WHERE clause. 
        [SecurityPermissionAttribute(SecurityAction.Assert, ControlThread = true)]
        public static string DateTimeToString(DateTime dt) {
            // Turn off culture since we don't want OS settings:
            Thread thr = Thread.CurrentThread;
            CultureInfo curCulture = thr.CurrentCulture;
            // The time separator is set to ':' on the temporary culture. The format string also
            // writes ':' literally.
            CultureInfo tmpCulture = new CultureInfo("en-US");
            tmpCulture.DateTimeFormat.TimeSeparator = ":";

            // The thread culture is swapped only around the formatting call and then put back, so
            // the caller's thread keeps its own culture.
            thr.CurrentCulture = tmpCulture;
            // The pattern gives a four-digit year, month and day with no separators, then 24-hour
            // time with milliseconds, all from the invariant culture. The text therefore never
            // depends on the machine's regional settings.
            string ret = dt.ToString("yyyyMMdd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            thr.CurrentCulture = curCulture;
            return ret;
        }

        // Return an array of tag names quoted in single quotes.
        public static System.Collections.ArrayList SingleQuoteTagNames(System.Collections.ICollection tags) {
            if (tags == null) {
                throw new ArgumentNullException("tags");
            }

            System.Collections.ArrayList result = new System.Collections.ArrayList();

            // Order follows the collection's enumeration order, with one entry per tag and
            // duplicates kept.
            foreach (aaTag tag in tags) {
                result.Add(SingleQuote(tag.Name));
            }

            return result;
        }

        // Return an array of tag names brcketed in [ ].
        public static System.Collections.ArrayList BracketTagNames(System.Collections.ICollection tags) {
            if (tags == null) {
                throw new ArgumentNullException("tags");
            }

            System.Collections.ArrayList result = new System.Collections.ArrayList();

            foreach (aaTag tag in tags) {
                result.Add("[" + tag.Name + "]");
            }

            return result;
        }

        // Return a list of tag names quoted in single quotes, and separated with a comma.
        public static string ListTagNames(System.Collections.ICollection tags) {
            if (tags == null) {
                throw new ArgumentNullException("tags");
            }

            StringBuilder result = new StringBuilder();

            foreach (aaTag tag in tags) {
                if (result.Length > 0) {
                    result.Append(",");
                }

                result.Append(SingleQuote(tag.Name));
            }

            return result.ToString();
        }

        // Return a list of source tag names of non-string tags quoted in single quotes, and separated with a comma.
        public static string ListSourceTagNames(System.Collections.ICollection tags) {
            if (tags == null) {
                throw new ArgumentNullException("tags");
            }

            StringBuilder result = new StringBuilder();

            foreach (aaTag tag in tags) {
                // String-typed tags are skipped entirely. The comma check sits inside this branch,
                // so skipped tags leave no empty entries.
                if (tag.TypeAsTagType != aaTagType.String) {
                    if (result.Length > 0) {
                        result.Append(",");
                    }

                    // Use tag.SourceTag if it is set. Otherwise use tag.Name
                    if (!String.IsNullOrEmpty(tag.SourceTag)) {
                        result.Append(SingleQuote(tag.SourceTag));
                    } else {
                        result.Append(SingleQuote(tag.Name));
                    }
                }
            }

            return result.ToString();
        }

        public static string GetAnnotationsQueryString(IServerBase server, System.Collections.IEnumerable tags,
            System.Collections.IEnumerable ignoredTags, DateTime startTime, DateTime endTime, bool publicUser,
            bool allUsers, int userKey) {

            if (server == null) {
                throw new ArgumentNullException("server");
            }

            string userFilter = "";

            // All users and public gives no user filter. All users and not public leaves out
            // UserKey 0. One user and public gives UserKey 0 plus that user. One user and not
            // public gives that user only. The userKey argument is used only when allUsers is
            // false.
            if (allUsers) {
                // Get 'all' - that is all but not UserKey = 0.
                if (!publicUser) {
                    userFilter = " AND a.UserKey<>0";
                }
            } else {
                if (publicUser) {
                    userFilter = " AND a.UserKey IN (0, " + userKey.ToString() + ")";
                } else {
                    userFilter = " AND a.UserKey=" + userKey.ToString();
                }
            }

            // This query consists of more sub-queries concatenated with UNION operator, each
            // returning the annotations within one time zone range.

            StringBuilder result = new StringBuilder();

            // If the tag list is empty or null, no IN filter is added, so annotations for every
            // tag are returned.
            StringBuilder requested = new StringBuilder();
            AppendTags(requested, tags); // Create string: 'tag a', 'tag b', ...

            StringBuilder ignoreds = new StringBuilder();
            AppendTags(ignoreds, ignoredTags); // the same as above.

            System.Collections.ArrayList timeRanges = null;
            // The list starts as null, and the server is expected to fill it through the ref
            // argument before the loop enumerates it.
            server.BuildTimeRanges(ref timeRanges, startTime, endTime);

            // Each time-zone range becomes one SELECT. If the server returns no ranges, the method
            // returns an empty string.
            foreach (aaTimeZoneRange range in timeRanges) {
                // Sepparate range selects with UNION.
                if (result.Length > 0) {
                    result.Append(" UNION ");
                }

                // The date columns are shifted by the range offset, given in minutes.
                result.Append("SELECT AnnotationKey, a.UserKey, ")
                    .Append("UserName, TagName, ")
                    .Append(UtcDateTimeColumn(range.Offset, "DateCreated", "DateCreated"))
                    .Append(", Content, ")
                    .Append(UtcDateTimeColumn(range.Offset, "DateTime", "DateTime"))
                    .Append(", Value FROM Annotation a ")
                    .Append("JOIN UserDetail ud ON ud.UserKey=a.UserKey ")
                    .Append(" WHERE DateTime>=").Append(SingleQuote(DateTimeToString(range.Start)))
                    .Append(" AND DateTime<").Append(SingleQuote(DateTimeToString(range.End)));

                // Restrict to the requested tags and leave out the ignored ones.
                if (requested.Length > 0) {
                    result.Append(" AND TagName IN (").Append(requested).Append(")");
                }

                // Ignored tags are excluded by NOT IN even when they also appear in the requested
                // list.
                if (ignoreds.Length > 0) {
                    result.Append(" AND TagName NOT IN (").Append(ignoreds).Append(")");
                }

                // Finally append UserKeys, the same for all subqueries.
                result.Append(userFilter);
            }

            return result.ToString();
        }
    }
}
