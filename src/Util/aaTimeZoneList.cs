using System;
using System.Collections;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Globalization;
using ElleLix.Diagnostics;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// aaTimeZoneList constructs a hashlist of all the timezones in the registry.
    /// </summary>
    public class aaTimeZoneList
    {
        private Hashtable m_byRegistryName;
        private Hashtable m_byStandardName;
        private SortedList m_inDisplayOrder;

        private const string TIMEZONEREGISTRYPATH = @"SYSTEM\CurrentControlSet\Control\TimeZoneInformation\";

        private static aaTimeZone m_timeZone;

        /// <summary>
        /// Constructor for the TimeZone list.
        /// </summary>
        public aaTimeZoneList()
        {
            /* 
             * Build our hashtables for quick access by both
             * display name and standard name and offset.
             */
            aaTimeZone[] zones = aaTimeZone.GetTimeZones();
            m_byRegistryName = new Hashtable(zones.Length);
            m_byStandardName = new Hashtable(zones.Length);
            m_inDisplayOrder = new SortedList(zones.Length);

            foreach (aaTimeZone zone in zones)
            {
                try
                {
                    m_byRegistryName.Add(zone.RegistryName, zone);
                }
                catch (Exception)
                {
                }
 
                try
                {
                    // Zones can share a standard name and offset; the later duplicate is dropped
                    // without notice, so a lookup returns the first zone the registry listed.
                    m_byStandardName.Add(OffsetToKey(zone.StandardOffset) + zone.StandardName, zone);
                }
                catch (Exception)
                {
                }

                try
                {
                    // The offset prefix sorts the display list by standard offset first and then
                    // by display name; a duplicate key is skipped in the same way.
                    m_inDisplayOrder.Add(OffsetToKey(zone.StandardOffset) + zone.DisplayName, zone);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Description:
        /// All the time zones, ordered by offset and display name.
        /// </summary>
        public aaTimeZone[] DisplayList
        {
            get
            {
                aaTimeZone[] lst = new aaTimeZone[m_inDisplayOrder.Count];
                m_inDisplayOrder.Values.CopyTo(lst, 0);
                return (lst);
            }
        }

        /// <summary>
        /// Description:
        /// Return an aaTimeZone object based on the Registry Key Name (File Name).
        /// </summary>
        /// <param name="registryName">Registry Name.</param>
        /// <returns>aaTimeZone object.</returns>
        public aaTimeZone GetTimeZoneByRegistryName(string registryName)
        {
            return ((aaTimeZone)m_byRegistryName[registryName]);
        }

        /// <summary>
        /// Description:
        /// Return an aaTimeZone object based on the Standard Name and it's offset.
        /// </summary>
        /// <param name="standardName">Standard Name of the timezone.</param>
        /// <param name="standardOffset">Standard Offset of the timezone.</param>
        /// <returns>aaTimeZone object.</returns>
        public aaTimeZone GetTimeZoneByStandardNameAndOffset(string standardName, int standardOffset)
        {            
            return ((aaTimeZone)m_byStandardName[OffsetToKey(standardOffset) + standardName]);
        }

        /// <summary>
        /// Description:
        /// Return an aaTimeZone object representing the local time zone.
        /// </summary>
        public aaTimeZone LocalTimeZone
        {
            get
            {
                // The result is held in a static field, so it is found once per process and later
                // changes to the machine time zone are not seen. A failed search stays null and is
                // tried again on the next call.
                if (m_timeZone == null)
                {
                    //Match local to a time zone in our built in list.
                    string standardName = System.TimeZone.CurrentTimeZone.StandardName;
                    int standardOffset;
                    TimeSpan offset;
                    DaylightTime daylight = System.TimeZone.CurrentTimeZone.GetDaylightChanges(DateTime.Today.Year);
                    // When the zone has daylight saving, the offset is sampled at the DST end
                    // instant, which the framework reports at the standard offset, so a daylight
                    // offset is never used as the key.
                    if (daylight.Delta != TimeSpan.Zero)
                    {
                        offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(daylight.End);
                    }
                    else
                    {
                        offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Today);
                    }
                    standardOffset = Convert.ToInt32(offset.TotalMinutes);
                    m_timeZone = GetTimeZoneByStandardNameAndOffset(standardName, standardOffset);

                    
                    //If there is no directly matching timezone (possibly as it is not part of registry) then check based on base offset from registry.
                    if (m_timeZone == null)
                    {
                        // The fallbacks try the registry key name, the registry standard name, the
                        // TimeZoneInfo id, and then its standard name, each paired with the same
                        // offset. Names that differ only in spelling between these sources can
                        // still match.
                        standardName = GetCurrentTZTimeZoneKeyNameForMachine();
                        m_timeZone = GetTimeZoneByStandardNameAndOffset(standardName, standardOffset);
                    }

                
                    if (m_timeZone == null)
                    {
                        standardName = GetCurrentTZStandardNameForMachine();
                        m_timeZone = GetTimeZoneByStandardNameAndOffset(standardName, standardOffset);
                    }

                    if (m_timeZone == null)
                    {
                        standardName = System.TimeZoneInfo.Local.Id;
                        m_timeZone = GetTimeZoneByStandardNameAndOffset(standardName, standardOffset);
                    }

                    if (m_timeZone == null)
                    {
                        standardName = System.TimeZoneInfo.Local.StandardName;
                        m_timeZone = GetTimeZoneByStandardNameAndOffset(standardName, standardOffset);
                    }
                    if (m_timeZone == null)
                    {
                        Logger.LogError("Unable to find the local time zone of the machine.");
                    }
                }
                return (m_timeZone);
            }
        }

        private static string GetCurrentTZStandardNameForMachine()
        {
            string currentTZStandardNameForMachine = "";
            try
            {
                // Lets assert necessary registry permissions required to perform read only operations
                // under registry path SYSTEM\CurrentControlSet\Control\TimeZoneInformation
                RegistryPermission permission = new RegistryPermission(RegistryPermissionAccess.Read, TIMEZONEREGISTRYPATH);
                permission.Assert();

                RegistryKey key = Registry.LocalMachine.OpenSubKey(TIMEZONEREGISTRYPATH);
                // Trim('\0') removes NUL characters that can be left in registry strings.
                currentTZStandardNameForMachine = key.GetValue("StandardName").ToString().Trim('\0');
                key.Close();
            }
            catch (Exception exc)
            {
                Logger.LogTrace("Reading registry key 'StandardName' failed for the following reason" + exc.ToString());
            }
            finally
            {
                System.Security.CodeAccessPermission.RevertAssert();
            }

            // Returns an empty string on failure, which simply fails to match in the lookup.
            return currentTZStandardNameForMachine;
        }

        private static string GetCurrentTZTimeZoneKeyNameForMachine()
        {
            string currentTZTimeZoneKeyNameForMachine = "";
            try
            {
                // Lets assert necessary registry permissions required to perform read only operations
                // under registry path SYSTEM\CurrentControlSet\Control\TimeZoneInformation
                RegistryPermission permission = new RegistryPermission(RegistryPermissionAccess.Read, TIMEZONEREGISTRYPATH);
                permission.Assert();

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TIMEZONEREGISTRYPATH))
                {
                    currentTZTimeZoneKeyNameForMachine = key.GetValue("TimeZoneKeyName").ToString().Trim('\0');
                }
            }
            catch (Exception exc)
            {
                Logger.LogTrace("Reading registry key 'TimeZoneKeyName' failed for the following reason" + exc.ToString());
            }
            finally
            {
                System.Security.CodeAccessPermission.RevertAssert();
            }

            return currentTZTimeZoneKeyNameForMachine;
        }


        /// <summary>
        /// Translate offset in minutes to a key name
        /// for our table (shift it into the positive zone).
        /// </summary>
        /// <param name="offset">Time Zone Offset.</param>
        /// <returns>string representation of Key Value.</returns>
        private static string OffsetToKey(int offset)
        {
            // Adding 5000 makes every real offset a positive four-digit number, so keys sort as
            // strings in numeric order; -300 becomes "4700" and 60 becomes "5060".
            return ((5000 + offset).ToString(CultureInfo.InvariantCulture));
        }
    }
}
