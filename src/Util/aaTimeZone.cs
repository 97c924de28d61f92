using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using Microsoft.Win32;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// aaTimeZone describes any arbitrary timezone. It extends the .NET TimeZone class
    /// to provide better information about timezones other than the one in which the program is
    /// running, such as whether the timezone observes Daylight Savings time, and what the
    /// offset is in minutes.
    /// </summary>
    public class aaTimeZone
    {
        private string m_registryName;
        private string m_displayName;
        private string m_standardName;
        private string m_daylightName;

        private int m_standardOffset;
        private int m_daylightOffset;

        private aaTimeZoneThreshold m_dst_start;
        private aaTimeZoneThreshold m_dst_end;

        /// <summary>
        /// Registry path for the Time Zones.
        /// </summary>
        public static string TimeZoneInformationRegistryPath = @"SYSTEM\CurrentControlSet\Control\TimeZoneInformation";
        
        private static string TimeZoneRegistryPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones\";

        [PermissionSet(SecurityAction.Demand, Name = "Execution")]
        public aaTimeZone(string registryName)
        {
            // Lets assert necessary registry permissions required to perform read only operations
            // under registry path SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones\
            string configurationRegistryPath = Path.Combine(Registry.LocalMachine.Name, TimeZoneRegistryPath + registryName);
            RegistryPermission registryPermission = new RegistryPermission(RegistryPermissionAccess.Read, configurationRegistryPath);
            registryPermission.Assert();

            try
            {
                m_registryName = registryName;
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(TimeZoneRegistryPath + registryName);
                m_displayName = registryKey.GetValue("Display").ToString();
                m_standardName = registryKey.GetValue("Std").ToString();
                m_daylightName = registryKey.GetValue("Dlt").ToString();
                // The TZI value must hold at least 44 bytes, since the second threshold is read
                // from bytes 28 to 43; a shorter or missing value makes the reads below throw.
                byte[] tzi = registryKey.GetValue("TZI") as byte[];
                registryKey.Close();

                // The registry stores the bias as minutes to add to local time to reach UTC, so it
                // is negated here; for a bias of 300, baseUtcOffset is -300.
                int baseUtcOffset = -aaTimeZoneThreshold.GetInt(tzi, 0);
                // The standard and daylight biases are added to the base bias, so subtracting them
                // here keeps every offset in "UTC plus this equals local" form; a daylight bias of
                // -60 on a base of -300 gives -240.
                m_standardOffset = baseUtcOffset - aaTimeZoneThreshold.GetInt(tzi, 4);
                m_daylightOffset = baseUtcOffset - aaTimeZoneThreshold.GetInt(tzi, 8);

                // The DST end is written as a local daylight clock reading, so it is paired with
                // the daylight offset to turn it into UTC.
                m_dst_end = new aaTimeZoneThreshold(tzi, 12, m_daylightOffset);
                // The DST start is written as a local standard clock reading, so it is paired with
                // the standard offset.
                m_dst_start = new aaTimeZoneThreshold(tzi, 28, m_standardOffset);
            }
            finally
            {
                // Remove the stack walk and revert back to original state.
                CodeAccessPermission.RevertAssert();
            }
        }

        /// <summary>
        /// Object's string representation
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return m_displayName;
        }

        /// <summary>
        /// Object equality comparer
        /// </summary>
        /// <param name="obj">Object to which comparison done</param>
        /// <returns>True if both the objects are equal otherwise false</returns>
        public override bool Equals(object obj)
        {
            aaTimeZone timeZone = obj as aaTimeZone;
            if (null == timeZone)
            {
                return false;
            }
            // Equality and the hash code depend only on the registry name, so two objects read
            // from the same key are equal even if they were built at different times.
            return (this.m_registryName.Equals(timeZone.m_registryName));
        }

        /// <summary>
        /// Returns the hash code of the object.
        /// </summary>
        /// <returns>int.</returns>
        public override int GetHashCode()
        {
            return (m_registryName.GetHashCode());
        }

        /// <summary>
        /// Description:
        /// Provides the base UTC offset for the current time zone, as reported by Windows.
        /// This number is adjusted to all sub time zones, including both the dark and light
        /// time zones, when applicable.
        /// NOTE:
        /// This value is expressed in negatively, meaning that EST would have an offset of
        /// -300, and PST would have an offset of -480.
        /// </summary>
        public int StandardOffset
        {
            get { return m_standardOffset; }
        }

        /// <summary>
        /// Description:
        /// Provides the DST offset for the current time zone, as reported by Windows.
        /// </summary>
        /// 
        /// NOTE:
        /// This value is expressed in negatively, meaning that EST would have an offset of
        /// -300, and PST would have an offset of -480.
        public int DaylightOffset
        {
            get
            {
                return this.m_daylightOffset;
            }
        }

        /// <summary>
        /// Description:
        /// Determines whether or not Daylight Savings Time applies to the time zone.
        /// </summary>
        public bool DstObserved
        {
            get { return m_dst_start.Observed; }
        }

        /// <summary>
        /// Description:
        /// Determines if the DST start occurs after the DST end time.  In normal time zones,
        /// this is not the case, and when it occurs, causes problems for .NET time comparisons.
        /// Specifically, the Sao Paulo Brazil time zone, BRT, has a DST start of Midnight on
        /// the 3rd Sunday in February, and a DST end of Midnight on the 3rd Sunday in October.
        /// </summary>
        public bool DstReversed
        {
            get
            {
                if (DstObserved)
                {
                    // Both base values sit in year 1, so this comparison is by month first and
                    // then by the time within the month; a start month later than the end month
                    // marks a southern-hemisphere style zone.
                    return (m_dst_start.Base.CompareTo(m_dst_end.Base) > 0);
                }
                return false;
            }
        }

        /// <summary>
        /// Description:
        /// Name of the time zone in the Windows Registry.
        /// </summary>
        public string RegistryName
        {
            get { return m_registryName; }
        }

        /// <summary>
        /// Description:
        /// Expanded name of the time zone (This is unchanged whether in daylight savings time or not).
        /// </summary>
        public string DisplayName
        {
            get { return m_displayName; }
        }

        /// <summary>
        /// Description:
        /// Standard time name of the time zone.
        /// </summary>
        public string StandardName
        {
            get
            {
                return this.m_standardName; 
            }
        }

        /// <summary>
        /// Description:
        /// If the time in his time zone were now, would it be in DST?
        /// </summary>
        public bool InDaylightSavingsTime
        {
            get { return DateTimeUtcInDst(DateTime.UtcNow); }
        }

        /// <summary>
        /// Description:
        /// Finds whether the input time is in (Daylight saving time).
        /// </summary>
        /// <param name="when">Input time to check.</param>
        /// <returns>True if arbitrary time <paramref name="when"/> falls under daylight saving time.</returns>        
        public bool DateTimeUtcInDst(DateTime when)
        {
            if (!DstObserved)
            {
                return false;
            }

            if (DstReversed)
            {
                // In a reversed zone the daylight period wraps over the new year, so a time is in
                // DST if it comes after the end threshold or before the start threshold in its own
                // year.
                return (m_dst_end.LessThan(when) || (!m_dst_start.LessThan(when)));
            }
            // In a normal zone a time is in DST only when it falls after the end threshold and
            // before the start threshold of the same year.
            return (m_dst_end.LessThan(when) && (!m_dst_start.LessThan(when)));
        }

        /// <summary>
        /// Description:
        /// Expanded name of the time zone based on dst settings.
        /// </summary>
        public string Name
        {
            get
            {
                if (!InDaylightSavingsTime)
                {
                    return (m_standardName);
                }
                return (m_daylightName);
            }
        }

        /// <summary>
        /// Description:
        /// Difference in minutes from UTC.
        /// </summary>
        /// <remarks>
        /// UTC time plus this value is local time.
        /// 
        /// NOTE:
        /// This method takes into account whether or not the time zone is currently in daylight
        /// savings time, and returns the appropriate offset.
        /// 
        /// This value is expressed in negatively, meaning that EST would have an offset of
        /// -300, and PST would have an offset of -480.
        /// </remarks>
        public int Offset
        {
            get
            {
                if (!InDaylightSavingsTime)
                {
                    return (m_standardOffset);
                }
                return (m_daylightOffset);
            }
        }

        /// <summary>
        /// Description:
        /// Return the local time zone start DateTime for a given year.
        /// </summary>
        /// <param name="year">For which year we need to evaluate the local time zone start DateTime for a given year?</param>
        /// <returns>The local time zone start date and time.</returns>
        public string StartForYear(int year)
        {
            return m_dst_start.ForYear(year);
        }

        /// <summary>
        /// Get the local time zone end DateTime for a given year.
        /// </summary>
        /// <param name="year">For which year we need to evaluate the local time zone end DateTime for a given year?</param>
        /// <returns>The local time zone end date and time.</returns>
        public string EndForYear(int year)
        {
            return m_dst_end.ForYear(year);
        }

        /// <summary>
        /// Description:
        /// converts the given universal time to local time.
        /// </summary>
        /// <param name="utc">Time to convert.</param>
        /// <returns>Time in local timeZone format.</returns>
        public DateTime FromUtc(DateTime utc)
        {
            return utc.AddMinutes(OffsetAtUtc(utc));
        }

        /// <summary>
        /// Description:
        /// converts the time of the given local time to universal time.
        /// </summary>
        /// <param name="dateTime">Local time to convert.</param>
        /// <returns>The Time in Universal timezone.</returns>
        public DateTime ToUtc(DateTime dateTime)
        {
            // Try the daylight offset first and keep it only if the UTC result actually falls in
            // DST; otherwise fall back to the standard offset. A local time that occurs twice at
            // the changeover resolves to the daylight reading.
            DateTime dst = dateTime.AddMinutes(-m_daylightOffset);
            if (DateTimeUtcInDst(dst))
            {
                return (dst);
            }
            return (dateTime.AddMinutes(-m_standardOffset));
        }

        /// <summary>
        /// Property to get whether this object holds local machine time zone.
        /// </summary>
        /// <value>Returns true if this object is same as local machine time zone otherwise false.</value>
        public bool IsLocalTimeZone
        {
            // Building the list reads every zone from the registry on each call, although the
            // local zone it compares against is cached once per process.
            get
            {
                aaTimeZoneList timeZoneList = new aaTimeZoneList();
                return (Equals(timeZoneList.LocalTimeZone));
            }
        }

        /// <summary>
        /// This method breaks up the range into subranges with different time offsets (UTC) to account for Daylight Savings Time times.
        /// </summary>
        /// <param name="start">Start time of the range.</param>
        /// <param name="end">End time of the range.</param>
        /// <returns>List containing time based on different offsets(UTC)</returns>
        public ArrayList ConvertToRanges(DateTime start, DateTime end)
        {
            ArrayList ranges = new ArrayList();
            if (DstObserved)
            {
                // Each pass starts a new sub-range at the next threshold after the current start.
                // The loop stops once the threshold reaches or passes end, so the last piece
                // always closes at end. If end is before start, one range with those bounds is
                // returned.
                for (DateTime next = NextThreshold(start); end.CompareTo(next) > 0; next = NextThreshold(start))
                {
                    ranges.Add(new aaTimeZoneRange(this, start, next));
                    start = next;
                }
                ranges.Add(new aaTimeZoneRange(this, start, end));
            }
            else
            {
                ranges.Add(new aaTimeZoneRange(this, start, end));
            }

            return (ranges);
        }

        /// <summary>
        /// Description:
        /// Find offset according to Utc time.
        /// </summary>
        /// <param name="utc">input utc time.</param>
        /// <returns>Offset according to the Utc time.</returns>
        internal int OffsetAtUtc(DateTime utc)
        {
            if (!DateTimeUtcInDst(utc))
            {
                return (m_standardOffset);
            }
            return (m_daylightOffset);
        }

        /// <summary>
        /// A utility function to evaluate what will be the next threshold point for breaking
        /// the range if DST is obsersverd.
        /// THe next threshold may lie on some other year too if this year's threshold from <paramref name="utc"/> is already passed.
        /// </summary>
        /// <param name="utc">Time for which we are searching for next threshold.</param>
        /// <returns>The next threshold.</returns>
        private DateTime NextThreshold(DateTime utc)
        {
            DateTime start = m_dst_start.GetUtcDateTimeInYear(utc.Year);
            DateTime end = m_dst_end.GetUtcDateTimeInYear(utc.Year);
            // Return the earlier of this year's two thresholds that are still after utc; if both
            // have passed, return the earlier threshold of the next year.
            if (end.CompareTo(utc) > 0)
            {
                if ((start.CompareTo(utc) > 0) && (end.CompareTo(start) > 0))
                {
                    return (start);
                }
                return (end);
            }
            if (start.CompareTo(utc) > 0)
            {
                return (start);
            }
            start = m_dst_start.GetUtcDateTimeInYear(utc.Year + 1);
            end = m_dst_end.GetUtcDateTimeInYear(utc.Year + 1);
            if (end.CompareTo(start) > 0)
            {
                return (start);
            }
            return (end);
        }

        /// <summary>
        /// Description:
        /// Build a list of all the timezones (This list is built from the time
        /// zones defined in the system registry).
        /// </summary>
        /// <returns>TimeZoneList.</returns>
        [PermissionSet(SecurityAction.Demand, Name = "Execution")]
        public static aaTimeZone[] GetTimeZones()
        {
            // Lets assert necessary registry permissions required to perform read only operations
            // under registry path SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones\
            string registryPath = Path.Combine(Registry.LocalMachine.Name, TimeZoneRegistryPath);
            RegistryPermission registryPermission = new RegistryPermission(RegistryPermissionAccess.Read, registryPath);
            registryPermission.Assert();

            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(TimeZoneRegistryPath);
                string[] names = key.GetSubKeyNames();
                key.Close();

                // Building each zone reads its own key, so one zone key without Display, Std, Dlt
                // or TZI values makes the whole list throw.
                aaTimeZone[] timeZones = new aaTimeZone[names.Length];
                for (int idx = 0; idx < names.Length; ++idx)
                {
                    timeZones[idx] = new aaTimeZone(names[idx]);
                }

                return (timeZones);
            }
            finally
            {
                // Remove the stack walk and revert back to original state.
                CodeAccessPermission.RevertAssert();
            }
        }
    }
}
