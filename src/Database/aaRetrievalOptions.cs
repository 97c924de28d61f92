/*
 * Builds and runs the SQL that reads historical tag data, using retrieval settings fixed when the
 * object is constructed. GetProcessData calls GetProcessDataQueryString, which sorts the tags by
 * type and records unit changes in m_uomMap. It then appends one SELECT part per source, joined by
 * UNION ALL or UNION: the retrieval-mode History part, a cyclic part for moving averages, and the
 * event, summary and manual-table parts. When the query carries an @expression parameter,
 * GetProcessData runs it once per batch of expressions, merges the tables and smooths the
 * moving-average tags in place. GetProcessDataQueryString sets m_uomMap, m_AvgStartTime,
 * m_AvgRowCount and m_IsMovingAverage, so it must run before anything reads them. A static table
 * keeps a connection-error flag per server, so a run of failures logs one warning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;

using ElleLix.HistClient.Util;
using ElleLix.Diagnostics;

namespace ElleLix.HistClient.Database
{
	/// <summary>
	/// This class represents the parameters used to retrieve historical data from Galleto Historian.
	/// </summary>
	public class aaRetrievalOptions : IDisposable
	{
		//NOTE: These dataview columns are named "aaX" to avoid interfering with any existing tag columns.
		//      Some clients alias these values when creating their dataviews.  These columns should NOT be
		//		aliased by the client if they expect them to be there.
		public const string DateTimeColumn = "aaT";
		/// <summary>
		/// Every SELECT part in this class aliases its columns to these names in the same order.
		/// The parts can then be joined with UNION, and readers find one column set whatever table
		/// a row came from.
		/// </summary>
		public const string TagNameColumn = "aaN";
		public const string DoubleValueColumn = "aaDV";
		public const string StringValueColumn = "aaSV";
		public const string QualityColumn = "aaQ";			//represents OPC compatible quality: good (0xC0), uncertain (0x40), bad (0x0)
		public const string QualityDetailColumn = "aaQD";	//represents detailed quality value used in Galleto Historian 
		public const string InSQLQualityColumn = "aaIQ";	//represents detailed quality taken directly from history blocks
		/// <summary>
		/// Holds the (int) aaSource value of the part that produced the row: Extension for History
		/// parts, and EventHistory, ManualHistory or Summary for the others.
		/// </summary>
		public const string SourceColumn = "aaS";
		/// <summary>
		/// History parts copy wwParameters into this column, while the event, manual and summary
		/// parts write a fixed 1.
		/// </summary>
		public const string wwParameterColumn = "aaP";
		public const string wwUnitColumn = "aaUnit";				//represents the UnitOfMeasure, adding this an additional param to View/GetProcessData

		/// <summary>
		/// Used as SelectTop + limit + TopHistory; TopHistory starts with a space, so "SELECT TOP
		/// 50" is followed by " aaT=DateTime, ...".
		/// </summary>
		private const string SelectTop = "SELECT TOP ";
		/// <summary>
		/// Maps the raw Quality column to the OPC-style aaQ value for the manual and summary parts:
		/// 1 gives 0, 16 gives 64, 133 and 0 give 192, and any other value gives 64.
		/// </summary>
		private const string QualityConversion = "aaQ=CASE Quality WHEN 1 THEN 0 WHEN 16 THEN 64 WHEN 133 THEN 192 WHEN 0 THEN 192 ELSE 64 END";
		/// <summary>
		/// Only SummaryData uses this; it derives aaQD from Quality with the listed fixed values,
		/// and any code not listed gives 0.
		/// </summary>
		private const string QualityDetailConversion = "aaQD=CASE Quality WHEN 1 THEN 0 WHEN 16 THEN 0 WHEN 133 THEN 12583104 WHEN 0 THEN 192 ELSE 0 END";
		
		//rows were retrieved from Analog
		private static readonly string SelectHistory = "SELECT " +
			DateTimeColumn + "=DateTime, " +
			TagNameColumn + "=TagName, " +
			DoubleValueColumn + "=Value, " +
			StringValueColumn + "=CONVERT(nvarchar(512),vValue), " +
			QualityColumn + "=OPCQuality, " +
			InSQLQualityColumn + "=Quality, " +
			QualityDetailColumn + "=QualityDetail, " +
			SourceColumn + "=" + (int)aaSource.Extension + ", " +
			wwParameterColumn + "=wwParameters, " +
			wwUnitColumn + "=wwUnit \n" +
			"  FROM History\n" +
			"    WHERE ";

		//rows were retrieved from Analog, but this query was issued with a TOP directive
		//the TOP directive requires the SELECT and column names to be different 
		private static readonly string TopHistory = " " +
			DateTimeColumn + "=DateTime, " +
			TagNameColumn + "=TagName, " +
			DoubleValueColumn + "=Value, " +
			StringValueColumn + "=CONVERT(nvarchar(512),vValue), " +
			QualityColumn + "=OPCQuality, " +
			InSQLQualityColumn + "=Quality, " +
			QualityDetailColumn + "=QualityDetail, " +
			SourceColumn + "=" + (int)aaSource.Extension + ", " +
			wwParameterColumn + "=wwParameters, " +
			wwUnitColumn + "=wwUnit \n" +
			"  FROM History\n" +
			"    WHERE ";

		//rows were retrieved from Analog using certain retrieval modes
		//these modes report an extra column in the DateTime column that contains the calculated state time
		private static readonly string SelectValueStateHistory = "SELECT " +
			DateTimeColumn + "=DateTime, " +
			TagNameColumn + "=TagName, " +
			DoubleValueColumn + "=StateTime, " +
			StringValueColumn + "=CONVERT(nvarchar(512),vValue), " +
			QualityColumn + "=OPCQuality, " +
			InSQLQualityColumn + "=Quality, " +
			QualityDetailColumn + "=QualityDetail, " +
			SourceColumn + "=" + (int)aaSource.Extension + ", " +
			wwParameterColumn + "=wwParameters, " +
			wwUnitColumn + "=wwUnit \n" +
			"  FROM History\n" +
			"    WHERE ";

		//rows were retrieved from Analog using certain retrieval modes
		//these modes report an extra column in the DateTime column that contains the calculated state time
		//and the query was issued with a TOP directve
		private static readonly string TopValueStateHistory = " " +
			DateTimeColumn + "=DateTime, " +
			TagNameColumn + "=TagName, " +
			DoubleValueColumn + "=StateTime, " +
			StringValueColumn + "=CONVERT(nvarchar(512),vValue), " +
			QualityColumn + "=OPCQuality, " +
			InSQLQualityColumn + "=Quality, " +
			QualityDetailColumn + "=QualityDetail, " +
			SourceColumn + "=" + (int)aaSource.Extension + ", " +
			wwParameterColumn + "=wwParameters, " +
			wwUnitColumn + "=wwUnit \n" +
			"  FROM History\n" +
			"    WHERE ";

		/// <summary>
		/// Both History bounds use these, so the start and end instants are both included;
		/// SummaryData writes its own &gt;= and &lt; and leaves its end out.
		/// </summary>
		private static readonly string m_lowerComparison = ">=";
		private static readonly string m_upperComparison = "<=";

		#region Private Fields
		/// <summary>
		/// Decides which groups of parts are built: ManualHistoryOnly skips the History and
		/// extension parts, and ExtensionTablesOnly skips the manual tables.
		/// </summary>
		private aaRetrievalSource m_Source;
		/// <summary>
		/// Window size for moving averages; a value above 0 turns the moving-average path on, but
		/// only when there are analog tags left after the summary split.
		/// </summary>
		private int m_MovingAverageValues;

		/// <summary>
		/// Reset and possibly set on every GetProcessDataQueryString call; it decides whether the
		/// average part gets its TagName IN filter.
		/// </summary>
		private bool m_IsMovingAverage;
		/// <summary>
		/// Start time of the average part; it equals the requested start unless a moving average
		/// moves it back by whole cycles.
		/// </summary>
		private DateTime m_AvgStartTime;
		/// <summary>
		/// Cycle count sent with the average part: the plain cycle count, plus window size minus 1
		/// under a moving average.
		/// </summary>
		private int m_AvgRowCount;

		/// <summary>
		/// A value above 0 sends analog tags to SummaryData, where it must equal the
		/// SumDateDuration of the stored periodic averages, instead of to the History parts.
		/// </summary>
		private int m_SummaryFrequency;
		/// <summary>
		/// Per-tag row cap for servers below version 9; the Delta, event, manual and summary parts
		/// multiply it by their tag count.
		/// </summary>
		private int m_LegacyMaxRows;
		private aaRetrievalMode m_RetrievalMode;
		/// <summary>
		/// A row limit above 0 becomes a TOP n in every part; a resolution above 0 is sent in place
		/// of the cycle count wherever both could apply.
		/// </summary>
		private int m_iRowLimit, m_iCycleCount, m_iResolution;
		private aaInterpolationType m_InterpolationType;
		private int m_iTimeDeadband;
		private double m_dValueDeadband;
		private aaRetrievalVersion m_HistoryVersion;
		private aaTimeStampRules m_TimeStampRule;
		private aaQualityRules m_QualityRule;

		/// <summary>
		/// Only ValueStateHistory reads these two: the calculation name is always sent, and an
		/// empty state adds no vValue filter.
		/// </summary>
		private aaStateCalculation m_StateCalculation;
		private string m_State;

		const int nMaxExpressionLength = 500;
		/// <summary>
		/// Appended as a wwFilter clause unless it is null, empty or "NoFilter" in any case; the
		/// first constructor leaves it null.
		/// </summary>
		private string m_AnalogFilter;
		private bool m_PhantomFilter;
		#endregion
		/// <summary>
		/// Row limit for the retrieval.  This property controls the maximum number 
		/// of rows to be returned.
		/// </summary>
		public int RowLimit
		{
			get
			{
				return m_iRowLimit;
			}
		}

		/// <summary>
		/// RetrievalMode used for this set of options.
		/// </summary>
		public aaRetrievalMode RetrievalMode
		{
			get
			{
				return m_RetrievalMode;
			}
		}

		/// <summary>
		/// HistoryVersion used for this set of options.
		/// </summary>
		public aaRetrievalVersion HistoryVersion
		{
			get
			{
				return m_HistoryVersion;
			}
		}

		/// <summary>
		/// CycleCount used for this set of options.
		/// </summary>
		public int CycleCount
		{
			get 
			{
				return m_iCycleCount;
			}
		}

		/// <summary>
		/// Resolution used for this set of options.
		/// </summary>
		public int Resolution
		{
			get 
			{
				return m_iResolution;
			}
		}

		/// <summary>
		/// TimeDeadband used for this set of options.
		/// </summary>
		public int TimeDeadband
		{
			get 
			{
				return m_iTimeDeadband;
			}
		}

		/// <summary>
		/// ValueDeadband used for this set of options.
		/// </summary>
		public double ValueDeadband
		{
			get 
			{
				return m_dValueDeadband;
			}
		}

		/// <summary>
		/// Window size given at construction, unchanged by query building.
		/// </summary>
		public int MovingAverageValues
		{
			get
			{
				return m_MovingAverageValues;
			}
		}

        /// <summary>
        /// Meaningful only after GetProcessDataQueryString has run; before that it holds
        /// default(DateTime).
        /// </summary>
        public DateTime MovingAvgStartTime
        {
            get
            {
                return m_AvgStartTime;
            }
        }

        /// <summary>
        /// Set by GetProcessDataQueryString; for a window of 5 and a cycle count of 100 it reads
        /// 104.
        /// </summary>
        public int MovingAvgRowCount
        {
            get
            {
                return m_AvgRowCount;
            }
        }

        /// <summary>
        /// Returns the same dictionary the class fills, so its contents change whenever
        /// GetProcessDataQueryString rebuilds it.
        /// </summary>
        public Dictionary<string, string> UomMap
        {
            get
            {
                return m_uomMap;
            }
        }

        /// <summary>
        /// Tag name to target unit, filled only for non-expression tags whose Units differ from
        /// OriginalUnits; GetProcessData reads it to choose a UOM(...) expression per tag.
        /// </summary>
        private Dictionary<string, string> m_uomMap = new Dictionary<string, string>();
		/// <summary>
		/// Contructs a new aaRetrievalOptions.  
		/// </summary>
		/// <param name="retrievalMode">retrievalMode to be used.</param>
		/// <param name="rowLimit">Row Limit Per Tag.  Limits the number of rows to be returned per tag.  For no limit, specify 0.</param>
		/// <param name="cycleCount">If retrieval mode is cyclic, you must provide a non-zero cycle count.  
		/// Specifies the number of rows to return</param>
		/// <param name="resolution">Resolution.  Specifies the time interval between cycles</param>
		/// <param name="interpolationType">Special options to control the type of interpolation used during the retrieval.
		/// For no preference, specify aaInterpolationType.DefaultInterpolationType, which will cause that server to interpolate
		/// in its default mode.
		/// </param>
		/// <param name="timeDeadBand">Time should be presented in seconds.  For no dead band, specify 0.</param>
		/// <param name="valueDeadBand">Difference between two successive tag values must be greater than this deadband in order to make a sample
		/// For no dead band, specify 0.0.
		/// </param>
		/// <param name="version">Historical data version to retrieve.</param>
		/// <param name="timestampRule">Timestamp rule to use in retrieving the data</param>
		/// <param name="qualityRule">Qualiy rule to use in retrieving the data</param>
		/// <param name="stateCalculation">State calculation to use when the retieval mode is ValueStateCalculation.</param>
		/// <param name="state">The state to search for when the retrieval mode is ValueStateCalculation.</param>
		/// <param name="summaryFrequency">Number of milliseconds to use as the cycle for OPCSummary.</param>
		/// <param name="movingAverageValues">Will always retrieve the specified number of samples ahead in time for the average to be
		/// calculated. Dataview will also be further processed to compute the specified number of moving average samples.
		/// The row count that was specified will be the computed number of moving average samples. 
		/// Therefore, total rows retrieved from the database is moving avg sample count + specified MA value.</param>
		/// <param name="legacyMaxRows">The maximum number of rows per tag that the server should return, used in the case where the server does not support
		/// the OPCHDA_MAXRETURNVALUES option directly.</param>
		public aaRetrievalOptions(aaRetrievalSource source, 
			aaRetrievalMode retrievalMode, int rowLimit, int cycleCount, int resolution,
			aaInterpolationType interpolationType, int timeDeadBand, double valueDeadBand, aaRetrievalVersion version,
			aaTimeStampRules timestampRule, aaQualityRules qualityRule,
			aaStateCalculation stateCalculation, string state,
			int summaryFrequency, int movingAverageValues, int legacyMaxRows) 
		{
				// Values are stored as given, with no checks; m_AnalogFilter stays null, so no
				// wwFilter clause is ever added, and m_PhantomFilter stays false.
				m_Source = source;
				m_RetrievalMode = retrievalMode;
				m_iRowLimit = rowLimit;
				m_iCycleCount = cycleCount;
				m_iResolution = resolution;
				m_InterpolationType = interpolationType;
				m_iTimeDeadband = timeDeadBand;
				m_dValueDeadband = valueDeadBand;
				m_HistoryVersion = version;
				m_TimeStampRule = timestampRule;
				m_QualityRule = qualityRule;
				m_StateCalculation = stateCalculation;
				m_State = state;
				m_SummaryFrequency = summaryFrequency;
				m_MovingAverageValues = movingAverageValues;
				m_LegacyMaxRows = legacyMaxRows;
		}

        public aaRetrievalOptions(aaRetrievalSource source,
			aaRetrievalMode retrievalMode, int rowLimit, int cycleCount, int resolution,
			aaInterpolationType interpolationType, int timeDeadBand, double valueDeadBand, aaRetrievalVersion version,
			aaTimeStampRules timestampRule, aaQualityRules qualityRule,
			aaStateCalculation stateCalculation, string state, string analogFilter, bool phantomFilter,
			int summaryFrequency, int movingAverageValues, int legacyMaxRows)
        {
            // Same as the other constructor, and it also stores the analog filter and the phantom
            // flag.
            m_Source = source;
            m_RetrievalMode = retrievalMode;
            m_iRowLimit = rowLimit;
            m_iCycleCount = cycleCount;
            m_iResolution = resolution;
            m_InterpolationType = interpolationType;
            m_iTimeDeadband = timeDeadBand;
            m_dValueDeadband = valueDeadBand;
            m_HistoryVersion = version;
            m_TimeStampRule = timestampRule;
            m_QualityRule = qualityRule;
            m_StateCalculation = stateCalculation;
            m_State = state;
            m_SummaryFrequency = summaryFrequency;
            m_MovingAverageValues = movingAverageValues;
            m_LegacyMaxRows = legacyMaxRows;
            m_AnalogFilter = analogFilter;
            m_PhantomFilter = phantomFilter;
        }

		#region IDisposable Members

		/// <summary>
		/// Empty: the object holds no connections or readers of its own, so disposing it releases
		/// nothing.
		/// </summary>
		void IDisposable.Dispose()
		{
		}

		#endregion
		
		/// <summary>
		/// Server name to bool, shared by all instances; it is created on first use by either
		/// static helper, and true means the last failure has already been logged.
		/// </summary>
		static Hashtable HaveConnectionError;
		/// <summary>
		/// Returns the merged DataView, or null when no view was produced or the call failed. Null
		/// arguments throw. Exceptions raised while the query string is built, outside the try,
		/// reach the caller.
		/// </summary>
		public DataView GetProcessData(IServerInterface server, ArrayList tags, DateTime startTime, DateTime endTime)
		{
			if(server == null)
				throw new ArgumentNullException("server");
			if(tags == null)
				throw new ArgumentNullException("tags");

			DataView view = null;

			ArrayList average;
            // Passing a list makes the builder add an @expression parameter instead of an inline
            // wwExpression clause; that lets the expressions be split into batches below.
            List<SqlParameter> param = new List<SqlParameter>();
            string query = GetProcessDataQueryString(server, tags, startTime, endTime, out average, param);
			try
			{
                // The builder adds a parameter only on the version 23+ expression path, and then
                // exactly one, @expression, which param[0] refers to.
                if(param.Count > 0)
                {
                    string tag;
                    string unit;
                    string mergedExpressions = "";
                    string expression;
                    List<string> expressions = new List<string>();

                    DataView dataview = null;
					// Each tag yields one "...;" expression in the same three shapes
					// PrepareExpressionQuery and PrepareExpressionTagAlias write.
					foreach(aaTag t in tags)
					{
						// unit conversion, as PrepareExpressionQuery writes it, else tag aliasing
                        if(m_uomMap.TryGetValue(t.Name, out unit))
                        {
                            // For tag T1 mapped to degC this gives "UOM([T1],[degC]) as [T1];".
                            expression = String.Format(CultureInfo.InvariantCulture, "UOM([{0}],[{1}]) as [{0}];", t.Name, unit);
                        }
                        else if(t.Alias == null)
						{
                            tag = t.Name;
							expression = String.Format(CultureInfo.InvariantCulture,"[{0}] as [{1}];",t.Name,tag);
						}
						else
						{
							tag = t.Alias;
							// An alias means the name may be an expression, so it is wrapped in
							// parentheses, as in "(T1+T2) as [Sum];".
							expression = String.Format(CultureInfo.InvariantCulture, "({0}) as [{1}];", t.Name, tag);
						}

                        if (expression.Length > nMaxExpressionLength)
                        {
                            // expression too long, tag is skipped
                        }
                        else if ((mergedExpressions + expression).Length > nMaxExpressionLength)
                        {
                            // Adding this expression would pass 500 characters, so the current
                            // batch is closed and a new one starts with it. For example, a
                            // 480-character batch plus a 30-character expression makes 510, so the
                            // 480 go out alone and the 30 start the next batch. The batch is never
                            // empty here, because a single expression over 500 was already
                            // skipped.
                            expressions.Add(mergedExpressions);
                            mergedExpressions = expression;
                        }
                        else
                        {
                            mergedExpressions += expression;
                        }
					}
                    // Sends the last, partly filled batch; it is empty only when every tag was
                    // skipped.
                    if (!String.IsNullOrEmpty(mergedExpressions))
                    {
                        expressions.Add(mergedExpressions);
                    }
                    
                    foreach(string e in expressions)
                    {
                        // The same query text runs once per batch, and only the parameter value
                        // changes between calls.
                        param[0].Value = e; // update the expression query (@expression) with the new list
                        dataview = server.CreateDataViewForWorker(query, param);

                        // The first result becomes the returned view; the rows of every later
                        // batch are merged into its table, and a null later result is ignored.
                        if (view == null)
                        {
                            view = dataview;
                        }
                        else if (view.Table != null && dataview != null)
                        {
                            view.Table.Merge(dataview.Table);
                        }
                    }
					
				}
				else
				{
					// No parameter: the whole query, including any inline wwExpression clause,
					// runs in one call.
					view = server.CreateDataViewForWorker(query,param);
				}
                // Success clears the flag, so the next failure on this server is logged again.
                HandleConnectionState(server.Name, false);
                // average holds the analog tags that went through the moving-average part; in
                // every other case it is an empty list, and no smoothing runs.
                if (average.Count > 0)
                {
                    ComputeMovingAverages(view, average);
                }
			}
				catch(System.ApplicationException AppExp)
			{
				// Application exceptions are logged every time and leave the connection flag as it
				// is.
				Logger.LogWarning("Unable to create dataview: " + AppExp.Message);
			}
			catch(System.Exception Exp) //create generic catch to avoid .NET remoting serialization issues
			{
                // Other exceptions are logged only while the flag is false, then the flag is set.
                // Repeated failures against one server write one warning until a success clears
                // it.
                if(!ReadConnectionState(server.Name))
                {
                    Logger.LogWarning("Error creating dataview: " + Exp.ToString());
                    HandleConnectionState(server.Name, true);
                }
                
			}
		
			return view;
	
		}
		/// <summary>
		/// Creates the shared table on first use, then sets or overwrites the flag for the server
		/// name.
		/// </summary>
		public static void HandleConnectionState(string server, bool state)
		{
			if(HaveConnectionError == null)
				HaveConnectionError = new Hashtable();

			if(HaveConnectionError.Contains(server))
				HaveConnectionError[server] = state;
			else
				HaveConnectionError.Add(server, state);
            
		}
		/// <summary>
		/// Returns false for a server that has never been recorded, so its first failure is logged.
		/// </summary>
		public static bool ReadConnectionState(string server)
		{
			bool state = false;
			if(HaveConnectionError == null)
				HaveConnectionError = new Hashtable();

			if(HaveConnectionError.Contains(server))
				state = (bool)HaveConnectionError[server];
            
            return state;
		}

		/// <summary>
		/// Returns the full SQL text and sets the instance fields GetProcessData and the properties
		/// read later. average receives the tags to smooth. A null param writes the expression list
		/// inline, so the text can be used without parameters.
		/// </summary>
		public string GetProcessDataQueryString(IServerBase server, 
			ArrayList tags, 
			DateTime startTime, 
			DateTime endTime,
			out ArrayList average, List<SqlParameter> param = null)
		{
			if(tags == null)
				throw new ArgumentNullException("tags");
			
            // One list per tag type; events and summary tags take separate paths below, and manual
            // tables are queried per list.
            ArrayList analog = new ArrayList();
			ArrayList discrete = new ArrayList();
			ArrayList str = new ArrayList();
			ArrayList events = new ArrayList();
			ArrayList summary = new ArrayList();
            
            //build the UOM mapping
            m_uomMap.Clear();
            // True when any tag is an expression. Then BestFit writes its part even with no plain
            // tags, and the manual tables are skipped with a warning.
            bool bIsExpression = false;
			foreach(aaTag tag in tags)
            {
                if (tag.IsExpression)
                {
                    bIsExpression = true;
                }
                
                // Only the first tag of a given name records a unit change. Expression tags may
                // not change units, so their Units is put back to OriginalUnits and nothing is
                // mapped.
                if (!String.Equals(tag.Units, tag.OriginalUnits, StringComparison.Ordinal) && !m_uomMap.ContainsKey(tag.Name))
                {
                    if (!tag.IsExpression)
                    {
                        m_uomMap.Add(tag.Name, tag.Units);
                    }
                    else
                    {
                        //re-set back to original unit, log(!) and continue
                        tag.Units = tag.OriginalUnits;
                        Logger.LogWarning("UOM change is not allowed for Expressions");
                    }
                }

				// Tags of any other type are logged at trace level and appear in no part of the
				// query.
				switch(tag.TypeAsTagType)
				{
					case aaTagType.Analog:
                        analog.Add(tag);
						break;
					case aaTagType.Discrete:
						discrete.Add(tag);
						break;
					case aaTagType.String:
						str.Add(tag);
						break;
					case aaTagType.Event:
						events.Add(tag);
						break;
					case aaTagType.Summary:
						summary.Add(tag);
						break;
					default:
						Logger.LogTrace("Unsupported tag type" + tag.TypeAsTagType.ToString());
						break;
				}
			}
			// boundaries stays empty; assigning it to analog takes the analog tags out of every
			// later part, and leaving average on it means no smoothing.
			ArrayList boundaries = new ArrayList();
			StringBuilder sb = new StringBuilder();
			ArrayList timeRanges = null;
			// Defaults for the average part, so that without a moving average it would use the
			// plain start and cycle count; it is then empty and writes nothing.
			m_AvgStartTime = startTime;
			m_IsMovingAverage = false;
			m_AvgRowCount = m_iCycleCount;
			average = boundaries;
			// With a summary frequency, the analog tags are read from the summary tables only.
			// Clearing analog also keeps them out of the moving average and the manual analog
			// table.
			if(m_SummaryFrequency > 0)
			{
				SummaryData(sb, 
					startTime, 
					endTime, 
					analog, 
					ref timeRanges,
					server);
                analog = boundaries;
			}
			if(m_MovingAverageValues > 0 && analog.Count > 0)
			{
				m_IsMovingAverage = true;
				int numMovingAvgSamples = m_MovingAverageValues - 1; // dataview has extra values
				// A window of N values needs N-1 extra rows before the first output row, so those
				// rows are added to the cycle count.
				m_AvgRowCount = m_iCycleCount + numMovingAvgSamples;

				TimeSpan t = endTime - startTime;
                // Negative, so the start moves backwards by numMovingAvgSamples cycle lengths. A
                // resolution gives the cycle length itself, as it takes priority over the count.
                double milliseconds = -(m_iResolution > 0 ? m_iResolution : t.TotalMilliseconds/m_iCycleCount)*numMovingAvgSamples;
				// Example: window 5, cycle count 100, one hour, no resolution. The shift is 4
				// samples, the row count 104, the cycle length 3,600,000/100 = 36,000 ms, and the
				// offset -144,000 ms, so the average part starts 144 s earlier. With no resolution
				// the division needs a non-zero cycle count.
				m_AvgStartTime = startTime.AddMilliseconds(milliseconds);

				// Analog tags now go only through the cyclic average part below, not through the
				// chosen retrieval mode.
				average = analog;
                analog = boundaries;
			}

			// all retrieval sources except manual history only
			if(aaRetrievalSource.ManualHistoryOnly != m_Source)
			{
				// Collects the quoted names of analog, discrete, string and summary tags; events
				// are handled separately. tagCount feeds only the legacy row cap in DeltaHistory.
				StringBuilder inList = new StringBuilder();
				int tagCount = 0;
				aaSqlTools.AppendTags(inList, analog);
				tagCount += analog.Count;
				aaSqlTools.AppendTags(inList, discrete);
				tagCount += discrete.Count;
				aaSqlTools.AppendTags(inList, str);
				tagCount += str.Count;
				aaSqlTools.AppendTags(inList, summary);
				tagCount += summary.Count;
				
                // Each mode helper writes one History part, or nothing when inList is empty.
                // ValueState and RoundTrip share a helper, and any other mode value is built as
                // Delta.
                switch(m_RetrievalMode)
				{
					case aaRetrievalMode.Cyclic:
						CyclicHistory(sb, startTime, endTime, m_iCycleCount, inList, server);
						break;
					case aaRetrievalMode.Delta:
						DeltaHistory(sb, startTime, endTime, inList, tagCount, server);
						break;
					case aaRetrievalMode.Full:
						FullHistory(sb, startTime, endTime, inList);
						break;
					case aaRetrievalMode.Interpolated:
						InterpolatedHistory(sb, startTime, endTime, inList);
						break;
					case aaRetrievalMode.BestFit:
                        BestFitHistory(sb, startTime, endTime, inList, bIsExpression);
						break;
					case aaRetrievalMode.Average:
						AverageHistory(sb, startTime, endTime, inList);
						break;
					case aaRetrievalMode.Min:
						MinHistory(sb, startTime, endTime, inList);
						break;
					case aaRetrievalMode.Max:
						MaxHistory(sb, startTime, endTime, inList);
						break;
					case aaRetrievalMode.Integral:
						IntegralHistory(sb, startTime, endTime, inList);
						break;
					case aaRetrievalMode.Slope:
						SlopeHistory(sb, startTime, endTime, inList);
						break;
					case aaRetrievalMode.Counter:
						CounterHistory(sb, startTime, endTime, inList);
						break;
					case aaRetrievalMode.ValueState:
					case aaRetrievalMode.RoundTrip:
						ValueStateHistory(sb, startTime, endTime, inList);
						break;
					default:
						DeltaHistory(sb, startTime, endTime, inList, tagCount, server);
						break;
				}
			
                //append a filter clause if it exists
                if(!String.IsNullOrEmpty(m_AnalogFilter) && !String.Equals(m_AnalogFilter, "NoFilter", StringComparison.OrdinalIgnoreCase))
                {
                    // Attached right after the mode part, so it applies to that History part and
                    // not to parts appended later.
                    aaSqlTools.AppendClause(sb, "wwFilter", m_AnalogFilter);
                }
            
            
                // Servers from version 20.1 up can take units and expressions in a wwExpression
                // clause. In this branch the tag filter depends on the version and the mode.
                if(server.IsVersion20Major1MinorOrHigher && (m_uomMap.Count > 0 || bIsExpression))
                {
                    //we generate uom and expression into the "History" statement
                    //do not decrease any of the analog tags in the following filters
                    if (server.IsVersion23OrHigher)
                    {
                        // avoid using expressions whenever possible (defect 8030)
                        if (m_RetrievalMode == aaRetrievalMode.BestFit ||
                            m_RetrievalMode == aaRetrievalMode.Delta ||
                            m_RetrievalMode == aaRetrievalMode.Full ||
                            m_RetrievalMode == aaRetrievalMode.None)
                        {
                            // The expression list names every tag, so no TagName IN filter is
                            // added in this branch.
                            StringBuilder expSB = PrepareExpressionQuery(server, tags);
                            if (param != null) // new query
                            {
                                sb.Append(" AND wwExpression= @expression");
                                // The initial value is the full list; GetProcessData replaces it
                                // with each batch before running the query.
                                param.Add(new SqlParameter("@expression", expSB.ToString()));
                            }
                            else
                            {
                                // Inline form: "UOM([T1],[degC]) as [T1];[T2] as [T2];" is sent
                                // without its final semicolon.
                                aaSqlTools.AppendClause(sb, "wwExpression", expSB.ToString(0, expSB.Length - 1)); // remove the last semicolon
                            }
                        }
                        else
                        {
                            // Other modes on version 23+ get only the plain tag filter, and no
                            // unit or expression clause is sent.
                            sb.Append(" AND TagName IN(").Append(inList).Append(") ");
                        }
                    }
                    else
                    {
                        sb.Append(" AND TagName IN(").Append(inList).Append(") ");

                        // Servers below 23 take one UOM clause with every pair; for T1→degC and
                        // T2→bar it becomes "UOM([T1],[degC];[T2],[bar])".
                        StringBuilder expSB = new StringBuilder();
                        expSB.Append("UOM(");
                        foreach(KeyValuePair<string,string> pair in m_uomMap)
                        {
                            expSB.Append(String.Format(CultureInfo.InvariantCulture,"[{0}],[{1}];",pair.Key, pair.Value));
                        }
                        // Turns the last semicolon into the closing bracket. If only expressions
                        // are present there is no unit to convert, and the clause is left out.
                        if (m_uomMap.Count > 0)
                        {
                            expSB[expSB.Length - 1] = ')';

                            aaSqlTools.AppendClause(sb, "wwExpression", expSB.ToString());
                        }
                    }
                }
                else if(inList.Length >0)
                {
					// Only appended when a History SELECT was written, so an empty batch never
					// starts with AND and a summary part gets no empty list.
					sb.Append(" AND TagName IN(").Append(inList).Append(") ");
                }
					
				// average series, if any
				inList.Length = 0;
				// Writes the cyclic average part from the shifted start with the extended row
				// count. When average is empty, CyclicHistory returns without writing.
				aaSqlTools.AppendTags(inList, average);
				CyclicHistory(sb, 
					m_AvgStartTime,
					endTime, 
					m_AvgRowCount, 
					inList,
					server);
				// CyclicHistory writes no tag filter itself, so the moving-average tags are
				// restricted here; the flag is set only when average has tags, so inList is not
				// empty.
				if(m_IsMovingAverage && sb.Length > 0)
				{
					sb.Append(" AND TagName IN(").Append(inList).Append(") ");
				}
			}

			// event always comes from extension table
			EventHistory(sb, startTime, endTime, events, ref timeRanges, server);

			// manual history always off of extension tables
			bool bOrderBy = false;
			// Manual tables are read unless only extension tables are wanted. Expression tags
			// cannot be answered there, so the whole manual group is skipped with a warning.
			if(aaRetrievalSource.ExtensionTablesOnly != m_Source)
			{
				if(bIsExpression)
				{
					Logger.LogWarning("Trend with Expressions ONLY works with 'Extension tables' as retrieval option. Try switching to this option and reload trend");
				}
				else
				{
					// The plain ranges are shared with the event and summary parts. The average
					// part gets its own list, because it starts at m_AvgStartTime.
					ManualHistory(sb, startTime, endTime, "ManualAnalogHistory", 
                        analog, false, ref timeRanges, ref bOrderBy, server);
                    ArrayList timeRanges2 = null;
					ManualHistory(sb, m_AvgStartTime, endTime, "ManualAnalogHistory",
						average, false, ref timeRanges2, ref bOrderBy, server);
					ManualHistory(sb, startTime, endTime, "ManualDiscreteHistory",
						discrete, false, ref timeRanges, ref bOrderBy, server);
					ManualHistory(sb, startTime, endTime, "ManualStringHistory",
						str, true, ref timeRanges, ref bOrderBy, server);

				}
			}

			// Added once, at the end, so it orders the whole UNION result. It is added only when a
			// manual part was written.
			if(bOrderBy)
				sb.Append(" ORDER BY ").Append(DateTimeColumn);

			// Can be empty when no tag produced any part; GetProcessData then passes empty text to
			// the server.
			return sb.ToString();

		}

        /// <summary>
        /// On version 23+, writes one "UOM([name],[unit]) as [name];" per mapped tag, then alias
        /// entries for every other tag. The older form is one UOM( ) list with the pairs separated
        /// by semicolons.
        /// </summary>
        private StringBuilder PrepareExpressionQuery(IServerBase server, ArrayList tags)
        {
            StringBuilder expSB = new StringBuilder();

            if (server.IsVersion23OrHigher)
            {
                foreach (KeyValuePair<string, string> pair in m_uomMap)
                {
                    // For T1→degC this appends "UOM([T1],[degC]) as [T1];".
                    expSB.Append("UOM(").Append('[').Append(pair.Key).Append("],[").Append(pair.Value).Append("]) as ")
                        .Append('[').Append(pair.Key).Append(']').Append(';');
                }

                // update alias
                expSB.Append(PrepareExpressionTagAlias(m_uomMap, tags));
            }
            else
            {
                expSB.Append("UOM(");
                foreach (KeyValuePair<string, string> pair in m_uomMap)
                {
                    expSB.Append("[").Append(pair.Key).Append("],[").Append(pair.Value).Append("];");
                }
                expSB.Remove(expSB.Length - 1, 1);
                expSB.Append(");");
            }

            return expSB;
        }

        /// <summary>
        /// Writes entries only for tags with no unit change, so each tag appears once in the final
        /// list. An alias gives "(name) as [alias];", and no alias gives "[T2] as [T2];".
        /// </summary>
        private string PrepareExpressionTagAlias(Dictionary<string, string> uomMap, ArrayList tags)
        {
            string exp = string.Empty;
            foreach (aaTag tag in tags)
            {
                if (!uomMap.ContainsKey(tag.Name))
                {
                    if (!String.IsNullOrEmpty(tag.Alias))
                    {
                        exp += "(" + tag.Name + ") as [" + tag.Alias + "];";
                    }
                    else
                    {
                        exp += "[" + tag.Name + "] as [" + tag.Name +"];";
                    }
                }
            }

            return exp;
        }
		/// <summary>
		/// Used both for Cyclic mode and for the moving-average part. The count comes in as a
		/// parameter so the average part can pass m_AvgRowCount.
		/// </summary>
		private void CyclicHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			int cycleCount,
			StringBuilder inList,
			IServerBase server)
		{
			// Returning before anything is appended keeps sb free of a dangling UNION ALL, and
			// callers rely on an empty inList writing no part.
			if(inList.Length == 0)
				return;
            bool supportTimeStampRule = server.IsVersion9OrHigher;

            if (sb.Length > 0)
                sb.Append(" UNION ALL ");

			// TOP needs its own column list, with the same columns as SelectHistory.
			if(m_iRowLimit > 0)
				sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopHistory);
			else 
				sb.Append(SelectHistory);

			// Produces " DateTime>='start' AND DateTime<='end'" straight after the WHERE that ends
			// the column list.
			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			// The mode name is always Cyclic, even for the average part, whatever mode was chosen.
			aaSqlTools.AppendClause(sb, "wwRetrievalMode", aaRetrievalMode.Cyclic.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());

			// Resolution wins. Servers from version 9 take the count as wwCycleCount, and older
			// ones as wwRowCount.
			if(m_iResolution > 0)
				aaSqlTools.AppendClause(sb, "wwResolution", m_iResolution);
            else if (supportTimeStampRule)
                aaSqlTools.AppendClause(sb, "wwCycleCount", cycleCount);
            else
                aaSqlTools.AppendClause(sb, "wwRowCount", cycleCount);

            // Timestamp rules are sent only to version 9+ servers, and only when a rule other than
            // ServerDefault was chosen.
            if (supportTimeStampRule && m_TimeStampRule != aaTimeStampRules.ServerDefault)
                    aaSqlTools.AppendClause(sb, "wwTimeStampRule", m_TimeStampRule.ToString());
            if (m_QualityRule != aaQualityRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            // Every History part asks for UTC times, while the event, manual and summary parts
            // convert their dates through UtcDateTimeColumn.
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Delta sends no resolution or cycle count. Servers below version 9 get a total row cap
		/// instead, for example a legacy cap of 1000 with 3 tags gives wwRowCount 3000.
		/// </summary>
		private void DeltaHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			StringBuilder inList,
			int tagCount,
			IServerBase server)
		{
			if(inList.Length == 0)
				return;
            bool supportTimeStampRule = server.IsVersion9OrHigher;

            if (sb.Length > 0)
                sb.Append(" UNION ALL ");

			if(m_iRowLimit > 0)
                sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopHistory);
            else
			    sb.Append(SelectHistory);

			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			aaSqlTools.AppendClause(sb, "wwRetrievalMode", aaRetrievalMode.Delta.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());
			// server is not responsible for enforcing max rows for a tag
			if(!supportTimeStampRule)
                aaSqlTools.AppendClause(sb, "wwRowCount", m_LegacyMaxRows * tagCount);
			// only applicable to delta retrieval

			if(m_iTimeDeadband > 0)
				aaSqlTools.AppendClause(sb, "wwTimeDeadband", m_iTimeDeadband );
			// Deadbands are sent only when positive, so 0 and 0.0 mean none.
			if(m_dValueDeadband > 0.0)
                aaSqlTools.AppendClause(sb, "wwValueDeadband", m_dValueDeadband );

			if(m_QualityRule != aaQualityRules.ServerDefault)
				aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Full retrieval sends only the mode, version, optional quality rule and time zone: no
		/// sampling, deadband or timestamp options.
		/// </summary>
		private void FullHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			StringBuilder inList)
		{
			if(inList.Length == 0)
				return;

			if(sb.Length > 0)
				sb.Append(" UNION ALL ");

            if(m_iRowLimit > 0)
                sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopHistory);
            else
			    sb.Append(SelectHistory);

			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			aaSqlTools.AppendClause(sb, "wwRetrievalMode", aaRetrievalMode.Full.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());
			if(m_QualityRule != aaQualityRules.ServerDefault)
				aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Sends the resolution or cycle count, and the interpolation type and timestamp rule when
		/// they differ from ServerDefault. Unlike the cyclic part, the timestamp rule here does not
		/// depend on the server version.
		/// </summary>
		private void InterpolatedHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			StringBuilder inList)
		{
			if(inList.Length == 0)
				return;
			
			if(sb.Length > 0)
				sb.Append(" UNION ALL ");

			if(m_iRowLimit > 0)
				sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopHistory);
            else			
			    sb.Append(SelectHistory);

			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			aaSqlTools.AppendClause(sb, "wwRetrievalMode", aaRetrievalMode.Interpolated.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());
			
			if(m_iResolution > 0)
				aaSqlTools.AppendClause(sb, "wwResolution", m_iResolution );
			else
                aaSqlTools.AppendClause(sb, "wwCycleCount", m_iCycleCount );
			if(m_InterpolationType != aaInterpolationType.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwInterpolationType", m_InterpolationType.ToString());
			if(m_TimeStampRule != aaTimeStampRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwTimeStampRule", m_TimeStampRule.ToString());

			if(m_QualityRule != aaQualityRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Unlike the other modes, it writes a part with an empty tag list when expressions exist,
		/// because the wwExpression clause then names the tags. It sends no timestamp rule.
		/// </summary>
		private void BestFitHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			StringBuilder inList, bool bIsExpression)
		{
			// The skip needs both conditions; an expression-only request still gets its BestFit
			// SELECT.
			if (inList.Length == 0 && !bIsExpression)
				return;
			
			if(sb.Length > 0)
				sb.Append(" UNION ALL ");

			if(m_iRowLimit > 0)
                sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopHistory);
            else
			    sb.Append(SelectHistory);

			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			aaSqlTools.AppendClause(sb, "wwRetrievalMode", aaRetrievalMode.BestFit.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());

			if(m_iResolution > 0)
                aaSqlTools.AppendClause(sb, "wwResolution", m_iResolution);
			else
                aaSqlTools.AppendClause(sb, "wwCycleCount", m_iCycleCount);
			if(m_InterpolationType != aaInterpolationType.ServerDefault)
				aaSqlTools.AppendClause(sb, "wwInterpolationType", m_InterpolationType.ToString());
			if(m_QualityRule != aaQualityRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Average sends the same optional settings as Integral: resolution or count, interpolation
		/// type, timestamp rule and quality rule.
		/// </summary>
		private void AverageHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			StringBuilder inList)
		{
			if(inList.Length == 0)
				return;
			
			if(sb.Length > 0)
				sb.Append(" UNION ALL ");

			if(m_iRowLimit > 0)
                sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopHistory);
            else
			    sb.Append(SelectHistory);

			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			aaSqlTools.AppendClause(sb, "wwRetrievalMode", aaRetrievalMode.Average.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());

			if(m_iResolution > 0)
                aaSqlTools.AppendClause(sb, "wwResolution", m_iResolution);
			else
                aaSqlTools.AppendClause(sb, "wwCycleCount", m_iCycleCount);
			if(m_InterpolationType != aaInterpolationType.ServerDefault)
				aaSqlTools.AppendClause(sb, "wwInterpolationType", m_InterpolationType.ToString());
			if(m_TimeStampRule != aaTimeStampRules.ServerDefault)
				aaSqlTools.AppendClause(sb, "wwTimeStampRule", m_TimeStampRule.ToString());
			if(m_QualityRule != aaQualityRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Min sends resolution or count and the quality rule, but no interpolation type or
		/// timestamp rule.
		/// </summary>
		private void MinHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			StringBuilder inList)
		{
			if(inList.Length == 0)
				return;
			
			if(sb.Length > 0)
				sb.Append(" UNION ALL ");

			if(m_iRowLimit > 0)
				sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopHistory);
            else
			    sb.Append(SelectHistory);

			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			aaSqlTools.AppendClause(sb, "wwRetrievalMode", aaRetrievalMode.Min.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());

			if(m_iResolution > 0)
                aaSqlTools.AppendClause(sb, "wwResolution", m_iResolution);
			else
                aaSqlTools.AppendClause(sb, "wwCycleCount", m_iCycleCount);
			if(m_QualityRule != aaQualityRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Max takes the same options as Min, with only the mode name differing.
		/// </summary>
		private void MaxHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			StringBuilder inList)
		{
			if(inList.Length == 0)
				return;
			
			if(sb.Length > 0)
				sb.Append(" UNION ALL ");

			if(m_iRowLimit > 0)
				sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopHistory);
            else
			    sb.Append(SelectHistory);

			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			aaSqlTools.AppendClause(sb, "wwRetrievalMode", aaRetrievalMode.Max.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());

			if(m_iResolution > 0)
                aaSqlTools.AppendClause(sb, "wwResolution", m_iResolution);
			else
                aaSqlTools.AppendClause(sb, "wwCycleCount", m_iCycleCount);
			if(m_QualityRule != aaQualityRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Integral sends the same settings as Average, with its own mode name.
		/// </summary>
		private void IntegralHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			StringBuilder inList)
		{
			if(inList.Length == 0)
				return;
			
			if(sb.Length > 0)
				sb.Append(" UNION ALL ");

			if(m_iRowLimit > 0)
                sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopHistory);
            else
			    sb.Append(SelectHistory);

			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			aaSqlTools.AppendClause(sb, "wwRetrievalMode", aaRetrievalMode.Integral.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());

			if(m_iResolution > 0)
                aaSqlTools.AppendClause(sb, "wwResolution", m_iResolution);
			else
                aaSqlTools.AppendClause(sb, "wwCycleCount", m_iCycleCount);
			if(m_InterpolationType != aaInterpolationType.ServerDefault)
				aaSqlTools.AppendClause(sb, "wwInterpolationType", m_InterpolationType.ToString());
			if(m_TimeStampRule != aaTimeStampRules.ServerDefault)
				aaSqlTools.AppendClause(sb, "wwTimeStampRule", m_TimeStampRule.ToString());
			if(m_QualityRule != aaQualityRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Slope sends no resolution or cycle count, only the mode, version, optional quality rule
		/// and time zone.
		/// </summary>
		private void SlopeHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			StringBuilder inList)
		{
			if(inList.Length == 0)
				return;
			
			if(sb.Length > 0)
				sb.Append(" UNION ALL ");

			if(m_iRowLimit > 0)
                sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopHistory);
            else
			    sb.Append(SelectHistory);

			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			aaSqlTools.AppendClause(sb, "wwRetrievalMode", aaRetrievalMode.Slope.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());
			if(m_QualityRule != aaQualityRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Counter sends resolution or count, timestamp rule and quality rule, but no interpolation
		/// type.
		/// </summary>
		private void CounterHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			StringBuilder inList)
		{
			if(inList.Length == 0)
				return;
			
			if(sb.Length > 0)
				sb.Append(" UNION ALL ");

			if(m_iRowLimit > 0)
                sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopHistory);
            else
			    sb.Append(SelectHistory);

			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			aaSqlTools.AppendClause(sb, "wwRetrievalMode", aaRetrievalMode.Counter.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());

			if(m_iResolution > 0)
                aaSqlTools.AppendClause(sb, "wwResolution", m_iResolution);
			else
                aaSqlTools.AppendClause(sb, "wwCycleCount", m_iCycleCount);
			if(m_TimeStampRule != aaTimeStampRules.ServerDefault)
				aaSqlTools.AppendClause(sb, "wwTimeStampRule", m_TimeStampRule.ToString());
			if(m_QualityRule != aaQualityRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Uses the column list that puts StateTime into aaDV. The mode name is the chosen one,
		/// ValueState or RoundTrip, because both cases reach this method.
		/// </summary>
		private void ValueStateHistory(
			StringBuilder sb,
			DateTime startTime, DateTime endTime,
			StringBuilder inList)
		{
			if(inList.Length == 0)
				return;
			
			if(sb.Length > 0)
				sb.Append(" UNION ALL ");

			if(m_iRowLimit > 0)
                sb.Append(SelectTop).Append(m_iRowLimit.ToString(CultureInfo.InvariantCulture)).Append(TopValueStateHistory);
            else
			    sb.Append(SelectValueStateHistory);

			sb.Append(DatetimeClause(m_lowerComparison, startTime))
				.Append(" AND")
				.Append(DatetimeClause(m_upperComparison, endTime));

			aaSqlTools.AppendClause(sb, "wwRetrievalMode", m_RetrievalMode.ToString());
			aaSqlTools.AppendClause(sb, "wwVersion", m_HistoryVersion.ToString());

			if(m_iResolution > 0)
                aaSqlTools.AppendClause(sb, "wwResolution", m_iResolution);
			else
                aaSqlTools.AppendClause(sb, "wwCycleCount", m_iCycleCount);
			// Always sent, even when it holds its default value.
			aaSqlTools.AppendClause(sb, "wwStateCalc", m_StateCalculation.ToString());
			// Needs a non-null state; an empty string adds no vValue filter at all.
			if(m_State.Length > 0)
			{
				// "null" in any case matches missing values. Any other text is compared as a
				// quoted literal with single quotes doubled, so O'K is written as 'O''K'.
				string valueStateClause = "";
				if(m_State.ToUpper(CultureInfo.InvariantCulture).CompareTo("NULL") == 0)
					valueStateClause = " AND vValue IS NULL";
				else
                    valueStateClause = " AND vValue = convert(SQL_VARIANT, '" + m_State.Replace("'", "''") + "')";

                sb.Append(valueStateClause);
			}
			if(m_TimeStampRule != aaTimeStampRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwTimeStampRule", m_TimeStampRule.ToString());
			if(m_QualityRule != aaQualityRules.ServerDefault)
                aaSqlTools.AppendClause(sb, "wwQualityRule", m_QualityRule.ToString());
            aaSqlTools.AppendClause(sb, "wwTimeZone", "UTC");
		}

		/// <summary>
		/// Passes the range offset, the aaT alias and the DateTime source column to aaSqlTools,
		/// which writes the time column for the event and manual parts.
		/// </summary>
		private static string UtcDateTimeColumn(int offset)
		{
			return aaSqlTools.UtcDateTimeColumn(offset, DateTimeColumn, "DateTime");
		}

		/// <summary>
		/// Writes one SELECT per time range for all event tags, joined with UNION, so identical
		/// rows are merged. Value is NULL, Description goes to aaSV, quality is fixed at good, and
		/// aaS is EventHistory.
		/// </summary>
		private void EventHistory(StringBuilder sb,
			DateTime startTime, 
			DateTime endTime,
			ArrayList events,
			ref ArrayList timeRanges,
			IServerBase server)
		{
			StringBuilder eventList = new StringBuilder();
			aaSqlTools.AppendTags(eventList, events);

			if(eventList.Length == 0)
				return;

			// Fills the range list by reference; each range carries the start, end and offset used
			// in its own SELECT.
			server.BuildTimeRanges(ref timeRanges, startTime, endTime);
			// server is not responsible for enforcing max rows for a tag
			int maxRows = m_iRowLimit;
            // For servers below version 9 the cap is spread over all event tags; for example, 500
            // per tag with 4 tags gives TOP 2000. The TOP applies to each range part separately.
            if(!server.IsVersion9OrHigher)
				maxRows = m_LegacyMaxRows * events.Count;

			// for each offset, build up query
			foreach(ElleLix.HistClient.Util.aaTimeZoneRange range in timeRanges)
			{
				if(sb.Length > 0)
					sb.Append(" UNION ");

				sb.Append("SELECT ");
				if(maxRows > 0)
					sb.Append("TOP ").Append(maxRows).Append(' ');

				// The inner join on Tag keeps only events whose tag name also appears in the Tag
				// table.
				sb.Append(UtcDateTimeColumn(range.Offset)).Append(", ")
					.Append(TagNameColumn).Append("=eh.TagName, ")
					.Append(DoubleValueColumn).Append("=NULL, ")
					.Append(StringValueColumn).Append("=Description, ")
					.Append(QualityColumn).Append("=192, ")
					.Append(InSQLQualityColumn).Append("=0, ")
					.Append(QualityDetailColumn).Append("=192, ") 
					.Append(SourceColumn).Append("=").Append((int)aaSource.EventHistory).Append(", ") 
                    .Append(wwParameterColumn).Append("=1 ") 
                    .Append(", ").Append(wwUnitColumn).Append("=NULL ") 
					.Append(" FROM EventHistory eh ")
						.Append("INNER JOIN Tag ON Tag.TagName=eh.TagName ")
						.Append("WHERE ")
						.Append(DatetimeClause(m_lowerComparison, range.Start)).Append(" AND")
						.Append(DatetimeClause(m_upperComparison, range.End))
						.Append(" AND eh.TagName IN(").Append(eventList).Append(") ");
			}
		}

		/// <param name="nullValue">True if the value should be NULL in the database</param>
		private void ManualHistory(StringBuilder sb, 
			DateTime startTime, 
			DateTime endTime,
			string tableName,
			ArrayList tags, 
			bool nullValue,
			ref ArrayList timeRanges,
			ref bool bOrderBy,
			IServerBase server)
		{
			// Writes one SELECT per time range from the given manual table, joined with UNION; the
			// caller passes nullValue true for strings so aaDV is NULL. An empty tag list writes
			// nothing and leaves bOrderBy unchanged.
			StringBuilder manualList = new StringBuilder();
			aaSqlTools.AppendTags(manualList, tags);
			if(manualList.Length == 0)
				return;

			// Set before any part is written, so the caller adds ORDER BY aaT whenever this table
			// contributed.
			bOrderBy = true;
			server.BuildTimeRanges(ref timeRanges, startTime, endTime);
			// server is not responsible for enforcing max rows for a tag
			int maxRows = m_iRowLimit;
            // Servers below version 9 use the legacy cap times this table's tag count.
            if (!server.IsVersion9OrHigher)
				maxRows = m_LegacyMaxRows * tags.Count;

			foreach(ElleLix.HistClient.Util.aaTimeZoneRange range in timeRanges)
			{
				if(sb.Length > 0)
					sb.Append(" UNION ");

				sb.Append("SELECT ");
				if(maxRows > 0)
					sb.Append("TOP ").Append(maxRows).Append(' ');

				sb.Append(UtcDateTimeColumn(range.Offset)).Append(", ")
					.Append(TagNameColumn).Append("=TagName, ")
					.Append(DoubleValueColumn).Append('=');
				if(nullValue)
					sb.Append("NULL");
				else
					sb.Append("Value");

				// aaSV always converts Value to text, and aaQ comes from QualityConversion,
				// because these tables hold the raw quality only.
				sb.Append(", ")
					.Append(StringValueColumn).Append("=CONVERT(nvarchar(512),Value), ")
					.Append(QualityConversion).Append(", ")
					.Append(InSQLQualityColumn).Append("=Quality, ")
					.Append(QualityDetailColumn).Append("=QualityDetail, ") 
					.Append(SourceColumn).Append("=").Append((int)aaSource.ManualHistory).Append(", ")
                    .Append(wwParameterColumn).Append("=1 ") 
                    .Append(", ").Append(wwUnitColumn).Append("=NULL ") 
					.Append(" FROM ").Append(tableName)
						.Append(" WHERE ")
						.Append(DatetimeClause(m_lowerComparison, range.Start)).Append(" AND")
						.Append(DatetimeClause(m_upperComparison, range.End))
						.Append(" AND TagName IN(").Append(manualList).Append(") ");
			}
		}

		/// <summary>
		/// Smooths each tag's aaDV in view order with a sliding window of m_MovingAverageValues
		/// rows. For example, a window of 3 over 1,2,3,4,5 writes 2 on row 3, 3 on row 4 and 4 on
		/// row 5. It then deletes the first two rows, leaving 2,3,4. A tag with fewer rows than the
		/// window is left untouched.
		/// </summary>
		public void ComputeMovingAverages(DataView dv, ArrayList avgs)
		{
			ArrayList samples = new ArrayList();
			foreach(aaTag tag in avgs)
			{
				double total = 0;
				samples.Clear();
				// Limits the view to one tag at a time so each window only ever holds values of
				// that tag.
				dv.RowFilter = TagNameColumn + "=" + aaQueryBuilder.PlainSingleQuote(tag.Name);

				if(dv.Count >= m_MovingAverageValues)
				{
					// start computing the moving average
					foreach(DataRowView row in dv)
					{
						// The cast expects every aaDV of an averaged tag to be a double.
						double val = (double) row[DoubleValueColumn];
						total += val;
						samples.Add(val);

						// we've reached the moving avg sample, emit a value & subtract the first
						if(samples.Count >= m_MovingAverageValues)
						{
							// The average is written into the row that completes the window. The
							// oldest value then leaves both the total and the sample list, so the
							// window keeps its size.
							row[DoubleValueColumn] = (total/m_MovingAverageValues);
							total -= (double)samples[0];
							samples.RemoveAt(0);
						}
					}

					// the first X rows are invalid, delete them
					for(int i = 1;i<m_MovingAverageValues; i++)
						dv[0].Delete();
				}
			}
			// Clears the filter, so the caller gets the rows of every tag again, minus the deleted
			// ones.
			dv.RowFilter = "";
		}

		/// <summary>
		/// Reads periodic AVG summaries of dynamic source type whose duration equals
		/// m_SummaryFrequency, one SELECT per time range, joined with UNION. Unlike the History
		/// parts, the end of each range is left out.
		/// </summary>
		private void SummaryData(
			StringBuilder sb,
			DateTime startTime, 
			DateTime endTime,
			ArrayList tags,
			ref ArrayList timeRanges,
			IServerBase server)
		{
			// build up list of tags
			StringBuilder inList = new StringBuilder();
			aaSqlTools.AppendTags(inList, tags);
			// No tags means no part, and also no call to BuildTimeRanges; timeRanges is then left
			// for the event or manual parts to fill.
			if(inList.Length <= 0)
				return;

			// server is not responsible for enforcing max rows for a tag
			int maxRows = m_iRowLimit;
            // Servers below version 9 use the legacy cap times the summary tag count, applied to
            // each range part.
            if (!server.IsVersion9OrHigher)
				maxRows = m_LegacyMaxRows * tags.Count;

            server.BuildTimeRanges(ref timeRanges, startTime, endTime);

			foreach(ElleLix.HistClient.Util.aaTimeZoneRange range in timeRanges)
			{
				if(sb.Length > 0)
					sb.Append(" UNION ");

				sb.Append("SELECT ");
				if(maxRows > 0)
					sb.Append("TOP ").Append(maxRows).Append(' ');

				// The time column comes from SummaryDate, not DateTime, and aaQD uses
				// QualityDetailConversion because these tables keep only Quality.
				sb.Append(aaSqlTools.UtcDateTimeColumn(range.Offset, DateTimeColumn, "SummaryDate")).Append(", ")
					.Append(TagNameColumn).Append("=stl.TagName, ")
					.Append(DoubleValueColumn).Append("=Value, ")
					.Append(StringValueColumn).Append("=CONVERT(nvarchar(512),Value), ")
					.Append(QualityConversion).Append(", ")
					.Append(InSQLQualityColumn).Append("=Quality, ")
					.Append(QualityDetailConversion).Append(", ")
					.Append(SourceColumn).Append("=").Append((int)aaSource.Summary).Append(", ")
					.Append(wwParameterColumn).Append("=1, ")
					.Append(wwUnitColumn).Append("=NULL FROM SummaryData sd ")
						.Append("JOIN SummaryHistory sh ON sd.LogKey=sh.LogKey ")
						.Append("JOIN SummaryOperation so ")
						.Append("ON sh.OperationKey=so.OperationKey ")
						.Append("JOIN SummaryTagList stl ")
						.Append("ON sd.SumVarKey=stl.SumVarKey ")
						.Append("WHERE SumDateCalcType='AVG' ")
						.Append("AND Frequency='Periodic' ")
						.Append("AND SourceType='DYN' ")
						.Append("AND SumDateDuration=").Append(m_SummaryFrequency)
						.Append(" AND ")
						.Append("SummaryDate>='").Append(aaSqlTools.DateTimeToString(range.Start)).Append("' ")
						.Append("AND SummaryDate<'").Append(aaSqlTools.DateTimeToString(range.End)).Append('\'')
						.Append(" AND stl.TagName IN(").Append(inList).Append(") ");
			}
		}

		/// <summary>
		/// Writes " DateTime&gt;='...'" with a leading space, because callers append it directly
		/// after WHERE or " AND".
		/// </summary>
		private static string DatetimeClause(string op, DateTime dt)
		{
			return " DateTime" + op + aaSqlTools.SingleQuote(aaSqlTools.DateTimeToString(dt));
		}
	}

}
