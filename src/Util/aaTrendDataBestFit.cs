/*
 * Summarizes the samples in one time interval by keeping the minimum, maximum, first and last
 * value, each with its time and quality. AssignValue is called once per sample: the first call
 * seeds all four from that sample, and later calls replace only the ones the sample beats.
 */
using System;
using System.Runtime.Serialization;

namespace ElleLix.HistClient.Util
{
    [DataContract]
    public class aaTrendDataBestFit
    {
        [DataMember]
        public DateTime m_timeStart;
        [DataMember]
        public DateTime m_timeEnd;

        [DataMember]
        public int m_numValuesSeen;
        [DataMember]
        public int m_recordIndex;

        [DataMember]
        public bool m_gotValue;

        [DataMember]
        public double m_minValue;
        [DataMember]
        public DateTime m_minValueTime;
        [DataMember]
        public int m_minValueQuality;

        [DataMember]
        public double m_maxValue;
        [DataMember]
        public DateTime m_maxValueTime;
        [DataMember]
        public int m_maxValueQuality;

        [DataMember]
        public double m_firstValue;
        [DataMember]
        public DateTime m_firstValueTime;
        [DataMember]
        public int m_firstValueQuality;

        [DataMember]
        public double m_lastValue;
        [DataMember]
        public DateTime m_lastValueTime;
        [DataMember]
        public int m_lastValueQuality;

        [DataMember]
        public ulong m_minIndex;
        [DataMember]
        public ulong m_maxIndex;
        /// <summary>
        /// Position of the latest sample counted from the first one, which is 0. m_minIndex and
        /// m_maxIndex copy it when a new extreme is stored. It has no DataMember attribute, so it
        /// is not serialized.
        /// </summary>
        public ulong m_index;

        public aaTrendDataBestFit()
        {
            m_gotValue = false;
            m_numValuesSeen = 0;
        }

        /// <summary>
        /// Clearing only these two makes the next AssignValue reseed every min, max, first and last
        /// field, so stale values are overwritten rather than zeroed.
        /// </summary>
        public void Reset()
        {
            m_gotValue = false;
            m_numValuesSeen = 0;
        }


        public int AssignValue(DateTime theTime, double theValue)
        {
            // Uses a fixed default quality of 192 when none is given.
            return AssignValue(theTime, theValue, 192);
        }

        public int AssignValue(DateTime theTime, double theValue, int theQuality)
        {
            int returnVal = 0;

            m_numValuesSeen++;

            if (!m_gotValue)
            {
                m_minValueTime = theTime;
                m_maxValueTime = theTime;
                m_firstValueTime = theTime;
                m_lastValueTime = theTime;

                m_minValue = theValue;
                m_maxValue = theValue;
                m_firstValue = theValue;
                m_lastValue = theValue;

                m_minValueQuality = theQuality;
                m_maxValueQuality = theQuality;
                m_firstValueQuality = theQuality;
                m_lastValueQuality = theQuality;

                m_gotValue = true;

                m_index = 0;
                m_minIndex = 0;
                m_maxIndex = 0;
                return 1;
            }

            m_index++;
            // Ties go to the newer sample, so an equal value replaces the max or min and its time.
            // Because this is else-if, a sample is checked against the min only when it does not
            // reach the max.
            if (theValue >= m_maxValue)
            {
                m_maxValue = theValue;
                m_maxValueTime = theTime;
                m_maxValueQuality = theQuality;
                returnVal = 2;

                m_maxIndex = m_index;

            }
            else if (theValue <= m_minValue)
            {
                m_minValue = theValue;
                m_minValueTime = theTime;
                m_minValueQuality = theQuality;
                returnVal = 3;

                m_minIndex = m_index;

            }

            // The time checks run after the value checks and overwrite returnVal. So 0 means
            // nothing changed, 2 or 3 a new max or min, and 4 or 5 a new first or last. Example:
            // values 5, 7, 3 at rising times return 1, then 5, then 5.
            if (DateTime.Compare(theTime, m_firstValueTime) <= 0)
            {
                m_firstValue = theValue;
                m_firstValueTime = theTime;
                m_firstValueQuality = theQuality;
                returnVal = 4;
            }
            else if (DateTime.Compare(theTime, m_lastValueTime) >= 0)
            {
                m_lastValue = theValue;
                m_lastValueTime = theTime;
                m_lastValueQuality = theQuality;
                returnVal = 5;
            }

            return returnVal;
        }

    }
}
