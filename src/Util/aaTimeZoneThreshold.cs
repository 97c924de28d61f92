using System;

namespace ElleLix.HistClient.Util
{
    internal class aaTimeZoneThreshold
    {
        private DateTime m_base;
        private bool m_observed;
        private bool m_absolute;
        private int m_dayOfWeek;
        private int m_day;
        private int m_utcOffset;

        /// <summary>
        /// Initializes a new instance of the <see cref="aaTimeZoneThreshold"/> class which represents either start or end DST date-time for a
        /// timezone.
        /// </summary>
        /// <param name="tzi">Array which has the TZI registry data of the timezone.</param>
        /// <param name="offset">The offset position in the array from where the actual threshold data should start.</param>
        /// <param name="utcOffset">The UTC offset.</param>
        public aaTimeZoneThreshold(byte[] tzi, int offset, int utcOffset)
        {
            m_utcOffset = utcOffset;
            int month = GetShort(tzi, offset + 2);
            // A month of zero means no DST; the other fields are then left at their defaults.
            if (m_observed = (month != 0))
            {
                
                // Year 1 is a placeholder date that GetDateTimeInYear later moves forward to the
                // wanted year.
                m_base = new DateTime(1, month,
                                      1 /* weekday format,unspecified day*/,
                                      GetShort(tzi, offset + 8) /* hour */,
                                      GetShort(tzi, offset + 10) /* min */,
                                      GetShort(tzi, offset + 12) /* sec */,
                                      GetShort(tzi, offset + 14) /* milliSec */);
                m_dayOfWeek = GetShort(tzi, offset + 4);
 
                m_day = GetShort(tzi, offset + 6);
                // When the absolute flag is set, the day field is a day of the month and is added
                // here; otherwise it is an occurrence number of the weekday, resolved for each
                // year.
                if (m_absolute = ((GetShort(tzi, offset)) != 0))
                        m_base = m_base.AddDays(m_day - 1);

        }
        }

        /// <summary>
        /// String representation of the DST time.
        /// </summary>
        /// <returns>String representation of the TimeZoneDstTime object.</returns>
        public override string ToString()
        {
            return (ForYear(DateTime.Now.Year));
        }

        /// <summary>
        /// Whether we observe the tmezone or not.
        /// </summary>
        public bool Observed
        {
            get { return m_observed; }
        }

        /// <summary>
        /// Evaluate the date and time for the threshold represented by this obejct instance.
        /// </summary>
        /// <param name="year">Year for which this object's threshold DateTime is evaluated.</param>
        /// <returns>Evaluated date and time.</returns>
        public DateTime GetDateTimeInYear(int year)
        {
            DateTime dt = m_base.AddYears(year - 1);
            if (!m_absolute)
            {
                // This moves to the first wanted weekday of the month and then forward by whole
                // weeks; an occurrence of 5 means the last one, so a date that spills into the
                // next month is pulled back one week.
                dt = dt.AddDays((7 + m_dayOfWeek - (int)dt.DayOfWeek) % 7 + (m_day - 1) * 7);
                if (dt.Month != m_base.Month)
                {
                    dt = dt.AddDays(-7);
                }
            }
            return dt;
        }

        /// <summary>
        /// Evaluate the UTC date and time for the threshold represented by this obejct instance.
        /// </summary>
        /// <param name="year">Year for which this object's threshold UTC DateTime is evaluated.</param>
        /// <returns>Evaluated UTC date and time.</returns>
        public DateTime GetUtcDateTimeInYear(int year)
        {
            DateTime dt = GetDateTimeInYear(year);
            // The stored offset is local minus UTC, so subtracting it gives UTC.
            return (dt.AddMinutes(-m_utcOffset));
        }

        /// <summary>
        /// Determine if the supplied date and time is less than the DST time date-time for the
        /// year represented by the given date and time.
        /// </summary>
        /// <param name="when">Given date and time.</param>
        /// <returns>True if supplied date-time is less than DST date-time, else false.</returns>
        public bool LessThan(DateTime when)
        {
            DateTime dst = GetUtcDateTimeInYear(when.Year);
            return (dst.CompareTo(when) > 0);
        }

        /// <summary>
        /// Utility function to parse the registry data to compute the offset value.
        /// </summary>
        /// <param name="a">Array which has the TZI registry data of the timezone.</param>
        /// <param name="offset">Offset position in the array from where we having to extract a integer
        /// </param>
        /// <returns>Integer representing the parsed value from array.</returns>
        public static int GetInt(byte[] a, int offset)
        {
            // Joins two little-endian 16-bit halves; masking the low half stops its sign bit from
            // spreading into the high half.
            return (GetShort(a, offset + 2) << 16) | (0xffff & GetShort(a, offset));
        }

        /// <summary>
        /// Utility function to parse the registry data to compute the offset value.
        /// </summary>
        /// <param name="a">Array which has the TZI registry data of the timezone.</param>
        /// <param name="offset">Offset position in the array from where we having to extract a
        /// short(int 16) value.</param>
        /// <returns>short(int16) representing the parsed value from array </returns>
        public static short GetShort(byte[] a, int offset)
        {
            return (short)((a[offset + 1] << 8) + a[offset]);
        }

        /// <summary>
        /// Description:
        /// Returns the threshold DST DateTime for a given year as a formatted string.
        /// </summary>
        /// <param name="year">For which year we need to evaluate the DST DateTime for a given year?</param>
        /// <returns>Evaluated DST date and time formatted as string.</returns>
        internal string ForYear(int year)
        {
            if (m_observed)
            {
                DateTime dt = GetDateTimeInYear(year);
                return (dt.ToShortDateString() + " " + dt.ToShortTimeString());
            }
            return ("");
        }

        /// <summary>
        /// Internal property to get the base date and time of the threshold.
        /// </summary>
        /// <returns>Base date and time of the threshold.</returns>
        internal DateTime Base
        {
            get { return m_base; }
        }


    }
}
