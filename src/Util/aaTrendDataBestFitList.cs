/*
 * Splits a time range into a requested number of consecutive best-fit intervals and finds the
 * interval a sample time falls in. Set m_timeStart, m_timeEnd and m_numIntervalsDesired before
 * calling SetupList. GetIntervalData then returns the record for a time and remembers the last
 * hit, so a run of nearby times can skip the search. ClearList drops the list, and a static chart
 * quality factor is read once from the registry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElleLix.HistClient.Util
{
    [DataContract]
    public class aaTrendDataBestFitList
    {
        [DataMember]
        private List<aaTrendDataBestFit> m_bestFitList;
        /// <summary>
        /// Search key and comparer for GetIntervalData, created on first use and not serialized.
        /// Only the key's m_timeStart is set for each lookup.
        /// </summary>
        private aaTrendDataBestFit m_searchRecord;
        private aaTrendDataBestFitComparer m_comparer;

        [DataMember]
        public string m_tagName;
        [DataMember]
        public DateTime m_timeStart;
        [DataMember]
        public DateTime m_timeEnd;

        [DataMember]
        public int m_numIntervalsDesired;
        [DataMember]
        private int m_numIntervals;

        /// <summary>
        /// Index of the interval last returned by a search; it is checked first on the next lookup.
        /// </summary>
        [DataMember]
        private int m_lastRecordWritten;

        /// <summary>
        /// Zero means not yet read; GetChartQualityFactor stores a value from 1 to 100 here.
        /// </summary>
        public static ushort m_qualityFactor = 0;

        public aaTrendDataBestFitList()
        {
            m_numIntervals = 0;
            m_numIntervalsDesired = 0;
            m_lastRecordWritten = 0;
        }

        /// <summary>
        /// Sum of m_numValuesSeen over all intervals, or 0 when no list exists.
        /// </summary>
        public int GetNumberSamplesSeen()
        {
            int result = 0;

            if (m_bestFitList != null)
            {
                foreach (aaTrendDataBestFit b in m_bestFitList)
                {
                    result += b.m_numValuesSeen;
                }
            }

            return result;
        }

        public int GetRecordCount()
        {
            if (m_bestFitList != null)
            {
                return m_bestFitList.Count;
            }

            return 0;
        }

        public int SetupList()
        {
            int returnVal = 0;
            long iInterval = 0;

            // ClearList sets the list to null, so a new list is always created here.
            ClearList();
            if (m_bestFitList == null)
            {
                m_bestFitList = new List<aaTrendDataBestFit>();
            }

            if ((DateTime.Compare(this.m_timeEnd, this.m_timeStart) > 0) &&
                (m_numIntervalsDesired > 0))
            {
                int iCount = 0;
                TimeSpan ts = m_timeEnd - m_timeStart;
                double dInterval = ts.TotalMilliseconds;
                m_numIntervals = m_numIntervalsDesired;
                // Division binds first, so each step is the average interval length minus 1 ms,
                // truncated to whole milliseconds. A 1 ms gap follows each interval. Example:
                // 10,000 ms in 4 intervals gives a 2499 ms step, so intervals run 0–2499,
                // 2500–4999, 5000–7499 and 7500–10,000, with the last ending exactly at m_timeEnd.
                dInterval = dInterval / m_numIntervals - 1;
                iInterval = (long)dInterval;

                TimeSpan stepSize = new TimeSpan(TimeSpan.TicksPerMillisecond * iInterval);
                TimeSpan gapSize = new TimeSpan(TimeSpan.TicksPerMillisecond);

                DateTime traceTime = m_timeStart;
                for (iCount = 0; iCount < m_numIntervals; iCount++)
                {
                    aaTrendDataBestFit bestFit = new aaTrendDataBestFit();
                    bestFit.m_recordIndex = iCount;
                    bestFit.m_timeStart = traceTime;
                    traceTime = traceTime.Add(stepSize);
                    if(iCount < (m_numIntervals - 1))
                    {
                        bestFit.m_timeEnd = traceTime;
                    }
                    else
                    {
                        bestFit.m_timeEnd = m_timeEnd;
                    }

                    m_bestFitList.Add(bestFit);

                    traceTime = traceTime.Add(gapSize);
                }
            }
            else
            {
                // An end time not after the start, or zero intervals desired, returns -1 and
                // leaves an empty list.
                returnVal = -1;
            }
            return returnVal;
        }

        public int ClearList()
        {
            if (m_bestFitList != null)
            {
                m_bestFitList.Clear();
                m_bestFitList = null;
            }

            m_numIntervals = 0;
            m_lastRecordWritten = 0;

            return 0;
        }

        public aaTrendDataBestFit GetIntervalData(DateTime theTime)
        {
            aaTrendDataBestFit bestFit = null;

            bestFit = GetAt(m_lastRecordWritten);
            // The fast path tests the cached record against the times of the samples it has
            // already received, not against its interval bounds.
            if ((bestFit != null) &&
                (DateTime.Compare(theTime, bestFit.m_firstValueTime) >= 0) &&
                (DateTime.Compare(theTime, bestFit.m_lastValueTime) <= 0))
            {
                return bestFit;
            }

            if (m_bestFitList != null)
            {
                if (m_searchRecord == null)
                {
                    m_searchRecord = new aaTrendDataBestFit();
                }

                if (m_comparer == null)
                {
                    m_comparer = new aaTrendDataBestFitComparer();
                }
                m_searchRecord.m_timeStart = theTime;
                // A non-negative index means the time lies inside some interval's range. A time in
                // a 1 ms gap, or outside the whole range, returns null.
                int iIndex = m_bestFitList.BinarySearch(m_searchRecord, m_comparer);
                if (iIndex >= 0)
                {
                    m_lastRecordWritten = m_bestFitList[iIndex].m_recordIndex;
                    return m_bestFitList[iIndex];
                }
            }

            return null;
        }

        public aaTrendDataBestFit GetAt(int iIndex)
        {
            aaTrendDataBestFit theData = null;

            if ((iIndex >= 0) && (iIndex < GetRecordCount()))
            {
                theData = m_bestFitList[iIndex];
            }

            return theData;
        }

        public static UInt16 GetChartQualityFactor()
        {
            // The registry value is parsed as UInt16, then 0 becomes 1 and anything above 100
            // becomes 100. A missing key or value leaves 1, and any exception, such as unparsable
            // text, also gives 1. The stored result is never 0, so later calls skip the registry.
            if (m_qualityFactor <= 0)
            {
                UInt16 factor = 1;
                Microsoft.Win32.RegistryKey localKey = null;
                try
                {
                    string subKey = @"SOFTWARE\Galleto\TrendClient\WCFService";
                    localKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey);
                    if (localKey != null)
                    {
                        Object qualMult = localKey.GetValue("ChartQualityFactor");
                        if (qualMult != null)
                        {
                            factor = UInt16.Parse(qualMult.ToString());
                            if (factor <= 0)
                            {
                                factor = 1;
                            }
                            else if (factor > 100)
                            {
                                factor = 100;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    factor = 1;
                }

                if (localKey != null)
                {
                    localKey.Close();
                }

                m_qualityFactor = factor;
            }

            return m_qualityFactor;
        }
    }
}
