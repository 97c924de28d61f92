/*
 * Checks the option lists that aaPopulationServer builds for retrieval modes, state calculations,
 * quality rules, analog filters, timestamp rules and interpolation types. Each list is an array of
 * aaStringObjectPair whose Object is the enum value and whose ToString gives display text, so
 * Values reduces a list to its enum values for comparison. Boolean arguments add or drop entries
 * such as ApplicationSetting or ServerDefault, and the retrieval-mode list also depends on the
 * logged-on server's version and the ExpectedUI value, with servers set up through Historian.LogOn
 * at versions 8.0, 9.0 and 10.2.
 */
using System.Linq;
using ElleLix.HistClient.Database;
using ElleLix.HistClient.Util;
using Xunit;

public class OptionListTests
{
    /// <summary>
    /// Casts every element to aaStringObjectPair, so an array holding any other type throws
    /// InvalidCastException here.
    /// </summary>
    static object[] Values(object[] pairs)
    {
        return pairs.Cast<aaStringObjectPair>().Select(p => p.Object).ToArray();
    }

    [Fact]
    public void RetrievalModesWithoutServerAreTheFullListsWithText()
    {
        // With a null server, both flags false and InSql10 the list has 12 modes, none of them
        // RoundTrip, and the fifth is BestFit with the text Best fit.
        object[] modes = aaPopulationServer.GetRetrievalModes(null, false, false, ExpectedUI.InSql10);
        Assert.Equal(12, modes.Length);
        Assert.DoesNotContain(aaRetrievalMode.RoundTrip, Values(modes));
        aaStringObjectPair bestFit = (aaStringObjectPair)modes[4];
        Assert.Equal(aaRetrievalMode.BestFit, bestFit.Object);
        Assert.Equal("Best fit", bestFit.ToString());
        // Creating and disposing a localizer for that resource must leave the text unchanged, so
        // LocalizeRetrievalMode still gives Best fit afterwards.
        using (aaLocalizer.GetLocalizer("ElleLix.HistClient.CommonTypes.LocalizationDB"))
        {
        }
        Assert.Equal("Best fit", aaTag.LocalizeRetrievalMode(aaRetrievalMode.BestFit));
        Assert.All(modes.Cast<aaStringObjectPair>(), p => Assert.False(string.IsNullOrEmpty(p.DisplayString)));

        // With both flags true and no server the list shrinks to four modes, ending with
        // ApplicationSetting.
        Assert.Equal(new object[] { aaRetrievalMode.Cyclic, aaRetrievalMode.Delta, aaRetrievalMode.Full, aaRetrievalMode.ApplicationSetting },
            Values(aaPopulationServer.GetRetrievalModes(null, true, true, ExpectedUI.InSql10)));
    }

    [Fact]
    public void RetrievalModesFollowTheServerVersionAndExpectedUI()
    {
        // A version 8.0 server gets three modes under the same flags, one fewer than with no
        // server, because Full is absent.
        IServerInterface old = Historian.LogOn("options-old", "8.0");
        Assert.Equal(new object[] { aaRetrievalMode.Cyclic, aaRetrievalMode.Delta, aaRetrievalMode.ApplicationSetting },
            Values(aaPopulationServer.GetRetrievalModes(old, true, true, ExpectedUI.InSql10)));

        // At 9.0 with both flags false the list has the same 12 entries as with no server.
        IServerInterface oneDot = Historian.LogOn("options-9", "9.0");
        Assert.Equal(12, aaPopulationServer.GetRetrievalModes(oneDot, false, false, ExpectedUI.InSql10).Length);

        // At 10.2 with the first flag true and InSql10, two entries follow the first 12:
        // RoundTrip, then ApplicationSetting; RoundTrip is absent when InSql9 is asked for, or
        // when the first flag is false and the second true.
        IServerInterface saturn = Historian.LogOn("options-10", "10.2");
        object[] inSql10 = Values(aaPopulationServer.GetRetrievalModes(saturn, true, false, ExpectedUI.InSql10));
        Assert.Equal(new object[] { aaRetrievalMode.RoundTrip, aaRetrievalMode.ApplicationSetting }, inSql10.Skip(12));
        Assert.DoesNotContain(aaRetrievalMode.RoundTrip, Values(aaPopulationServer.GetRetrievalModes(saturn, true, false, ExpectedUI.InSql9)));
        Assert.DoesNotContain(aaRetrievalMode.RoundTrip, Values(aaPopulationServer.GetRetrievalModes(saturn, false, true, ExpectedUI.InSql10)));
    }

    [Fact]
    public void StateCalculationOverloads()
    {
        // Five state calculations without the flag; with it, ApplicationSetting is the last entry.
        Assert.Equal(5, aaPopulationServer.GetStateCalculations(false).Length);
        Assert.Equal(aaStateCalculation.ApplicationSetting, Values(aaPopulationServer.GetStateCalculations(true)).Last());

        // The two-argument overload with a second true returns just the five Contained
        // calculations in this order; with false it returns 11 entries ending in
        // ApplicationSetting, and with both false the sixth entry reads Average contained.
        object[] contained = Values(aaPopulationServer.GetStateCalculations(true, true));
        Assert.Equal(new object[] { aaStateCalculation.AvgContained, aaStateCalculation.MinContained, aaStateCalculation.MaxContained,
            aaStateCalculation.TotalContained, aaStateCalculation.PercentContained }, contained);
        object[] saturn = Values(aaPopulationServer.GetStateCalculations(true, false));
        Assert.Equal(11, saturn.Length);
        Assert.Equal(aaStateCalculation.ApplicationSetting, saturn.Last());
        Assert.Equal("Average contained", aaPopulationServer.GetStateCalculations(false, false)[5].ToString());
    }

    [Fact]
    public void QualityRulesOfferOptimisticForApolloR2EvenWithoutTheFlag()
    {
        // Optimistic is absent from the one-argument overload and from the (false, true, false)
        // and (true, false, true) calls.
        Assert.DoesNotContain(aaQualityRules.Optimistic, Values(aaPopulationServer.GetQualityRules(true)));
        Assert.DoesNotContain(aaQualityRules.Optimistic, Values(aaPopulationServer.GetQualityRules(false, true, false)));
        Assert.DoesNotContain(aaQualityRules.Optimistic, Values(aaPopulationServer.GetQualityRules(true, false, true)));
        // A true fourth argument with the first three false gives Extended, Good, Optimistic,
        // ServerDefault; all three flags true adds ApplicationSetting just before ServerDefault.
        Assert.Equal(new object[] { aaQualityRules.Extended, aaQualityRules.Good, aaQualityRules.Optimistic, aaQualityRules.ServerDefault },
            Values(aaPopulationServer.GetQualityRules(false, false, false, true)));
        Assert.Equal(new object[] { aaQualityRules.Extended, aaQualityRules.Good, aaQualityRules.Optimistic, aaQualityRules.ApplicationSetting, aaQualityRules.ServerDefault },
            Values(aaPopulationServer.GetQualityRules(true, true, true)));
    }

    [Fact]
    public void AnalogFiltersTimestampAndInterpolationLists()
    {
        // Four analog filters without flags; a true second argument appends SLR, and with both
        // true SLR is followed by ApplicationSetting after the first four.
        Assert.Equal(4, aaPopulationServer.GetAnalogFilters(false).Length);
        Assert.Equal(new object[] { aaAnalogFilter.SLR, aaAnalogFilter.ApplicationSetting }, Values(aaPopulationServer.GetAnalogFilters(true, true)).Skip(4));
        Assert.Equal(aaAnalogFilter.SLR, Values(aaPopulationServer.GetAnalogFilters(false, true)).Last());
        // With the flag, ServerDefault ends the timestamp list; the third interpolation type is
        // ApplicationSetting with the flag and reads Server default without it.
        Assert.Equal(aaTimeStampRules.ServerDefault, Values(aaPopulationServer.GetTimeStampRules(true)).Last());
        Assert.Equal(aaInterpolationType.ApplicationSetting, Values(aaPopulationServer.GetInterpolationTypes(true))[2]);
        Assert.Equal("Server default", aaPopulationServer.GetInterpolationTypes(false)[2].ToString());
    }
}
