using System;
using System.Collections;
using System.Data;
using System.Text;
using ElleLix.Diagnostics;
using ElleLix.HistClient.Util;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
	/// <summary>
	/// Represents a Industrial Application Server tag.
	/// </summary>
	[ProgId("ElleLix.HistClient.Database.aaTag")]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("642B9EB3-A53C-4bdb-90A4-C40368C41443")]
	[ComVisible(true)]
	public class aaTag : ITagInterface, IComparable, IDisposable
	{
		/// <summary>
		/// Create an instance of aaTag with specific name and server.
		/// </summary>
		/// <param name="name">The name of the tag.</param>
		/// <param name="server">The tag's server.</param>
		/// <remarks>No attempt is made to validate the inputs.</remarks>
		public aaTag(string name, IServerBase server)
		{
			m_name = name;
			m_server = server;
		}

		/// <summary>
		/// Empty default constructor.  It is provided purely for COM interop.
		/// </summary>
		public aaTag()
		{
		}

		/// <summary>
		/// Clears only the server reference. Members that use the server afterwards throw.
		/// </summary>
		void IDisposable.Dispose()
		{
			m_server = null;
		}
		#region IComparable Members

		/// <summary>
		/// Compares the current instance with a specific instance (obj) of the same type.
		/// </summary>
		/// <param name="obj">The instance we wish to compare against.</param>
		/// <returns>An indication on whether the current object is less/greater/equal to obj.  This is determined by comparing the server's name, then the tag's name.</returns>
		public int CompareTo(Object obj)
		{
			if (obj is aaTag)
			{
				aaTag a = (aaTag)obj;
				// Orders by server first and then by tag name, and uses the server's own
				// CompareTo. A tag built with the default constructor has no server and throws
				// here.
				int c = ((IComparable)m_server).CompareTo(a.m_server);
				return c == 0 ? m_name.CompareTo(a.m_name) : c;
			}
			else
				throw new ArgumentException(s_localizer.GetString("aaTag_CompareTo"));
		}
		#endregion

        #region Properties

        /// <summary>
        /// Shared by every instance and every thread. It is null until a FillIn runs.
        /// </summary>
        internal static Version ServerVersion
        {
            get;
            set;
        }
        /// <summary>
        /// The name of the tag.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// The hierarchical name of the tag.
        /// </summary>
        public string HierarchicalName
        {
            get { return m_hierarachicalName; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                // Null is rejected. Surrounding whitespace is trimmed, so the stored name may
                // differ from the value assigned.
                m_hierarachicalName = value.Trim();
            }
        }

        /// <summary>
        /// The server associated with the tag.
        /// </summary>
        public IServerBase Server
        {
            get { return m_server; }
        }

        /// <summary>
        /// Type of the Server.
        /// </summary>
        public aaServerType ServerType
        {
            get { return m_ServerType; }
            set { m_ServerType = value; }
        }

        /// <summary>
        /// The type of the tag.
        /// </summary>
        public aaTagType TypeAsTagType
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// The type of the tag.
        /// </summary>
        public string Type
        {
            get { return s_localizer.GetString("aaTag_" + m_type); }
        }

        /// <summary>
        /// The description of the tag.
        /// </summary>
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        /// <summary>
        /// Flag to indicate if the tag is an Expression tag.
        /// </summary>
        public bool IsExpression
        {
            get { return m_isExpression; }
            set { m_isExpression = value; }
        }

        /// <summary>
        /// Flag to indicate if the alias of the tag is changed.
        /// </summary>
        public bool IsAliasChanged
        {
            get { return m_isAliasChanged; }
            set { m_isAliasChanged = value; }
        }

        /// <summary>
        /// Gets or sets count of auto scale calls already made to server for this tag.
        /// </summary>
        public int AutoScaleCallCount
        {
            get { return m_autoScaleCallCount; }
            set { m_autoScaleCallCount = value; }
        }

        /// <summary>
        /// Gets or sets flag indicating if additional call needed to 
        /// server for auto scaling of tags.
        /// </summary>
        public bool IsAutoScaleCallNeeded
        {
            get { return m_isAutoScaleCallNeeded; }
            set { m_isAutoScaleCallNeeded = value; }
        }

        /// <summary>
        /// The alias of the tag.
        /// </summary>
        public string Alias
        {
            get { return m_alias; }
            set { m_alias = value; }
        }

        /// <summary>
        /// The engineering units of the tag.
        /// </summary>
        public string Units
        {
            get
            {
                // An empty value falls back to OriginalUnits and is cached, so setting Units to ""
                // restores the original units on the next read.
                if (string.IsNullOrEmpty(m_units))
                {
                    m_units = this.OriginalUnits;
                }
                return m_units;
            }
            set { m_units = value; }
        }

        /// <summary>
        /// The engineering units of the tag.
        /// </summary>
        public string OriginalUnits
        {
            get
            {
                if (string.IsNullOrEmpty(m_originalUnits))
                {
                    m_originalUnits = string.Empty;
                }
                return m_originalUnits;
            }
            set { m_originalUnits = value; }
        }

        /// <summary>
        /// Dimension of the tag
        /// </summary>
        public string Dimension
        {
            get { return m_dimension; }
            set
            {
                m_dimension = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        /// <summary>
        /// Gets or Sets whether dimension color needs to be applied for a tag
        /// </summary>
        public bool ApplyDimensionColor
        {
            get { return m_applyDimensionColor; }
            set { m_applyDimensionColor = value; }
        }

        /// <summary>
        /// Gets dimension color style for a tag based on dimension and unit
        /// </summary>
        public Color DimensionColorStyle
        {
            get { return m_dimensionColorStyle; }
        }

        /// <summary>
        /// The I/O device and item address.
        /// </summary>
        public string IOAddress
        {
            get { return m_ioAddress; }
        }

        /// <summary>
        /// The minimum raw value of the tag.
        /// </summary>
        public double MinRaw
        {
            get { return m_minRaw; }
        }

        /// <summary>
        /// The maximum raw value of the tag.
        /// </summary>
        public double MaxRaw
        {
            get { return m_maxRaw; }
        }

        /// <summary>
        /// The minimum engineering value of the tag.
        /// </summary>
        public double MinEU
        {
            get { return m_minEU; }
            set { m_minEU = value; }
        }

        /// <summary>
        /// The maximum engineering value of the tag.
        /// </summary>
        public double MaxEU
        {
            get { return m_maxEU; }
            set { m_maxEU = value; }
        }

        /// <summary>
        /// The storage mode of the tag (as aaTag).
        /// </summary>
        public aaStorageType StorageType
        {
            get { return m_mode; }
        }

        /// <summary>
        /// The storage mode of the tag (as string).
        /// </summary>
        public string Mode
        {
            get { return s_localizer.GetString("aaTag_" + m_mode); }
        }

        /// <summary>
        /// The date the tag was created.
        /// </summary>
        public string DateCreated
        {
            get { return m_dateCreated.ToShortDateString() + " " + m_dateCreated.ToLongTimeString(); }
        }

        /// <summary>
        /// The first message of a discrete tag.
        /// </summary>
        public string Message0
        {
            get { return m_message0; }
            set { m_message0 = value; }
        }

        /// <summary>
        /// The second message of a discrete tag.
        /// </summary>
        public string Message1
        {
            get { return m_message1; }
            set { m_message1 = value; }
        }

        /// <summary>
        /// Raw storage type.
        /// </summary>
        public int RawType
        {
            get { return m_rawType; }
        }

        /// <summary>
        /// Interpolation type.
        /// </summary>
        public aaInterpolationType InterpolationType
        {
            get { return m_InterpolationType; }
        }

        /// <summary>
        /// Gets or sets source tag name
        /// </summary>
        public string SourceTag { get; set; }

        /// <summary>
        /// Gets or sets source server name
        /// </summary>
        public string SourceServer { get; set; }

        public Replication TagCategory { get; set; }

        #endregion
        #region Limits

        /// <summary>
        /// Retrieves the limits for this tag.
        /// </summary>
        /// <returns>A Hashtable containing aaTrendLimitValue's.  The Hashtable can be empty but not null.  
        /// Null would be returned if an error was encountered while retrieving the limits.</returns>
        public Hashtable GetLimits()
        {
            // Returns null when the server is not logged on or the query fails. On failure it also
            // logs off an IServerInterface server. An empty Hashtable means there are no checked
            // limits for the tag.
            if (m_server.LoggedOn)
            {
                System.Data.DataView dataview = null;
                IServerInterface svr = m_server as IServerInterface;
                try
                {
                    if (svr != null)
                    {
                        dataview = svr.CreateDataView("SELECT Name, Value FROM Limit l JOIN LimitName ln ON l.LimitNameKey=ln.LimitNameKey WHERE ContextKey=1 AND TagName=" + aaSqlTools.SingleQuote(m_name) + " AND Checked=1");
                    }
                    else
                    {
                        IServerDCM svrDCM = m_server as IServerDCM;
                        if (svrDCM != null)
                        {
                            dataview = svrDCM.GetDataSet("SELECT Name, Value FROM Limit l JOIN LimitName ln ON l.LimitNameKey=ln.LimitNameKey WHERE ContextKey=1 AND TagName=" + aaSqlTools.SingleQuote(m_name) + " AND Checked=1").Tables[0].DefaultView;
                        }
                    }
                    Hashtable limits = new Hashtable();
                    // If the server is neither interface type, dataview stays null. The foreach
                    // then throws, and the catch turns that into a null result.
                    foreach (System.Data.DataRowView row in dataview)
                    {
                        string key = row["Name"].ToString();
                        // Limit rows with the same Name overwrite each other, and the last row
                        // wins. The cast expects Value to come back as a SQL float. Other types
                        // throw and end up as a null result.
                        limits[key] = new aaTrendLimitValue(key, (double)row["Value"]);
                    }
                    return limits;
                }
                catch (Exception ex)
                {
                    Logger.LogError(m_server.Name + " logged off due to error: " + ex.ToString());
                    if (svr != null)
                        svr.LogOff();
                }
            }
            return null;
        }

        #endregion
        #region Additional Fields

        /// <summary>
        /// This function fills in additional information, such as Interpolation Type.
        /// This information is now split off mainly to provide backwards (schema) compatibility
        /// as well as to make the compatibility with older (schema) versions clearer.
        /// </summary>
        private void AdditionalFillIn()
        {
            // Only version 9 and later servers have the InterpolationType column. Older servers
            // keep the ServerDefault value that ReadFields sets.
            if (m_server.LoggedOn && m_server.IsVersion9OrHigher)
            {
                IServerInterface svr = m_server as IServerInterface;
                if (svr != null)
                {
                    lock (svr.ConnectionLock)
                    {
                        // The query already holds ConnectionLock, so the NoLock variant is used to
                        // avoid taking the lock twice.
                        System.Data.DataView dv = svr.CreateDataViewNoLock(AdditionalBasicQuery + 
                "\n    WHERE TagName = " + aaQueryBuilder.SingleQuote(m_name));
                        if (dv.Count > 0)
                            AdditionalReadFields(dv[0], 0);
                    }
                }
                else
                {
                    IServerDCM svrDCM = m_server as IServerDCM;
                    if (svrDCM != null)
                    {
                        System.Data.DataView dv = svrDCM.GetDataSet(AdditionalBasicQuery + 
                "\n    WHERE TagName = " + aaQueryBuilder.SingleQuote(m_name)).Tables[0].DefaultView;
                        if (dv.Count > 0)
                            AdditionalReadFields(dv[0], 0);
                    }
                }
            }
        }

        private static void AdditionalFillIn(IServerBase server, SortedList tags)
        {
            if (server.LoggedOn && server.IsVersion9OrHigher)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < tags.Count; i++)
                {
                    if (sb.Length > 0)
                        sb.Append(',');
                    sb.Append(aaQueryBuilder.SingleQuote(((aaTag)tags.GetByIndex(i)).Name));
                }
                IServerInterface svr = server as IServerInterface;
                if (svr != null)
                {
                    lock (svr.ConnectionLock)
                    {
                        // The name list is built from the SortedList keys. An empty list yields
                        // "IN ()", which SQL Server rejects. The caller's lock is held because the
                        // query runs on the shared connection without taking it itself.
                        foreach (System.Data.DataRowView row in 
                            svr.CreateDataViewNoLock("SELECT" + AdditionalQueryForRequest + 
                    "\n    WHERE TagName IN (" + sb + ")"))
                        {
                            // The first column is TagName, which is the SortedList key. Rows for
                            // names not in the list are skipped, so duplicate names in the result
                            // are harmless.
                            aaTag tag = (aaTag)tags[row[0]];
                            if (tag != null)
                                tag.AdditionalReadFields(row, 1);
                        }
                    }
                }
                else
                {
                    IServerDCM svrDCM = server as IServerDCM;
                    if (svrDCM != null)
                    {
                        foreach (System.Data.DataRowView row in 
                            svrDCM.GetDataSet("SELECT" + AdditionalQueryForRequest + 
                            "\n    WHERE TagName IN (" + sb + ")").Tables[0].DefaultView)
                        {
                            aaTag tag = (aaTag)tags[row[0]];
                            if (tag != null)
                                tag.AdditionalReadFields(row, 1);
                        }
                    }
                }
            }
        }
        private static void AdditionalFillIn(aaTag[] tags)
        {
            IDictionaryEnumerator it = SeparateTagsByServer(tags).GetEnumerator();
            while (it.MoveNext())
                AdditionalFillIn((IServerBase)it.Key, (SortedList)it.Value);
        }

        #endregion			
        #region Fill In

        /// <summary>
		/// Fills in the missing information that was intentionally not fetched during enumeration.
		/// </summary>
		public void FillIn()
		{
			try
			{
                // The static ServerVersion is shared by all instances, so the last tag filled
                // decides which query templates the static builders use.
                ServerVersion = this.m_server.ServerVersion;
                string query = string.Empty;
                if (this.m_server.IsVersion10Pt2OrHigher)
                {
                    query = GetBasicTagInformationQuery("WHERE Tag.TagName = " + aaQueryBuilder.SingleQuote(m_name));
                }
                else
                {
                    query = "SELECT " + BasicQuery + "WHERE Tag.TagName = " + aaQueryBuilder.SingleQuote(m_name);
                }
                IServerInterface svr = m_server as IServerInterface;
                if (svr != null)
                {
                    lock (svr.ConnectionLock)
                    {
                        DataView dv;

                        // IServerInterface2 supplies the row itself, and the built query is then
                        // used only for the trace message.
                        if (svr is IServerInterface2)
                        {
                            dv = ((IServerInterface2)svr).GetTag(m_name);
                        }
                        else
                        {

                            dv = svr.CreateDataViewNoLock(query);

                        }
                        // The type is reset before reading. If the tag is missing from the result,
                        // it stays UnknownTag, while the other fields keep their earlier values.
                        m_type = aaTagType.UnknownTag;
                        if (dv.Count > 0)
                        {
                            ReadFields(dv[0]);
                        }
                        else
                        {
                            Logger.LogTrace("UnKnown Tag found and failed to execute the query  " + query);
                        }
                    }
                }
                else
                {
                    IServerDCM svrDCM = m_server as IServerDCM;
                    if (svrDCM != null)
                    {
                        // On this path the query always runs. On servers below 10.2 it is the
                        // BasicQuery form, which has no TagName or HierarchicalName columns.
                        DataView dv = svrDCM.GetDataSet(query).Tables[0].DefaultView;
                        m_type = aaTagType.UnknownTag;
                        if (dv.Count > 0)
                            ReadFields(dv[0]);
                    }
                }
                //Fill in additional information.
                AdditionalFillIn();
			}
			catch (Exception error)
			{
				Logger.LogError("Error filling addition information of tag. " +
                    "Error: " + error.ToString());
			}
		}

		/// <summary>
		/// Fills in the missing information that was intentionally not fetched during enumeration.
		/// </summary>
		/// <param name="tags">The arraylist of tags to fill in.</param>
		/// <remarks>This API is more performant than the singleton version as it caches Tags in memory.
		/// As such, attention should be call to the memory requirement of the function
		/// (especially if the Server has a large number of tags).</remarks>
		public static void FillIn(aaTag[] tags)
		{
            // Fields are filled per server first. AdditionalFillIn then runs a second pass over
            // the whole array, which regroups the tags and reads the interpolation type.
            Hashtable tagListByServer = SeparateTagsByServer(tags);

            IDictionaryEnumerator it = tagListByServer.GetEnumerator();
            while (it.MoveNext())
            {
                FillIn((IServerBase)it.Key, (SortedList)it.Value);
            }
			//Fill in additional information.
			AdditionalFillIn(tags);
		}

        /// <summary>
        /// Transforms the tags into a Hashtable whose keys are the server the tag refer to.
        /// The value of each key is a SortedList of tags that are keyed off of tag name.
        /// </summary>
        /// <param name="tags">The list of tags to transform.</param>
        /// <returns>A Hashtable transformation of the input.</returns>
        public static Hashtable SeparateTagsByServer(aaTag[] tags)
        {
            if (tags == null)
            {
                throw new ArgumentNullException("tags");
            }
            Hashtable tagListByServer = new Hashtable();
            foreach (aaTag tag in tags)
            {
                // Tags are grouped by server reference as the Hashtable key, so one batched query
                // runs per server.
                SortedList tagListForServer = (SortedList)tagListByServer[tag.Server];
                if (tagListForServer == null)
                {
                    tagListForServer = new SortedList();
                    tagListByServer.Add(tag.Server, tagListForServer);
                }

                // SortedList.Add throws on a duplicate tag name for the same server. Per the
                // FillIn remarks, callers must remove duplicates first.
                tagListForServer.Add(tag.Name, tag);
            }
            return tagListByServer;
        }

		/// <summary>
		/// Localizes a retrieval mode string.
		/// </summary>
		/// <param name="mode">The mode to localize.</param>
		/// <returns>Returns the retrieval mode string if found.  Else, return empty string.</returns>
		public static string LocalizeRetrievalMode(aaRetrievalMode mode)
		{
			return s_localizer.GetString("aaRetrievalMode." + mode);
		}

		/// <summary>
		/// Implementation fo the FillIn functions.  The FillIn functions do not check for duplicates.  As such, it 
		/// necessary for the callers to do so right now.
		/// </summary>
		/// <param name="server">The server on which the tags are located.</param>
		/// <param name="tags">The tags to fill in.</param>
		internal static void FillIn(IServerBase server, SortedList tags)
		{
			// Exceptions are logged and swallowed, so tags not found or not read keep their
			// previous field values.
			try
			{
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < tags.Count; i++)
				{
					if (sb.Length > 0)
						sb.Append(',');
					sb.Append(aaQueryBuilder.SingleQuote(((aaTag)tags.GetByIndex(i)).Name));
				}
				IServerInterface svr = server as IServerInterface;
                String query = string.Empty;
                if ((server != null) && (server.IsVersion10Pt2OrHigher))
                {
                    // The 10.2 query reads the static ServerVersion, as in the single-tag FillIn.
                    ServerVersion = server.ServerVersion;
                    query = GetBasicTagInformationQuery("WHERE Tag.TagName IN (" + sb + ")");
                }
                else
                {
                    query = "SELECT Tag.TagName, " +
                        BasicQuery +
                        "WHERE Tag.TagName IN (" + sb + ")";
                }
                if (svr != null)
				{
					lock (svr.ConnectionLock)
					{
                        // The select puts TagName first, so row[0] keys into the SortedList.
                        // ReadFields then reads the remaining columns by name.
                        foreach (System.Data.DataRowView row in
                            svr.CreateDataViewNoLock(query))
						{
							aaTag tag = (aaTag)tags[row[0]];
							if (tag != null)
								tag.ReadFields(row);
						}
					}
				}
				else
				{
					IServerDCM svrDCM = server as IServerDCM;
					if (svrDCM != null)
					{
						foreach (System.Data.DataRowView row in svrDCM.GetDataSet(query).Tables[0].DefaultView)
						{
							aaTag tag = (aaTag)tags[row[0]];
							if (tag != null)
								tag.ReadFields(row);
						}
                    }
				}
			}
			catch (Exception error)
			{
				Logger.LogError("Error filling tag's other information. " +
                    "Error: " + error.ToString());
			}
		}

		/// <summary>
		/// Transforms an ArrayList of aaTag's into an optimized aaTag[].
		/// </summary>
		/// <param name="tags">The ArrayList of tags to transform.</param>
		/// <returns>The input transformed into a resized array.</returns>
		internal static aaTag[] ToArray(ArrayList tags)
		{
			aaTag[] list = new aaTag[tags.Count];
			tags.CopyTo(list, 0);
			return list;
		}
		#endregion
		#region Raw Reading
		/// <summary>
		/// Reads the columns of the result of a SELECT statement.
		/// </summary>
		/// <param name="row">The fetched values from the DataView.</param>
		/// <param name="index">The starting index from which to read.</param>
		/// <remarks>This method acts as a wrapper to ReadFields(DataRowView).  It is not clear as to why
		/// this wrapper is necessary.</remarks>
		public void ReadFields(DataRowView row, int index)
		{
			ReadFields(row);
		}

		/// <summary>
		/// Reads tag information that is fetched in previous queries.
		/// </summary>
		/// <param name="row">The queried tag information.</param>
		/// <remarks>row must not be null and must have a non-zero count.</remarks>
		public void ReadFields(DataRowView row)
		{
			try
			{
				// A null or empty view is only traced and leaves every field unchanged.
				if (row != null && row.DataView.Count > 0)
				{
					// Any optimization gained by moving 0D into static
					// would outweigh the readability of using a variable.
					const double d = 0.0D;
					// Servers from 10.2 on return HierarchicalName. The direct cast assumes the
					// query never returns DBNull, which the ISNULL in the select ensures.
					if (m_server.IsVersion10Pt2OrHigher)
					{
                        m_hierarachicalName = (string)row["HierarchicalName"];
					}
					// TagType arrives as int and StorageType as short, which matches the casts. A
					// different column type throws, and the catch only logs it.
					m_type = (aaTagType)(int)row["TagType"];
					m_dateCreated = (DateTime)row["DateCreated"];
					m_description = (row["Description"] is DBNull) ?
						string.Empty :
						System.Convert.ToString(row["Description"]);
					m_mode = (aaStorageType)(short)row["StorageType"];
					// Both the editable and the original units start from the queried EU. For a
					// discrete tag, EU holds the two messages joined by '|', for example "OFF|ON".
					m_units = m_originalUnits =(row["EU"] is DBNull) ?
						string.Empty :
						System.Convert.ToString(row["EU"]);
					m_minRaw = (row["AnalogMinRaw"] is DBNull) ?
						d :
						System.Convert.ToDouble(row["AnalogMinRaw"]);
					m_maxRaw = (row["AnalogMaxRaw"] is DBNull) ?
						d :
						System.Convert.ToDouble(row["AnalogMaxRaw"]);
					m_minEU = (row["AnalogMinEU"] is DBNull) ?
						d :
						System.Convert.ToDouble(row["AnalogMinEU"]);
					m_maxEU = (row["AnalogMaxEU"] is DBNull) ?
						d :
						System.Convert.ToDouble(row["AnalogMaxEU"]);
					m_ioAddress = (row["Address"] is DBNull) ?
						string.Empty :
						System.Convert.ToString(row["Address"]);
					m_message0 = (row["Msg0"] is DBNull) ?
						string.Empty :
						System.Convert.ToString(row["Msg0"]);
					m_message1 = (row["Msg1"] is DBNull) ?
						string.Empty :
						System.Convert.ToString(row["Msg1"]);
					// The select supplies 3 when AnalogTag has no row, so non-analog tags read a
					// raw type of 3.
					m_rawType = (int)row["AnalogRawType"];

                    if (this.Server is IServerInterface2)
                    {
                        m_dimension = (row["Dimension"] is DBNull) ? string.Empty : System.Convert.ToString(row["Dimension"]);
                    }
                    else
                    {
                        m_dimension = string.Empty;
                    }

                    IServerInterface svr = this.Server as IServerInterface;
                    if (svr != null)
                    {
                        // The colour depends on both the dimension and the units, so it is
                        // computed after both have been read.
                        m_dimensionColorStyle = svr.GetDimensionColor(m_dimension, m_units);
                    }
                    else
                    {
                        m_dimensionColorStyle = Color.Empty;
                    }

                    // ReadFields resets the interpolation type, so AdditionalReadFields must run
                    // after it to keep the value it reads.
                    m_InterpolationType = aaInterpolationType.ServerDefault;
                    if (this.m_server.IsVersion10Pt2OrHigher)
                    {
                       
                        // SourceTag and SourceServer are ISNULL'd to '' in every 10.2 query. An
                        // empty SourceTag therefore marks a tag that is not replicated.
                        SourceTag = (string)row["SourceTag"];
                        SourceServer = (string)row["SourceServer"];

                        if (!string.IsNullOrEmpty(SourceTag))
                        {
                            TagCategory = Replication.ReplicatedTag;
                        }
                        else 
                        {
                            TagCategory = Replication.None;
                        }
                    }
                }
                else
                {
                    Logger.LogTrace("No records to read in ReadFields of aaTag");
                }
			}
			catch (Exception ex)
			{
				Logger.LogError("Error reading fields. Error: "+ ex.ToString());
			}
		}

		internal void AdditionalReadFields(DataRowView row, int fieldIndex)
		{
			// A missing InterpolationType becomes 254 in SQL. The byte cast expects a tinyint
			// column, and the index skips TagName in batched queries.
			m_InterpolationType = (aaInterpolationType)(byte)row[fieldIndex++];
		}
		#endregion
		#region Replicated Tag Information

        /// <summary>
        /// Each read may query the server the first time. After that it returns the same cached
        /// collection.
        /// </summary>
        public Collection<ReplicationTags> ReplicationTagsList
        {
            get
            {
                GetReplicatedTagDetails();
                return m_replicationTagsList;
            }
        }

		private string m_name;
        private string m_hierarachicalName;
		private IServerBase m_server;
		private aaTagType m_type;
		private string m_description;
		private string m_alias;
		private bool m_isExpression;
		private bool m_isAliasChanged;
		private bool m_isAutoScaleCallNeeded;
		private int m_autoScaleCallCount;
		private string m_units = string.Empty;
		private string m_originalUnits = string.Empty;
		private string m_ioAddress;
		private double m_minRaw;
		private double m_maxRaw;
		private double m_minEU;
		private double m_maxEU;
		private aaStorageType m_mode;
		private DateTime m_dateCreated;
		private string m_message0;
		private string m_message1;
		private string m_dimension;
		private bool m_applyDimensionColor;
		private Color m_dimensionColorStyle;
		private int m_rawType;
		private bool m_isReplicatedDataCached;
        private aaServerType m_ServerType;
        private aaInterpolationType m_InterpolationType;
        //Replications
        Collection<ReplicationTags> m_replicationTagsList = new Collection<ReplicationTags>();


		private static aaLocalizer s_localizer = aaLocalizer.GetLocalizer("ElleLix.HistClient.CommonTypes.LocalizationDB");
		#endregion
		#region Queries


        
        /// <summary>
        /// Builds \\Computer\Application|Topic!Item. If any part is NULL the whole concatenation
        /// becomes NULL, and isnull turns it into an empty string.
        /// </summary>
        internal static readonly string IOAddressComputation = "isnull(rtrim('\\\\' + IOServer.ComputerName + '\\' + " + 
					"IOServer.ApplicationName + '|' + Topic.Name + '!' + Tag.ItemName),'')";

        public static readonly string IOAddressJoins = "LEFT JOIN IOServer " +
			"ON Tag.IOServerKey=IOServer.IOServerKey AND Tag.StorageNodeKey=IOServer.StorageNodeKey " +
            "LEFT JOIN Topic " + 
            "ON Tag.TopicKey=Topic.TopicKey AND Tag.IOServerKey=Topic.IOServerKey AND Tag.StorageNodeKey=Topic.StorageNodeKey ";

        internal static string HierachicalNameSelectQuery
        {
            get
            {
                string hierarchicalNameQuery = " ISNULL(dbo.aaAttributeData.HierarchicalAttributeName" + ",Tag.TagName" + " ) as HierarchicalName ";
                //Temporary Support 
                if (ServerVersion.Major >= 10 && ServerVersion.Major < 11)
                {
                    hierarchicalNameQuery = hierarchicalNameQuery.Replace("aaAttributeData", "#aaAttributeData");
                }
                return hierarchicalNameQuery;
            }
        }

        internal static string HierachicalNameComputation
        {
            get
            {
                string hierarchicalNameComputation = " ISNULL(dbo.aaAttributeData.HierarchicalAttributeName" + ",Tag.TagName" + " ) ";
                //Temporary Support 
                if (ServerVersion.Major >= 10 && ServerVersion.Major < 11)
                {
                    hierarchicalNameComputation = hierarchicalNameComputation.Replace("aaAttributeData", "#aaAttributeData");
                }
                return hierarchicalNameComputation;
            }
        }

        internal static string HierachicalNameJoins
        {
            get
            {
                string hierarchicalJoins = "LEFT JOIN dbo.aaAttributeData WITH (NOLOCK) on Tag.TagName = dbo.aaAttributeData.AttributeName ";
                //Temporary Support 
                if (ServerVersion.Major >= 10 && ServerVersion.Major < 11)
                {
                    hierarchicalJoins = hierarchicalJoins.Replace("aaAttributeData", "#aaAttributeData");
                }
                return hierarchicalJoins;
            }
        }
        internal const string ReplicationJoins = " LEFT JOIN ReplicationTag ON Tag.TagName=ReplicationTag.TagName ";

        /// <summary>
        /// Used for servers below 10.2. The column names produced here must match the names
        /// ReadFields reads. The EU column carries a discrete tag's two messages when there is no
        /// unit.
        /// </summary>
        public static readonly string BasicQuery = "Tag.TagType, Tag.DateCreated, ISNULL(Tag.Description, ' ') as Description, Tag.StorageType, " + 
			"EU=isnull(EngineeringUnit.Unit,CASE Tag.TagType WHEN 2 THEN isnull(Message0,'OFF') + '|' + isnull(Message1,'ON') ELSE '' END), " + 
			"AnalogMinRaw=isnull(AnalogTag.MinRaw,0), AnalogMaxRaw=isnull(AnalogTag.MaxRaw,0), AnalogMinEU=isnull(AnalogTag.MinEU,0), " +
			"AnalogMaxEU=isnull(AnalogTag.MaxEU,0), Address=" + IOAddressComputation + ", Msg0=isnull(Message0,'OFF'), " + 
			"Msg1=isnull(Message1,'ON'), AnalogRawType=isnull(AnalogTag.RawType,3) " +
			"FROM Tag " + IOAddressJoins + "LEFT JOIN AnalogTag ON Tag.TagName=AnalogTag.TagName " + 
			"LEFT JOIN EngineeringUnit ON AnalogTag.EUKey=EngineeringUnit.EUKey " + 
			"LEFT JOIN DiscreteTag ON Tag.TagName=DiscreteTag.TagName " + 
			"LEFT JOIN Message ON DiscreteTag.MessageKey=Message.MessageKey ";

		/// <summary>
		/// Tag type 7 takes its EU range and units from AnalogSummaryTag. Its message defaults are
		/// '0' and '1' rather than OFF and ON.
		/// </summary>
		public static readonly string Basic10pt2Query = "Tag.TagType, Tag.DateCreated, ISNULL(Tag.Description, ' ') as Description, Tag.StorageType, " + 
			"EU=isnull(EngineeringUnit.Unit,CASE Tag.TagType WHEN 2 THEN isnull(Message0,'OFF') + '|' + isnull(Message1,'ON') WHEN 7 THEN isnull(Message0,'0') + '|' + isnull(Message1,'1')ELSE '' END), " + 
			"AnalogMinRaw=isnull(AnalogTag.MinRaw,0), AnalogMaxRaw=isnull(AnalogTag.MaxRaw,0), " + 
			"AnalogMinEU=isnull(AnalogTag.MinEU,CASE Tag.TagType WHEN 7 THEN isnull(AnalogSummaryTag.MinEU,0) ELSE 0 END)," + 
			"AnalogMaxEU=isnull(AnalogTag.MaxEU,CASE Tag.TagType WHEN 7 THEN isnull(AnalogSummaryTag.MaxEU,0) ELSE 0 END)," + 
			"Address=" + IOAddressComputation + ", Msg0=isnull(Message0,'OFF'), " + 
			"Msg1=isnull(Message1,'ON'), AnalogRawType=isnull(AnalogTag.RawType,3), " +
            "ISNULL(SourceTag, '') AS SourceTag, ISNULL(SourceServer, '') AS SourceServer " +
			"FROM Tag " + IOAddressJoins + "LEFT JOIN AnalogSummaryTag ON Tag.TagName=AnalogSummaryTag.TagName " + 
			"LEFT JOIN AnalogTag ON Tag.TagName=AnalogTag.TagName " + 
			"LEFT JOIN EngineeringUnit ON AnalogTag.EUKey=EngineeringUnit.EUKey " +
            "or AnalogSummaryTag.EUKey=EngineeringUnit.EUKey " +
			"LEFT JOIN DiscreteTag ON Tag.TagName=DiscreteTag.TagName " + 
			"LEFT JOIN Message ON DiscreteTag.MessageKey=Message.MessageKey " +
            "LEFT JOIN ReplicationTag ON Tag.TagName=ReplicationTag.TagName ";
       
        /// <summary>
        /// Template slots: {0} is the TOP or DISTINCT TOP prefix, {1} is extra joins, {2} is the
        /// where clause and {3} is the inner order. Address, HierarchicalName, SourceTag and
        /// SourceServer are computed here so the outer templates can select them by bare name.
        /// </summary>
        private static string InnerQuery
        {
            get
            {
                return @"select {0} " +
            "Tag.TagName,Tag.Description,Tag.TagType,Tag.DateCreated,Tag.StorageType,Tag.ItemName,Tag.IOServerKey,Tag.StorageNodeKey, Tag.TopicKey, " +
            @"Address = " + IOAddressComputation + @", " +
            HierachicalNameSelectQuery + ", ISNULL(SourceTag, '') AS SourceTag, ISNULL(SourceServer, '') AS SourceServer " +
            @"FROM Tag " +
            IOAddressJoins + HierachicalNameJoins +
            " LEFT JOIN ReplicationTag ON Tag.TagName=ReplicationTag.TagName " + " {1} {2} {3}";
            }
        }
    

        private static readonly string BasicQueryWithHierarchicalName = "Select Tag.TagName, HierarchicalName, Tag.TagType, Tag.DateCreated, ISNULL(Tag.Description, ' ') as Description, Tag.StorageType, " +
            "EU = ( CASE WHEN (tld.PropertyValue) IS NULL THEN isnull(EngineeringUnit.Unit,CASE Tag.TagType WHEN 2 THEN(COALESCE (m0.PropertyValue + '|' + m1.PropertyValue, isnull(Message0, 'OFF') + '|' + isnull(Message1,'ON'))) WHEN 7 THEN isnull(Message0,'0') + '|' + isnull(Message1,'1')ELSE '' END) ELSE(tld.PropertyValue) END COLLATE DATABASE_DEFAULT), " +
            "AnalogMinRaw=isnull(AnalogTag.MinRaw,0), AnalogMaxRaw=isnull(AnalogTag.MaxRaw,0), " +
            "AnalogMinEU=isnull(AnalogTag.MinEU,CASE Tag.TagType WHEN 7 THEN isnull(AnalogSummaryTag.MinEU,0) ELSE 0 END)," +
            "AnalogMaxEU=isnull(AnalogTag.MaxEU,CASE Tag.TagType WHEN 7 THEN isnull(AnalogSummaryTag.MaxEU,0) ELSE 0 END)," +
            "Address, Msg0=COALESCE(m0.PropertyValue, isnull(Message0, 'OFF')), " +
            "Msg1=COALESCE(m1.PropertyValue, isnull(Message1, 'ON')), AnalogRawType=isnull(AnalogTag.RawType,3), SourceTag, SourceServer " +
            "FROM {0} Tag " +
            " LEFT JOIN AnalogSummaryTag ON Tag.TagName=AnalogSummaryTag.TagName " +
            "LEFT JOIN AnalogTag ON Tag.TagName=AnalogTag.TagName " +
            "LEFT JOIN EngineeringUnit ON AnalogTag.EUKey=EngineeringUnit.EUKey or AnalogSummaryTag.EUKey=EngineeringUnit.EUKey " +
            "LEFT JOIN DiscreteTag ON Tag.TagName=DiscreteTag.TagName " +
            "LEFT JOIN Message ON DiscreteTag.MessageKey=Message.MessageKey " +
            "LEFT JOIN syslanguages lg ON langid = @@LANGID " +
            "LEFT JOIN TagLocalizedPropertyInfo tld ON tld.TagName=Tag.TagName AND tld.PropertyName='EngineeringUnit' AND tld.LCID = CONVERT(int, lg.lcid) " +
            "LEFT JOIN TagLocalizedPropertyInfo m0 ON m0.TagName=Tag.TagName AND m0.PropertyName='Message0' AND m0.LCID = CONVERT(int, lg.lcid) " +
            "LEFT JOIN TagLocalizedPropertyInfo m1 ON m1.TagName= Tag.TagName AND m1.PropertyName= 'Message1' AND m1.LCID = CONVERT(int, lg.lcid) " +
            " {1}";




        private static readonly string BasicQueryWithHierarchicalName23pt0OrLower = "Select Tag.TagName, HierarchicalName, Tag.TagType, Tag.DateCreated, ISNULL(Tag.Description, ' ') as Description, Tag.StorageType, " +
            "EU=isnull(EngineeringUnit.Unit,CASE Tag.TagType WHEN 2 THEN isnull(Message0,'OFF') + '|' + isnull(Message1,'ON') WHEN 7 THEN isnull(Message0,'0') + '|' + isnull(Message1,'1')ELSE '' END), " +
            "AnalogMinRaw=isnull(AnalogTag.MinRaw,0), AnalogMaxRaw=isnull(AnalogTag.MaxRaw,0), " +
            "AnalogMinEU=isnull(AnalogTag.MinEU,CASE Tag.TagType WHEN 7 THEN isnull(AnalogSummaryTag.MinEU,0) ELSE 0 END)," +
            "AnalogMaxEU=isnull(AnalogTag.MaxEU,CASE Tag.TagType WHEN 7 THEN isnull(AnalogSummaryTag.MaxEU,0) ELSE 0 END)," +
            "Address, Msg0=isnull(Message0,'OFF'), " +
            "Msg1=isnull(Message1,'ON'), AnalogRawType=isnull(AnalogTag.RawType,3), SourceTag, SourceServer " +
            "FROM {0} Tag " +
            " LEFT JOIN AnalogSummaryTag ON Tag.TagName=AnalogSummaryTag.TagName " +
            "LEFT JOIN AnalogTag ON Tag.TagName=AnalogTag.TagName " +
            "LEFT JOIN EngineeringUnit ON AnalogTag.EUKey=EngineeringUnit.EUKey or AnalogSummaryTag.EUKey=EngineeringUnit.EUKey " +
            "LEFT JOIN DiscreteTag ON Tag.TagName=DiscreteTag.TagName " +
            "LEFT JOIN Message ON DiscreteTag.MessageKey=Message.MessageKey " +
            " {1}";
 

		public static readonly string SummaryBasicQuery = "Tag.TagType, Tag.DateCreated, ISNULL(Tag.Description, ' ') as Description, Tag.StorageType, " + 
			"EU=isnull(EngineeringUnit.Unit,CASE Tag.TagType WHEN 2 THEN isnull(Message0,'OFF') + '|' + isnull(Message1,'ON') WHEN 7 THEN isnull(Message0,'0') + '|' + isnull(Message1,'1') ELSE '' END), " + 
			"AnalogMinRaw=isnull(AnalogSummaryTag.MinRaw,0), AnalogMaxRaw=isnull(AnalogSummaryTag.MaxRaw,0), " + 
			"AnalogMinEU=isnull(AnalogSummaryTag.MinEU,0), AnalogMaxEU=isnull(AnalogSummaryTag.MaxEU,0), " + 
			"Address=" + IOAddressComputation + ", Msg0=isnull(Message0,'OFF'), Msg1=isnull(Message1,'ON'), " + 
			"AnalogRawType=isnull(AnalogTag.RawType,3), ISNULL(SourceTag, '') AS SourceTag, ISNULL(SourceServer, '') AS SourceServer " +
			"FROM Tag " + IOAddressJoins + "LEFT JOIN AnalogTag ON Tag.TagName=AnalogTag.TagName " + 
			"LEFT JOIN AnalogSummaryTag ON Tag.TagName=AnalogSummaryTag.TagName " + 
			"LEFT JOIN EngineeringUnit ON AnalogSummaryTag.EUKey=EngineeringUnit.EUKey " + 
			"LEFT JOIN DiscreteTag ON Tag.TagName=DiscreteTag.TagName "  + 
			"LEFT JOIN Message ON DiscreteTag.MessageKey=Message.MessageKey " +
            "LEFT JOIN ReplicationTag ON Tag.TagName=ReplicationTag.TagName ";

		/// <summary>
		/// Run per tag without TagName, which is why AdditionalFillIn reads from index 0.
		/// </summary>
		internal static readonly string AdditionalBasicQuery =
					"SELECT AnalogInterpolationType = isnull(InterpolationType, 254)\n" +
					"  FROM AnalogTag";
		/// <summary>
		/// Begins with a space so that it can follow "SELECT" directly. It returns TagName first
		/// for matching rows to tags, which is why reads start at index 1.
		/// </summary>
		internal static readonly string AdditionalQueryForRequest = 
					" TagName, AnalogInterpolationType = isnull(InterpolationType, 254)\n" +
					"  FROM AnalogTag";

		/// <summary>
		/// Ends with "gt.NameKey = ", so the caller must append the key value.
		/// </summary>
		internal static readonly string SummaryQuery = "JOIN TagRef " +
			"ON Tag.TagName = TagRef.TagName " +
			"JOIN PublicGroupTag gt " +
			"ON TagRef.wwDomainTagKey = gt.wwDomainTagKey " +
			"AND gt.NameKey = ";

        internal const string structureTagJoins = " JOIN StructureTag st " +
            " ON TagRef.TagName = st.TagName " +
            " JOIN StructureType stp " +
            " ON st.StructureId = stp.StructureId ";

        internal const string idForStateSummaryTags = "05A87510-0594-42CB-B7E8-6567037A8DFC";

        #endregion

        /// <summary>
        /// Builds the full tag-information query from a caller-supplied where clause, order clause
        /// and join text, which are pasted in unchanged. A noOfRowToSelect of zero or less means no
        /// limit. Callers that format with InnerQuery must leave ServerVersion set, because its
        /// hierarchical-name parts read ServerVersion.Major without a null check.
        /// </summary>
        internal static string GetBasicTagInformationQuery(string whereClause = "", string orderByClause = "", int noOfRowToSelect = 0, string summaryQueryJoinOrPublicGroupJoin = "")
        {
            string topN = string.Empty;
            string outerOrderClause = string.Empty;
            string innerOrderClause = string.Empty;
            // With a row limit, the order has to sit inside the derived table so TOP picks the
            // intended rows. Without one, ordering the outer result is enough.
            if (noOfRowToSelect > 0)
            {
                if (!string.IsNullOrWhiteSpace(summaryQueryJoinOrPublicGroupJoin))
                {
                    //Using distinct because SummaryQuery joins with multiple tables here and can produce duplicates
                    topN = "distinct top " + noOfRowToSelect.ToString();
                }
                else
                {
                    //No need to use distinct here as if something in the where claus is using state details
                    //we will join only with StateDetail tables and there would not be any duplicates because
                    //of this subquery
                    topN = "top " + noOfRowToSelect.ToString();
                }
                innerOrderClause = orderByClause;
            }
            else
            {
                outerOrderClause = orderByClause;
            }

            string finalQuery = string.Empty;
            // The query shape depends on the static ServerVersion, which only FillIn() sets. A
            // null version falls to the older template.
            if (ServerVersion != null && ServerVersion >= new Version(23, 1))
            {
               // The inner query is formatted first and wrapped in parentheses, so the outer
               // template reads it as a derived table aliased Tag. Top N, the joins, the where
               // clause and the inner order all apply inside it, and only the outer order applies
               // to the final result.
               finalQuery = string.Format(BasicQueryWithHierarchicalName, "( " + string.Format(InnerQuery, topN, summaryQueryJoinOrPublicGroupJoin, whereClause, innerOrderClause) + " )", outerOrderClause);
                Logger.LogTrace("GetBasicTagInformationQuery:" + finalQuery);
            }
            else 
            {
                finalQuery = string.Format(BasicQueryWithHierarchicalName23pt0OrLower, "( " + string.Format(InnerQuery, topN, summaryQueryJoinOrPublicGroupJoin, whereClause, innerOrderClause) + " )", outerOrderClause);
                Logger.LogTrace("GetBasicTagInformationQueryOld:" + finalQuery);
            }
            return finalQuery;
        }

        /// <summary>
        /// Returns only tag names plus the columns needed to evaluate the filter and order. Joins
        /// are added only when the clauses mention the columns that need them.
        /// </summary>
        internal static string GetCursorQuery(string whereClause = "", string orderByClause = "", string summaryQueryJoinOrPublicGroupJoin = "")
        {
            string cursorQuery = @"select Tag.TagName {0} FROM Tag {1} {2} {3} {4}";
            string joins = string.Empty;
            string selectColumns = string.Empty;

            // The where clause is matched against the exact IOAddressComputation text, so callers
            // must embed that string verbatim for the IO joins to be added. The else branch
            // repeats a condition already covered above, so it never runs.
            if (whereClause.Contains(IOAddressComputation) || orderByClause.Contains("Address"))
            {
                joins += IOAddressJoins;
                selectColumns += ", Address = " + IOAddressComputation;
            }
            else if (whereClause.Contains(IOAddressComputation))
            {
                joins += IOAddressJoins;
            }

            // Sorting by HierarchicalName needs the computed column to be selected. A where clause
            // that only filters on it needs just the join.
            if (orderByClause.Contains("HierarchicalName"))
            {
                selectColumns += ", " + HierachicalNameSelectQuery;
                joins += HierachicalNameJoins;
            }
            else if (whereClause.Contains(HierachicalNameComputation))
            {
                joins += HierachicalNameJoins;
            }

            // Replication columns live in ReplicationTag, so the join is needed whenever either
            // clause filters or sorts on them.
            if (whereClause.Contains("SourceTag") || whereClause.Contains("SourceServer") || orderByClause.Contains("SourceTag") || orderByClause.Contains("SourceServer"))
            {
                joins += ReplicationJoins;
            }

            // The sort needs these columns in the select list for ordering, so they are projected
            // only when sorted on.
            if (orderByClause.Contains("SourceTag"))
            {
                selectColumns += ", ISNULL(SourceTag, '') AS SourceTag";
            }

            if (orderByClause.Contains("SourceServer"))
            {
                selectColumns += ", ISNULL(SourceServer, '') AS SourceServer";
            }
            return string.Format(cursorQuery, selectColumns, joins, summaryQueryJoinOrPublicGroupJoin ,whereClause, orderByClause);
        }

        /// <summary>
        /// Loads the replication targets once per instance. The cached flag is set even when the
        /// server doesn't qualify, so the list is never refetched or cleared.
        /// </summary>
        private void GetReplicatedTagDetails()
        {
            if (!m_isReplicatedDataCached)
            {
                IServerInterface svr = this.Server as IServerInterface;
                if (svr != null && svr.IsVersion10Pt2OrHigher)
                {

                    DataView dataView = svr.CreateDataView(string.Concat("SELECT ReplicationTagEntity.SourceTagName, ReplicationTagEntity.DestinationTagName, ReplicationServer.ReplicationServerName from ReplicationTagEntity ",
                                                                                      "LEFT JOIN ReplicationServer ON ReplicationTagEntity.ReplicationServerKey=ReplicationServer.ReplicationServerKey ",
                                                                                                 "WHERE ReplicationTagEntity.SourceTagName IN (", aaQueryBuilder.SingleQuote(this.Name), ") order by ReplicationServer.ReplicationServerName,ReplicationTagEntity.DestinationTagName"));

                    foreach (DataRowView row in dataView)
                    {
                        ReplicationTags replicationTags = new ReplicationTags();
                        replicationTags.DestinationTagName = row[1].ToString();
                        // Rows named Local Replication are reported under this tag's own server
                        // name.
                        if (row[2].ToString().Equals("Local Replication",StringComparison.CurrentCultureIgnoreCase)) {
                            replicationTags.ReplicationServerName = this.Server.Name;
                        } else{
                            replicationTags.ReplicationServerName = row[2].ToString();
                        }
                        m_replicationTagsList.Add(replicationTags);
                    }

                }
                m_isReplicatedDataCached = true;
            }
        }

}
}
