/*
 * Tests cover aaTrendDataBestFitList splitting a time span into equal intervals and finding the
 * interval holding a time, aaTrendDataBestFit tracking first, last, minimum and maximum samples of
 * one interval, and the comparer that matches a time to an interval. Lists are built by setting
 * public fields through List, and SetupList must succeed before GetAt or GetIntervalData return
 * intervals.
 */
using System;
using ElleLix.HistClient.Util;
using Xunit;

public class TrendBestFitTests
{
    static readonly DateTime T0 = new DateTime(2025, 1, 15, 12, 0, 0);

    static aaTrendDataBestFitList List(DateTime start, DateTime end, int intervals)
    {
        return new aaTrendDataBestFitList { m_timeStart = start, m_timeEnd = end, m_numIntervalsDesired = intervals };
    }

    [Fact]
    public void SetupListSplitsTheRangeAndFindsTheIntervalOfATime()
    {
        aaTrendDataBestFitList list = List(T0, T0.AddSeconds(10), 10);
        // Ten seconds over ten intervals gives 1000 ms each; every interval but the last ends 1 ms
        // before the next starts, and the last ends exactly at the range end.
        Assert.Equal(0, list.SetupList());
        Assert.Equal(10, list.GetRecordCount());
        Assert.Equal(T0.AddMilliseconds(999), list.GetAt(0).m_timeEnd);
        Assert.Equal(T0.AddMilliseconds(1000), list.GetAt(1).m_timeStart);
        Assert.Equal(T0.AddSeconds(10), list.GetAt(9).m_timeEnd);

        // 1500 ms falls in the second interval, 1000 to 1999 ms.
        aaTrendDataBestFit interval = list.GetIntervalData(T0.AddMilliseconds(1500));
        Assert.Same(list.GetAt(1), interval);
        interval.AssignValue(T0.AddMilliseconds(1500), 3.0);
        Assert.Same(interval, list.GetIntervalData(T0.AddMilliseconds(1500)));
        // The range end itself belongs to the last interval.
        Assert.Same(list.GetAt(9), list.GetIntervalData(T0.AddSeconds(10)));
        Assert.Null(list.GetIntervalData(T0.AddTicks(9995000)));
        Assert.Null(list.GetIntervalData(T0.AddSeconds(11)));
        // Counts the one sample assigned through the interval.
        Assert.Equal(1, list.GetNumberSamplesSeen());
    }

    [Fact]
    public void EmptyOrReversedRangeGivesMinusOne()
    {
        aaTrendDataBestFitList reversed = List(T0, T0.AddSeconds(-1), 5);
        // A reversed span builds no intervals, so lookups give null.
        Assert.Equal(-1, reversed.SetupList());
        Assert.Equal(0, reversed.GetRecordCount());
        Assert.Null(reversed.GetIntervalData(T0));
        // A zero-length span or zero intervals also fail with -1.
        Assert.Equal(-1, List(T0, T0, 5).SetupList());
        Assert.Equal(-1, List(T0, T0.AddSeconds(1), 0).SetupList());
    }

    [Fact]
    public void AssignValueReturnsWhatTheSampleChanged()
    {
        aaTrendDataBestFit fit = new aaTrendDataBestFit();
        // Expected codes: 1 for the first sample, 2 for a new maximum, 3 for a new minimum, 4 for
        // a sample both earliest and maximum, 5 for one both latest and minimum, 0 when nothing
        // changes.
        Assert.Equal(1, fit.AssignValue(T0.AddSeconds(5), 10.0));
        Assert.Equal(5, fit.AssignValue(T0.AddSeconds(9), 5.0));
        Assert.Equal(4, fit.AssignValue(T0.AddSeconds(1), 20.0));
        Assert.Equal(2, fit.AssignValue(T0.AddSeconds(6), 30.0));
        Assert.Equal(3, fit.AssignValue(T0.AddSeconds(7), 0.5, 0));
        Assert.Equal(0, fit.AssignValue(T0.AddSeconds(8), 10.0));

        Assert.Equal(30.0, fit.m_maxValue);
        Assert.Equal(0.5, fit.m_minValue);
        Assert.Equal(0, fit.m_minValueQuality);
        // The last sample used the default quality, 192, while the minimum kept its explicit 0.
        Assert.Equal(192, fit.m_lastValueQuality);
        Assert.Equal(20.0, fit.m_firstValue);
        Assert.Equal(5.0, fit.m_lastValue);
        Assert.Equal(6, fit.m_numValuesSeen);

        // Indexes count samples in arrival order from 0: the 0.5 came fifth and the 30 fourth.
        Assert.Equal(4UL, fit.m_minIndex);
        Assert.Equal(3UL, fit.m_maxIndex);

        // After Reset the next sample is again the first and both indexes return to 0.
        fit.Reset();
        Assert.Equal(1, fit.AssignValue(T0, 100.0));
        Assert.Equal(100.0, fit.m_minValue);
        Assert.Equal(0UL, fit.m_minIndex);
        Assert.Equal(0UL, fit.m_maxIndex);
    }

    [Fact]
    public void ComparerMatchesAStartInsideAnInterval()
    {
        aaTrendDataBestFitComparer comparer = new aaTrendDataBestFitComparer();
        aaTrendDataBestFit interval = new aaTrendDataBestFit { m_timeStart = T0, m_timeEnd = T0.AddSeconds(1) };
        // A probe start equal to the interval's end still matches; later starts compare negative,
        // earlier ones positive, and null orders first.
        Assert.Equal(0, comparer.Compare(interval, new aaTrendDataBestFit { m_timeStart = T0.AddSeconds(1) }));
        Assert.True(comparer.Compare(interval, new aaTrendDataBestFit { m_timeStart = T0.AddSeconds(2) }) < 0);
        Assert.True(comparer.Compare(interval, new aaTrendDataBestFit { m_timeStart = T0.AddSeconds(-1) }) > 0);
        Assert.Equal(-1, comparer.Compare(null, interval));
        Assert.Equal(1, comparer.Compare(interval, null));
    }
}
