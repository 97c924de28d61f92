/*
 * Tests check zones read from the machine registry through aaTimeZone: minute offsets, daylight
 * flags, yearly change times as strings, conversion between local and UTC across a change,
 * splitting a UTC span into ranges of one offset, and lookups in aaTimeZoneList. Tests that
 * compare formatted dates switch the thread culture to invariant and restore it in finally, so the
 * expected "MM/dd/yyyy HH:mm" text does not depend on the machine's culture. ZoneOfOwn deletes its
 * registry key before the returned zone is used, so the zone must have read its rules in the
 * constructor. The last test covers the chart quality factor cached in a static field of
 * aaTrendDataBestFitList.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Threading;
using ElleLix.HistClient.Util;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The zones are the registry stand-in's: Mono lists registry keys by lowercase name. The test
/// run sets the machine to Eastern time.
/// </summary>
public class TimeZoneTests
{
    static readonly aaTimeZone Eastern = new aaTimeZone("eastern standard time");
    static readonly aaTimeZone Sydney = new aaTimeZone("aus eastern standard time");

    /// <summary>
    /// Ranges hold an offset in minutes and local Start and End times, as the worked values in
    /// ConvertToRangesSplitsAtEachThreshold show.
    /// </summary>
    static void AssertRange(aaTimeZoneRange range, int offset, DateTime start, DateTime end)
    {
        Assert.Equal(offset, range.Offset);
        Assert.Equal(start, range.Start);
        Assert.Equal(end, range.End);
    }

    [Fact]
    public void ZonesReadFromTheRegistry()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            // Offsets are minutes east of UTC, so -300 is UTC-5 and -240 is the daylight UTC-4.
            Assert.Equal(-300, Eastern.StandardOffset);
            Assert.Equal(-240, Eastern.DaylightOffset);
            Assert.True(Eastern.DstObserved);
            // Sydney is reversed because its daylight start in October falls after its end in
            // April within one calendar year.
            Assert.False(Eastern.DstReversed);
            // Second Sunday of March 2025 is the 9th and first Sunday of November is the 2nd, both
            // at the local 02:00.
            Assert.Equal("03/09/2025 02:00", Eastern.StartForYear(2025));
            Assert.Equal("11/02/2025 02:00", Eastern.EndForYear(2025));

            Assert.Equal(600, Sydney.StandardOffset);
            Assert.True(Sydney.DstReversed);
            Assert.Equal("10/05/2025 02:00", Sydney.StartForYear(2025));
            // Sydney's end is at 03:00 daylight time on the first Sunday of April 2025, the 6th.
            Assert.Equal("04/06/2025 03:00", Sydney.EndForYear(2025));

            aaTimeZone utc = new aaTimeZone("utc");
            Assert.False(utc.DstObserved);
            Assert.False(utc.DstReversed);
            // A zone without daylight time gives an empty start string.
            Assert.Equal("", utc.StartForYear(2025));
            Assert.Equal("Coordinated Universal Time", utc.Name);
            Assert.Equal(0, utc.Offset);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
        // An unknown registry name makes the constructor throw, checked after the culture is
        // restored.
        Assert.Throws<NullReferenceException>(() => new aaTimeZone("nowhere standard time"));
    }

    /// <summary>
    /// Reads a zone of UTC-4 with an hour of daylight time that ends and starts at the given hour
    /// of the given Sunday of a month (5 is the last), written into the test copy of the registry
    /// and removed after.
    /// </summary>
    static aaTimeZone ZoneOfOwn(short endMonth, short endSunday, short endHour, short startMonth, short startSunday, short startHour)
    {
        // Shorts in the Windows TZI layout: bias 240 (UTC-4), standard bias 0, daylight bias -60
        // as two little-endian halves, then standard and daylight dates as SYSTEMTIME with day of
        // week 0 for Sunday and the day field giving which Sunday.
        short[] tzi = { 240, 0, 0, 0, -60, -1, 0, endMonth, 0, endSunday, endHour, 0, 0, 0, 0, startMonth, 0, startSunday, startHour, 0, 0, 0 };
        const string key = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones\own standard time";
        try
        {
            RegistryKey zone = Registry.LocalMachine.CreateSubKey(key);
            zone.SetValue("Display", "(UTC-04:00) Own");
            zone.SetValue("Std", "Own Standard Time");
            zone.SetValue("Dlt", "Own Daylight Time");
            zone.SetValue("TZI", tzi.SelectMany(BitConverter.GetBytes).ToArray());
            zone.Close();
            return new aaTimeZone("own standard time");
        }
        finally
        {
            // Runs even when the constructor throws; false keeps it quiet when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }
    }

    [Fact]
    public void ThresholdsAtMidnightAndOnTheLastSundayOfDecember()
    {
        // Paraguay's rules of 2022: daylight time ends on the fourth Sunday of March and starts
        // on the first Sunday of October, both at midnight.
        aaTimeZone midnight = ZoneOfOwn(3, 4, 0, 10, 1, 0);
        // Daylight time starts on the last Sunday of December; December 2025 has only four Sundays
        // (7, 14, 21, 28), so 5 must resolve to the 28th.
        aaTimeZone december = ZoneOfOwn(3, 1, 2, 12, 5, 2);
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            // March 2022 Sundays are 6, 13, 20, 27, so the fourth is the 27th; October's first is
            // the 2nd.
            Assert.Equal("03/27/2022 00:00", midnight.EndForYear(2022));
            Assert.Equal("10/02/2022 00:00", midnight.StartForYear(2022));
            Assert.Equal("12/28/2025 02:00", december.StartForYear(2025));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
        // 23:30 is still standard time, so adding four hours gives 03:30; 01:30 after the midnight
        // start is daylight, so three hours give 04:30.
        Assert.Equal(new DateTime(2022, 10, 2, 3, 30, 0), midnight.ToUtc(new DateTime(2022, 10, 1, 23, 30, 0)));
        Assert.Equal(new DateTime(2022, 10, 2, 4, 30, 0), midnight.ToUtc(new DateTime(2022, 10, 2, 1, 30, 0)));
    }

    [Fact]
    public void ConvertToRangesSplitsAtEachThreshold()
    {
        // Inputs are UTC and range bounds come out in local time.
        ArrayList ranges = Eastern.ConvertToRanges(new DateTime(2025, 3, 8, 12, 0, 0), new DateTime(2025, 11, 3, 12, 0, 0));
        Assert.Equal(3, ranges.Count);
        // 12:00 UTC minus five hours is 07:00 local.
        AssertRange((aaTimeZoneRange)ranges[0], -300, new DateTime(2025, 3, 8, 7, 0, 0), new DateTime(2025, 3, 9, 2, 0, 0));
        AssertRange((aaTimeZoneRange)ranges[1], -240, new DateTime(2025, 3, 9, 3, 0, 0), new DateTime(2025, 11, 2, 2, 0, 0));
        // The third range starts at 01:00, so the repeated hour 01:00–02:00 lies in both later
        // ranges, while the skipped hour 02:00–03:00 of March lies in none.
        AssertRange((aaTimeZoneRange)ranges[2], -300, new DateTime(2025, 11, 2, 1, 0, 0), new DateTime(2025, 11, 3, 7, 0, 0));

        // Sydney's daylight period runs over the new year.
        ranges = Sydney.ConvertToRanges(new DateTime(2024, 12, 31, 0, 0, 0), new DateTime(2025, 4, 6, 0, 0, 0));
        // Only two ranges because the span starts inside daylight time that began the previous
        // October.
        Assert.Equal(2, ranges.Count);
        // 00:00 UTC plus eleven hours is 11:00 local; the daylight range ends at 03:00 local while
        // the standard one starts at 02:00.
        AssertRange((aaTimeZoneRange)ranges[0], 660, new DateTime(2024, 12, 31, 11, 0, 0), new DateTime(2025, 4, 6, 3, 0, 0));
        AssertRange((aaTimeZoneRange)ranges[1], 600, new DateTime(2025, 4, 6, 2, 0, 0), new DateTime(2025, 4, 6, 10, 0, 0));

        // A zone without changes yields one range for a whole year.
        Assert.Single(new aaTimeZone("utc").ConvertToRanges(new DateTime(2025, 1, 1), new DateTime(2026, 1, 1)));
    }

    [Fact]
    public void ToUtcAndFromUtcAcrossAChange()
    {
        // 06:59 UTC minus five hours is 01:59; from 07:00 UTC minus four hours gives 03:00, so no
        // 02:xx local time is produced.
        Assert.Equal(new DateTime(2025, 3, 9, 1, 59, 0), Eastern.FromUtc(new DateTime(2025, 3, 9, 6, 59, 0)));
        Assert.Equal(new DateTime(2025, 3, 9, 3, 0, 0), Eastern.FromUtc(new DateTime(2025, 3, 9, 7, 0, 0)));
        // 01:30 is standard and adds five hours; 03:30 is daylight and adds four.
        Assert.Equal(new DateTime(2025, 3, 9, 6, 30, 0), Eastern.ToUtc(new DateTime(2025, 3, 9, 1, 30, 0)));
        Assert.Equal(new DateTime(2025, 3, 9, 7, 30, 0), Eastern.ToUtc(new DateTime(2025, 3, 9, 3, 30, 0)));
        Assert.Equal(new DateTime(2025, 1, 15, 13, 0, 0), Sydney.FromUtc(new DateTime(2025, 1, 15, 2, 0, 0)));
        // January is summer daylight time in Sydney and July is not.
        Assert.True(Sydney.DateTimeUtcInDst(new DateTime(2025, 1, 15)));
        Assert.False(Sydney.DateTimeUtcInDst(new DateTime(2025, 7, 15)));
    }

    [Fact]
    public void TimeZoneListOrderLookupsAndLocalZone()
    {
        aaTimeZoneList list = new aaTimeZoneList();
        // The expected order is not alphabetical by registry name; it follows the offsets -300, 0
        // and 600.
        Assert.Equal(new[] { "eastern standard time", "utc", "aus eastern standard time" }, list.DisplayList.Select(z => z.RegistryName));
        Assert.Equal(Sydney, list.GetTimeZoneByRegistryName("aus eastern standard time"));
        Assert.Equal(Sydney, list.GetTimeZoneByStandardNameAndOffset("AUS Eastern Standard Time", 600));
        // 660 is Sydney's daylight offset, so matching needs the standard offset and a miss gives
        // null.
        Assert.Null(list.GetTimeZoneByStandardNameAndOffset("AUS Eastern Standard Time", 660));
        Assert.Equal(Eastern, list.LocalTimeZone);
        Assert.True(Eastern.IsLocalTimeZone);
        Assert.False(Sydney.IsLocalTimeZone);
    }

    [Fact]
    public void ChartQualityFactorIsReadOnceAndClamped()
    {
        const string key = @"SOFTWARE\Galleto\TrendClient\WCFService";
        try
        {
            // With the key removed the factor falls back to 1; setting the cached field to 0
            // forces a fresh read.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            aaTrendDataBestFitList.m_qualityFactor = 0;
            Assert.Equal(1, aaTrendDataBestFitList.GetChartQualityFactor());

            RegistryKey settings = Registry.LocalMachine.CreateSubKey(key);
            settings.SetValue("ChartQualityFactor", "42");
            // Still 1 because the earlier result is cached until the field is reset to 0.
            Assert.Equal(1, aaTrendDataBestFitList.GetChartQualityFactor());
            aaTrendDataBestFitList.m_qualityFactor = 0;
            Assert.Equal(42, aaTrendDataBestFitList.GetChartQualityFactor());

            settings.SetValue("ChartQualityFactor", "250");
            aaTrendDataBestFitList.m_qualityFactor = 0;
            // 250 is clamped to 100.
            Assert.Equal(100, aaTrendDataBestFitList.GetChartQualityFactor());

            settings.SetValue("ChartQualityFactor", "many");
            aaTrendDataBestFitList.m_qualityFactor = 0;
            // A non-numeric value falls back to 1.
            Assert.Equal(1, aaTrendDataBestFitList.GetChartQualityFactor());
            settings.Close();
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            // Clears the cache so other tests read the factor afresh.
            aaTrendDataBestFitList.m_qualityFactor = 0;
        }
    }
}
