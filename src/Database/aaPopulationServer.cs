/*
 * Holds fixed, localized lists of display-name/enum-value pairs for history retrieval options:
 * retrieval mode, state calculation, timestamp rule, quality rule, interpolation type and analog
 * filter. Static getters pick one list from flags such as item level, string history and the
 * server's version capabilities. Every array is built once when the type initializes, with each
 * label fetched from s_localizer. Getters hand back the shared array instances themselves, so a
 * caller that overwrites an element changes what every later caller receives. Each item-level
 * variant of a list adds an ApplicationSetting entry.
 */
using System;
using System.Text;
using ElleLix.HistClient.Util;

namespace ElleLix.HistClient.Database
{
	#region Class : aaPopulationServer -----------------------------
	/// <summary>
	/// Static-only holder of option lists. Its instances carry no state, and every member below is
	/// static.
	/// </summary>
	public class aaPopulationServer
	{
		#region [ Data Members ] ------------------------------------------------------
		/// <summary>
		/// Must stay declared above every array. C# runs static field initializers in textual
		/// order, so moving this field below them would leave it null while the arrays call
		/// GetString, and type initialization would fail.
		/// </summary>
		private static aaLocalizer s_localizer = aaLocalizer.GetLocalizer("ElleLix.HistClient.CommonTypes.LocalizationDB");
		#endregion
		#region [ Retrieval Mode ] ----------------------------------------------------
		/// <summary>
		/// Twelve modes, from Cyclic through ValueState. GetRetrievalModes returns this list for a
		/// non-item-level, non-string request when the server is null or reports
		/// IsVersion9OrHigher, unless the 10.2-and-InSql10 branch applies.
		/// </summary>
		private static readonly object[] s_retrievalModes = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Cyclic") , aaRetrievalMode.Cyclic ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Delta") , aaRetrievalMode.Delta ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Full") , aaRetrievalMode.Full ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Interpolated") , aaRetrievalMode.Interpolated ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.BestFit") , aaRetrievalMode.BestFit ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Average") , aaRetrievalMode.Average ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Min") , aaRetrievalMode.Min ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Max") , aaRetrievalMode.Max ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Integral") , aaRetrievalMode.Integral ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Slope") , aaRetrievalMode.Slope ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Counter") , aaRetrievalMode.Counter ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.ValueState") , aaRetrievalMode.ValueState )
																}; 

		/// <summary>
		/// Same twelve modes as s_retrievalModes plus RoundTrip at the end. It is returned only
		/// when the server reports IsVersion10Pt2OrHigher and the caller asks for
		/// ExpectedUI.InSql10.
		/// </summary>
		private static readonly object[] s_saturnRetrievalModes = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Cyclic") , aaRetrievalMode.Cyclic ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Delta") , aaRetrievalMode.Delta ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Full") , aaRetrievalMode.Full ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Interpolated") , aaRetrievalMode.Interpolated ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.BestFit") , aaRetrievalMode.BestFit ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Average") , aaRetrievalMode.Average ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Min") , aaRetrievalMode.Min ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Max") , aaRetrievalMode.Max ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Integral") , aaRetrievalMode.Integral ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Slope") , aaRetrievalMode.Slope ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Counter") , aaRetrievalMode.Counter ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.ValueState") , aaRetrievalMode.ValueState ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.RoundTrip") , aaRetrievalMode.RoundTrip )
																}; 

		/// <summary>
		/// Only Cyclic, Delta and Full are offered for string history. The same array is returned
		/// whether or not the 10.2-and-InSql10 branch is taken, so RoundTrip never appears for
		/// string history.
		/// </summary>
		private static readonly object[] s_retrievalModesStringHistory = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Cyclic") , aaRetrievalMode.Cyclic ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Delta") , aaRetrievalMode.Delta ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Full") , aaRetrievalMode.Full )
																}; 

		/// <summary>
		/// s_retrievalModes with ApplicationSetting appended as the thirteenth entry. The
		/// item-level lists offer this extra choice, which the non-item-level lists lack.
		/// </summary>
		private static readonly object[] s_retrievalModesItemLevel = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Cyclic") , aaRetrievalMode.Cyclic ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Delta") , aaRetrievalMode.Delta ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Full") , aaRetrievalMode.Full ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Interpolated") , aaRetrievalMode.Interpolated ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.BestFit") , aaRetrievalMode.BestFit ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Average") , aaRetrievalMode.Average ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Min") , aaRetrievalMode.Min ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Max") , aaRetrievalMode.Max ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Integral") , aaRetrievalMode.Integral ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Slope") , aaRetrievalMode.Slope ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Counter") , aaRetrievalMode.Counter ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.ValueState") , aaRetrievalMode.ValueState ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.ApplicationSetting") , aaRetrievalMode.ApplicationSetting )
																};

		/// <summary>
		/// Union of the RoundTrip and ApplicationSetting additions: fourteen entries, with
		/// RoundTrip before ApplicationSetting. Returned for item level, non-string history, a
		/// 10.2-or-higher server and the InSql10 UI.
		/// </summary>
		private static readonly object[] s_saturnRetrievalModesItemLevel = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Cyclic") , aaRetrievalMode.Cyclic ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Delta") , aaRetrievalMode.Delta ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Full") , aaRetrievalMode.Full ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Interpolated") , aaRetrievalMode.Interpolated ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.BestFit") , aaRetrievalMode.BestFit ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Average") , aaRetrievalMode.Average ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Min") , aaRetrievalMode.Min ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Max") , aaRetrievalMode.Max ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Integral") , aaRetrievalMode.Integral ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Slope") , aaRetrievalMode.Slope ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Counter") , aaRetrievalMode.Counter ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.ValueState") , aaRetrievalMode.ValueState ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.RoundTrip") , aaRetrievalMode.RoundTrip ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.ApplicationSetting") , aaRetrievalMode.ApplicationSetting )
																};

		/// <summary>
		/// The three string-history modes plus ApplicationSetting. Used at item level for string
		/// history in both version-9-or-higher branches.
		/// </summary>
		private static readonly object[] s_retrievalModesItemLevelStringHistory = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Cyclic") , aaRetrievalMode.Cyclic ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Delta") , aaRetrievalMode.Delta ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Full") , aaRetrievalMode.Full ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.ApplicationSetting") , aaRetrievalMode.ApplicationSetting )
																};

		/// <summary>
		/// Only Cyclic and Delta. Chosen when a non-null server reports IsVersion9OrHigher as
		/// false, whatever the string-history flag or UI say.
		/// </summary>
		private static readonly object[] s_retrievalModesOldServer = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Cyclic") , aaRetrievalMode.Cyclic ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Delta") , aaRetrievalMode.Delta )
																};

		/// <summary>
		/// Item-level form of the old-server list: Cyclic, Delta and ApplicationSetting.
		/// </summary>
		private static readonly object[] s_retrievalModesOldServerItemLevel = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Cyclic") , aaRetrievalMode.Cyclic ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.Delta") , aaRetrievalMode.Delta ),
																	new aaStringObjectPair ( s_localizer.GetString("aaRetrievalMode.ApplicationSetting") , aaRetrievalMode.ApplicationSetting )
																};

		#endregion
		#region [ State Calculation ] -------------------------------------------------
		/// <summary>
		/// Five basic calculations: Min, Max, Average, Total and Percent. Returned by the
		/// one-argument GetStateCalculations when itemLevel is false.
		/// </summary>
		private static readonly object[] s_stateCalculations = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Min") , aaStateCalculation.Min ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Max") , aaStateCalculation.Max ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Average") , aaStateCalculation.Average ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Total") , aaStateCalculation.Total ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Percent") , aaStateCalculation.Percent )
																};

		/// <summary>
		/// The five basic calculations followed by their five Contained counterparts, ten entries
		/// in all. The label key for AvgContained is "aaStateCalculation.AverageContained", so the
		/// key and the enum member name differ here.
		/// </summary>
		private static readonly object[] s_saturnStateCalculations = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Min") , aaStateCalculation.Min ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Max") , aaStateCalculation.Max ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Average") , aaStateCalculation.Average ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Total") , aaStateCalculation.Total ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Percent") , aaStateCalculation.Percent ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.AverageContained") , aaStateCalculation.AvgContained ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.MinContained") , aaStateCalculation.MinContained ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.MaxContained") , aaStateCalculation.MaxContained ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.TotalContained") , aaStateCalculation.TotalContained ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.PercentContained") , aaStateCalculation.PercentContained )
																};

		/// <summary>
		/// Only the five Contained calculations, with no basic ones and no ApplicationSetting. The
		/// two-argument GetStateCalculations returns this list whenever displayNewStateCalculation
		/// is true, even for item-level requests.
		/// </summary>
		private static readonly object[] s_saturnNewStateCalculations = {
															new aaStringObjectPair(s_localizer.GetString("aaStateCalculation.AverageContained"), aaStateCalculation.AvgContained),
															new aaStringObjectPair(s_localizer.GetString("aaStateCalculation.MinContained"), aaStateCalculation.MinContained),
															new aaStringObjectPair(s_localizer.GetString("aaStateCalculation.MaxContained"), aaStateCalculation.MaxContained),
															new aaStringObjectPair(s_localizer.GetString("aaStateCalculation.TotalContained"), aaStateCalculation.TotalContained),
															new aaStringObjectPair(s_localizer.GetString("aaStateCalculation.PercentContained"), aaStateCalculation.PercentContained)
														};

		/// <summary>
		/// s_stateCalculations with ApplicationSetting appended as the sixth entry.
		/// </summary>
		private static readonly object[] s_stateCalculationsItemLevel =  
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Min") , aaStateCalculation.Min ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Max") , aaStateCalculation.Max ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Average") , aaStateCalculation.Average ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Total") , aaStateCalculation.Total ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Percent") , aaStateCalculation.Percent ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.ApplicationSetting") , aaStateCalculation.ApplicationSetting )
																};

		/// <summary>
		/// The ten-entry list from s_saturnStateCalculations with ApplicationSetting appended,
		/// eleven entries in all.
		/// </summary>
		private static readonly object[] s_saturnStateCalculationsItemLevel = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Min") , aaStateCalculation.Min ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Max") , aaStateCalculation.Max ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Average") , aaStateCalculation.Average ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Total") , aaStateCalculation.Total ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.Percent") , aaStateCalculation.Percent ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.AverageContained") , aaStateCalculation.AvgContained ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.MinContained") , aaStateCalculation.MinContained ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.MaxContained") , aaStateCalculation.MaxContained ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.TotalContained") , aaStateCalculation.TotalContained ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.PercentContained") , aaStateCalculation.PercentContained ),
																	new aaStringObjectPair ( s_localizer.GetString("aaStateCalculation.ApplicationSetting") , aaStateCalculation.ApplicationSetting )
																};
		#endregion
		#region [ Timestamp Rules ] ---------------------------------------------------
		/// <summary>
		/// Start, End and ServerDefault. One timestamp list serves every server version, because
		/// GetTimeStampRules takes no version flag.
		/// </summary>
		private static readonly object[] s_timestampRules = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaTimeStampRules.Start") , aaTimeStampRules.Start ),
																	new aaStringObjectPair ( s_localizer.GetString("aaTimeStampRules.End") , aaTimeStampRules.End ),
																	new aaStringObjectPair ( s_localizer.GetString("aaTimeStampRules.ServerDefault") , aaTimeStampRules.ServerDefault )
																};

		/// <summary>
		/// Here ApplicationSetting sits before ServerDefault instead of at the end, so index
		/// positions differ from the non-item-level list after the second entry.
		/// </summary>
		private static readonly object[] s_timestampRulesItemLevel = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaTimeStampRules.Start") , aaTimeStampRules.Start ),
																	new aaStringObjectPair ( s_localizer.GetString("aaTimeStampRules.End") , aaTimeStampRules.End ),
																	new aaStringObjectPair ( s_localizer.GetString("aaTimeStampRules.ApplicationSetting") , aaTimeStampRules.ApplicationSetting ),
																	new aaStringObjectPair ( s_localizer.GetString("aaTimeStampRules.ServerDefault") , aaTimeStampRules.ServerDefault ) 
																};
		#endregion
		#region [ Quality Rules ] ------------------------------------------------------
		/// <summary>
		/// Extended, Good and ServerDefault. This is the quality list used when neither the
		/// optimistic-plus-10.2 condition nor the Apollo R2 flag holds in the four-argument
		/// GetQualityRules.
		/// </summary>
		private static readonly object[] s_qualityRules = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.Extended") , aaQualityRules.Extended ),
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.Good") , aaQualityRules.Good ),																	
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.ServerDefault") , aaQualityRules.ServerDefault )
																};

		/// <summary>
		/// Inserts Optimistic between Good and ServerDefault. Returned by the four-argument
		/// GetQualityRules for non-item-level requests when its version test passes.
		/// </summary>
		private static readonly object[] s_saturnQualityRules = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.Extended") , aaQualityRules.Extended ),
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.Good") , aaQualityRules.Good ),																	
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.Optimistic") , aaQualityRules.Optimistic ),																	
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.ServerDefault") , aaQualityRules.ServerDefault )
																};

		/// <summary>
		/// Item-level quality list. ApplicationSetting is inserted before ServerDefault, matching
		/// the ordering used for timestamp rules.
		/// </summary>
		private static readonly object[] s_qualityRulesItemLevel = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.Extended") , aaQualityRules.Extended ),
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.Good") , aaQualityRules.Good ),
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.ApplicationSetting") , aaQualityRules.ApplicationSetting ),
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.ServerDefault") , aaQualityRules.ServerDefault )
																};

		/// <summary>
		/// Item-level list with both additions: Optimistic after Good, then ApplicationSetting,
		/// then ServerDefault, five entries.
		/// </summary>
		private static readonly object[] s_saturnQualityRulesItemLevel =
																{
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.Extended") , aaQualityRules.Extended ),
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.Good") , aaQualityRules.Good ),
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.Optimistic") , aaQualityRules.Optimistic ),
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.ApplicationSetting") , aaQualityRules.ApplicationSetting ),
																	new aaStringObjectPair ( s_localizer.GetString("aaQualityRules.ServerDefault") , aaQualityRules.ServerDefault )
																};
		#endregion
		#region [ Interpolation Type ] ------------------------------------------------
		/// <summary>
		/// Stairstep, Linear and ServerDefault. Interpolation lists have no version-dependent
		/// variant.
		/// </summary>
		private static readonly object[] s_interpolationTypes = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaInterpolationType.Stairstep") , aaInterpolationType.Stairstep ),
																	new aaStringObjectPair ( s_localizer.GetString("aaInterpolationType.Linear") , aaInterpolationType.Linear ),
																	new aaStringObjectPair ( s_localizer.GetString("aaInterpolationType.ServerDefault") , aaInterpolationType.ServerDefault )
																};

		/// <summary>
		/// Item-level interpolation list. ApplicationSetting precedes ServerDefault.
		/// </summary>
		private static readonly object[] s_interpolationTypesItemLevel =	
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaInterpolationType.Stairstep") , aaInterpolationType.Stairstep ),
																	new aaStringObjectPair ( s_localizer.GetString("aaInterpolationType.Linear") , aaInterpolationType.Linear ),
																	new aaStringObjectPair ( s_localizer.GetString("aaInterpolationType.ApplicationSetting") , aaInterpolationType.ApplicationSetting ),
																	new aaStringObjectPair ( s_localizer.GetString("aaInterpolationType.ServerDefault") , aaInterpolationType.ServerDefault )
																};
		#endregion
		#region [ Analog Filter ] -----------------------------------------------------
		/// <summary>
		/// Four filters with no ServerDefault entry: NoFilter, SigmaLimit, ToDiscrete and SnapTo.
		/// </summary>
		private static readonly object[] s_analogFilters = 
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.NoFilter") , aaAnalogFilter.NoFilter ),
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.SigmaLimit") , aaAnalogFilter.SigmaLimit ),
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.ToDiscrete") , aaAnalogFilter.ToDiscrete ),
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.SnapTo") , aaAnalogFilter.SnapTo )
																};

		/// <summary>
		/// The four filters with ApplicationSetting appended last. Unlike the other item-level
		/// lists, there is no ServerDefault for it to come before.
		/// </summary>
		private static readonly object[] s_analogFiltersItemLevel = 	
																{ 
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.NoFilter") , aaAnalogFilter.NoFilter ),
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.SigmaLimit") , aaAnalogFilter.SigmaLimit ),
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.ToDiscrete") , aaAnalogFilter.ToDiscrete ),
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.SnapTo") , aaAnalogFilter.SnapTo ),
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.ApplicationSetting") , aaAnalogFilter.ApplicationSetting )
																};
        /// <summary>
        /// The four base filters plus SLR. Returned by GetAnalogFilters only when
        /// versionApolloR2OrHigher is true and itemLevel is false.
        /// </summary>
        private static readonly object[] s_apolloR2analogFilters =
                                                        {
                                                            new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.NoFilter") , aaAnalogFilter.NoFilter ),
															new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.SigmaLimit") , aaAnalogFilter.SigmaLimit ),
															new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.ToDiscrete") , aaAnalogFilter.ToDiscrete ),
															new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.SnapTo") , aaAnalogFilter.SnapTo ),
                                                            new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.SLR"), aaAnalogFilter.SLR)
                                                        };

        /// <summary>
        /// Apollo R2 item-level list: the four base filters, then SLR, then ApplicationSetting
        /// last, six entries.
        /// </summary>
        private static readonly object[] s_apolloR2analogFiltersItemLevel =
                                                                {
                                                                    new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.NoFilter") , aaAnalogFilter.NoFilter ),
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.SigmaLimit") , aaAnalogFilter.SigmaLimit ),
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.ToDiscrete") , aaAnalogFilter.ToDiscrete ),
																	new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.SnapTo") , aaAnalogFilter.SnapTo ),
                                                                    new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.SLR"), aaAnalogFilter.SLR),
                                                                    new aaStringObjectPair ( s_localizer.GetString("aaAnalogFilter.ApplicationSetting") , aaAnalogFilter.ApplicationSetting )
                                                                };
		#endregion

		#region [ Methods ] -------------------------------------------------
		#region [ Retrieval Modes ] --------------------------------------
		/// <summary>
		/// Picks one of eight retrieval-mode lists. First it classifies the server as old (below
		/// version 9), version 9 or higher, or 10.2 or higher with the InSql10 UI. Then itemLevel
		/// and stringHistory choose within that group. A null server is treated as version 9 or
		/// higher but not 10.2, so it gets the standard lists. Example: a server reporting both
		/// version flags true, ui InSql10, itemLevel true and stringHistory false yields
		/// s_saturnRetrievalModesItemLevel with fourteen entries.
		/// </summary>
		public static object[] GetRetrievalModes( IServerBase server , bool itemLevel , bool stringHistory , ExpectedUI ui ) 
		{
			// backward compatibility
			bool oneDotVersion = true;
			// Defaults to false so that a null server can never reach the RoundTrip lists.
			bool version10PT2OrHigher = false;
			if ( server != null )
			{
				// Both version properties are read only when server is non-null, so the null case
				// keeps the defaults set above.
				oneDotVersion = server.IsVersion9OrHigher;
				version10PT2OrHigher = server.IsVersion10Pt2OrHigher;
			}

			// Checking server == null is redundant with the default of oneDotVersion, but it keeps
			// the null case explicit. If IsVersion9OrHigher is false and IsVersion10Pt2OrHigher is
			// true, the 10.2 flag is ignored and the old-server lists are returned.
			if ( server == null || oneDotVersion )
			{
				// Both conditions are required: a 10.2-or-higher server with any UI other than
				// ExpectedUI.InSql10 falls to the standard lists below and gets no RoundTrip.
				if (version10PT2OrHigher && ui == ExpectedUI.InSql10)
				{
					if ( itemLevel ) 
					{
						// String history returns the same item-level list as the non-10.2 branch,
						// because RoundTrip has no string-history variant.
						if ( stringHistory ) 
						{
							return s_retrievalModesItemLevelStringHistory;
						}
						else 
						{
							return s_saturnRetrievalModesItemLevel;
						}			
					}
					else 
					{
						// Non-item-level string history likewise shares
						// s_retrievalModesStringHistory with the branch below.
						if ( stringHistory ) 
						{
							return s_retrievalModesStringHistory;
						}
						else 
						{
							return s_saturnRetrievalModes;
						}
					}
				}
				else
				{
					// Standard path for a null server, a version-9-or-higher server without 10.2,
					// or a 10.2 server outside the InSql10 UI.
					if ( itemLevel ) 
					{
						if ( stringHistory ) 
						{
							return s_retrievalModesItemLevelStringHistory;
						}
						else 
						{
							return s_retrievalModesItemLevel;
						}			
					}
					else 
					{
						if ( stringHistory ) 
						{
							return s_retrievalModesStringHistory;
						}
						else 
						{
							return s_retrievalModes;
						}
					}
				}
			}
			else 
			{
				// Old servers get only Cyclic and Delta. stringHistory and ui are not consulted
				// here, so a string-history request still receives this list.
				if ( itemLevel ) 
				{
					return s_retrievalModesOldServerItemLevel;
				}
				else 
				{
					return s_retrievalModesOldServer;
				}
			}
		}
		#endregion

		#region [ State Calculations ] -----------------------------------
		/// <summary>
		/// Version-independent state calculation choice. Never returns any Contained calculation.
		/// Callers that need those must use the two-argument overload.
		/// </summary>
		public static object[] GetStateCalculations ( bool itemLevel )
		{
			if ( itemLevel ) 
			{
				return s_stateCalculationsItemLevel; 
			}
			else 
			{
				return s_stateCalculations;
			}
		}

		/// <summary>
		/// displayNewStateCalculation is tested before itemLevel. When it is true, the result is
		/// the five Contained calculations regardless of itemLevel. Otherwise the ten- or
		/// eleven-entry lists are returned, each of which also includes the Contained calculations.
		/// </summary>
		public static object[] GetStateCalculations(bool itemLevel, bool displayNewStateCalculation)
		{

			// Example: (itemLevel: true, displayNewStateCalculation: true) returns
			// s_saturnNewStateCalculations, which has no ApplicationSetting entry.
			if(displayNewStateCalculation)
			{
				return s_saturnNewStateCalculations;
			}
			else
			{
				// With the flag false, itemLevel chooses between the eleven-entry list that has
				// ApplicationSetting and the ten-entry list that lacks it.
				if (itemLevel)
				{
					return s_saturnStateCalculationsItemLevel;
				}
				else
				{
					return s_saturnStateCalculations;
				}
			}
		}

		#endregion
		#region [ TimestampRules ] ---------------------------------------
		/// <summary>
		/// Only itemLevel matters. The item-level result adds ApplicationSetting in third position.
		/// </summary>
		public static object[] GetTimeStampRules ( bool itemLevel )
		{
			if ( itemLevel ) 
			{
				return s_timestampRulesItemLevel; 
			}
			else 
			{
				return s_timestampRules;
			}
		}
		#endregion
		#region [ Quality Rules ] ----------------------------------------
		/// <summary>
		/// Two-way choice with no version input, so Optimistic is never offered through this
		/// overload.
		/// </summary>
		public static object[] GetQualityRules ( bool itemLevel ) 
		{
			if ( itemLevel ) 
			{
				return s_qualityRulesItemLevel; 
			}
			else 
			{
				return s_qualityRules;
			}
		}

		/// <summary>
		/// Optimistic quality is offered when the caller both wants it and the server is 10.2 or
		/// higher, or whenever versionApolloR2OrHigher is true. Because &amp;&amp; binds tighter
		/// than ||, the Apollo R2 flag alone is enough. Example: (false, false, false, true) yields
		/// an Optimistic list, while (false, true, true) with the default fourth argument also
		/// does.
		/// </summary>
		public static object[] GetQualityRules(bool itemLevel, bool version10PT2OrHigher, bool displayOptimisticQuality, bool versionApolloR2OrHigher = false)
		{
			if (itemLevel)
			{
				// Example: itemLevel true, version10PT2OrHigher false, displayOptimisticQuality
				// true and versionApolloR2OrHigher false makes this condition false, so
				// s_qualityRulesItemLevel without Optimistic is returned.
				if (displayOptimisticQuality && version10PT2OrHigher || versionApolloR2OrHigher)
				{
					return s_saturnQualityRulesItemLevel;
				}
				else
				{
					return s_qualityRulesItemLevel;
				}
			}
			else
			{
				// The same condition as in the item-level branch. Any change to one should be
				// mirrored in the other to keep both paths consistent.
				if (displayOptimisticQuality && version10PT2OrHigher || versionApolloR2OrHigher)
				{
					return s_saturnQualityRules;
				}
				else
				{
					return s_qualityRules;
				}
			}
		}
		#endregion
		#region [ Interpolation Types ] ----------------------------------
		/// <summary>
		/// Interpolation choice depends only on itemLevel. Both results end with ServerDefault.
		/// </summary>
		public static object[] GetInterpolationTypes ( bool itemLevel )
		{
			if ( itemLevel ) 
			{
				return s_interpolationTypesItemLevel;
			}
			else 
			{
				return s_interpolationTypes;
			}
		}
		#endregion
		#region [ Analog Filters ] ----------------------------------------
		/// <summary>
		/// itemLevel and versionApolloR2OrHigher are independent, giving four possible lists. When
		/// the optional flag is omitted, it defaults to false, so SLR is not offered.
		/// </summary>
		public static object[] GetAnalogFilters(bool itemLevel,bool versionApolloR2OrHigher= false )
		{
			if ( itemLevel ) 
			{
                // At item level, Apollo R2 gives six entries, with SLR before ApplicationSetting.
                // Otherwise there are five, without SLR.
                if(versionApolloR2OrHigher)
                {
                    return s_apolloR2analogFiltersItemLevel;
                }
                else
                {
				    return s_analogFiltersItemLevel;
                }
			}
			else
            {
                // Without item level, Apollo R2 gives five entries ending with SLR, and the
                // fallback gives the four base filters.
                if (versionApolloR2OrHigher)
                {
                    return s_apolloR2analogFilters;
                }
                else
                {
                    return s_analogFilters;
                }
			}
		}
		#endregion
		#endregion
	}
	#endregion
}
