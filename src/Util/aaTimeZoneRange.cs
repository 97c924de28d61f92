using System;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// aaTimeZoneRange defines a time range and its associated UTC offset for
    /// use when collecting data across Daylight Savings Time boundaries.
    /// </summary>
    public class aaTimeZoneRange
    {
        private DateTime m_start;
        private DateTime m_end;
        private int m_offset;

        /// <summary>
        /// Description:
        /// Constructor for the TimeZoneRange class.
        /// </summary>
        /// <param name="offset">UTC offset to use for times in this range.</param>
        /// <param name="utcStart">DataTime object representing start time in UTC.</param>
        /// <param name="utcEnd">DataTime object representing end time in UTC.</param>
        public aaTimeZoneRange(int offset, DateTime utcStart, DateTime utcEnd)
        {
            m_offset = offset;
            // Start and end are stored as local times, shifted by one offset for the whole range,
            // so a range must not cross a DST change. ConvertToRanges splits ranges at each change
            // for that reason.
            m_start = utcStart.AddMinutes(m_offset);
            m_end = utcEnd.AddMinutes(m_offset);
        }

        /// <summary>
        /// Description:
        /// Constructor for the TimeZoneRange class.
        /// </summary>
        /// <param name="zone">TimeZone object containing offset information.</param>
        /// <param name="utcStart">DataTime object representing start time in UTC.</param>
        /// <param name="utcEnd">DataTime object representing end time in UTC.</param>
        public aaTimeZoneRange(aaTimeZone zone, DateTime utcStart, DateTime utcEnd)
            : this(zone.OffsetAtUtc(utcStart), utcStart, utcEnd)
        {
        }

        /// <summary>
        /// Returns all the details of this object in string format.
        /// </summary>
        /// <returns>string.</returns>
        public override string ToString()
        {
            return (Start.ToString() + " " + End.ToString() + " " + Offset.ToString());
        }

        /// <summary>
        /// Start time of the TimeZoneRange.
        /// </summary>
        public DateTime Start
        {
            get { return m_start; }
        }

        /// <summary>
        /// End time of the TimeZoneRange.
        /// </summary>
        public DateTime End
        {
            get { return m_end; }
        }

        /// <summary>
        /// UTC Offset of the TimeZoneRange.
        /// </summary>
        public int Offset
        {
            get { return m_offset; }
        }
    }
}
