/*
 * Checks the aaSqlTools helpers that quote values, format dates and time offsets, build tag-name
 * lists and write the annotations query. The first test runs under de-DE, whose decimal comma must
 * not leak into the SQL, and restores the thread's culture in finally.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Threading;
using ElleLix.HistClient.Database;
using Xunit;

public class SqlToolsTests
{
    [Fact]
    public void QuotesNumbersAndDatesIgnoreTheCulture()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal("'O''Neil'", aaSqlTools.SingleQuote("O'Neil"));
            // The string containing ä gets the N prefix of a Unicode literal, while O'Neil only
            // has its apostrophe doubled.
            Assert.Equal("N'Tänk'", aaSqlTools.SingleQuote("Tänk"));

            StringBuilder sb = new StringBuilder();
            // AppendClause prefixes each clause with AND, writes numbers with a decimal point
            // whatever the culture, and quotes and escapes strings.
            aaSqlTools.AppendClause(sb, "wwValueDeadband", 1.5);
            aaSqlTools.AppendClause(sb, "wwCycleCount", 10);
            aaSqlTools.AppendClause(sb, "wwVersion", "It's");
            Assert.Equal(" AND wwValueDeadband=1.5 AND wwCycleCount=10 AND wwVersion='It''s'", sb.ToString());

            // Dates are written as yyyyMMdd HH:mm:ss.fff, the form used in every WHERE bound of
            // the retrieval queries.
            Assert.Equal("20250115 13:05:09.007", aaSqlTools.DateTimeToString(new DateTime(2025, 1, 15, 13, 5, 9, 7)));
            // None of the helpers change the thread's culture.
            Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }

        Assert.Equal("aaT=DateTime", aaSqlTools.UtcDateTimeColumn(0, "aaT", "DateTime"));
        // The minutes argument is subtracted, so 60 gives Dateadd(mi, -60, …), and 0 leaves the
        // bare column.
        Assert.Equal("aaT=Dateadd(mi, -60, DateTime)", aaSqlTools.UtcDateTimeColumn(60, "aaT", "DateTime"));
        Assert.Throws<ArgumentNullException>(() => aaSqlTools.AppendToList(null, "x"));
    }

    [Fact]
    public void TagListsLeaveStringTagsOutOfTheSourceListAndPreferTheSourceTag()
    {
        // These tags have no server, so the list helpers work from names and types alone.
        aaTag replicated = Historian.Tag(null, "Site.Temp", aaTagType.Analog);
        replicated.SourceTag = "Plant.Temp";
        ArrayList tags = new ArrayList { replicated, Historian.Tag(null, "Batch", aaTagType.String), Historian.Tag(null, "Pump", aaTagType.Discrete) };

        // The source list uses SourceTag where it is set and drops the string tag; the plain list
        // keeps every tag name, in order.
        Assert.Equal("'Plant.Temp','Pump'", aaSqlTools.ListSourceTagNames(tags));
        Assert.Equal("'Site.Temp','Batch','Pump'", aaSqlTools.ListTagNames(tags));
        Assert.Equal(new[] { "[Site.Temp]", "[Batch]", "[Pump]" }, aaSqlTools.BracketTagNames(tags).ToArray());
        Assert.Equal("'Batch'", aaSqlTools.SingleQuoteTagNames(tags)[1]);
        Assert.Throws<ArgumentNullException>(() => aaSqlTools.ListSourceTagNames(null));

        StringBuilder sb = new StringBuilder("'A'");
        // Because the builder already holds text, a comma is written before the appended names.
        // The null list then adds nothing.
        aaSqlTools.AppendTags(sb, tags);
        aaSqlTools.AppendTags(sb, null);
        Assert.Equal("'A','Site.Temp','Batch','Pump'", sb.ToString());
    }

    [Fact]
    public void AnnotationsQueryHasOneSelectPerTimeZoneRangeAndTheUserFilter()
    {
        IServerInterface server = Historian.LogOn("annotations", "23.1");
        ArrayList tags = new ArrayList { Historian.Tag(server, "Reactor.Temp", aaTagType.Analog) };
        ArrayList ignored = new ArrayList { Historian.Tag(server, "Reactor.Level", aaTagType.Analog) };
        DateTime start = new DateTime(2025, 3, 9, 0, 0, 0);
        DateTime end = new DateTime(2025, 3, 10, 0, 0, 0);

        // With the offset change inside the day, the annotations query gets one select per range,
        // like the retrieval queries, but uses < as its upper bound.
        string query = aaSqlTools.GetAnnotationsQueryString(server, tags, ignored, start, end, false, true, 7);
        string[] parts = query.Split(new[] { " UNION " }, StringSplitOptions.None);
        Assert.Equal(2, parts.Length);
        Assert.Contains("DateCreated=Dateadd(mi, 300, DateCreated)", parts[0]);
        Assert.Contains(" WHERE DateTime>='20250308 19:00:00.000' AND DateTime<'20250309 02:00:00.000'", parts[0]);
        Assert.Contains("DateTime=Dateadd(mi, 240, DateTime)", parts[1]);
        Assert.Contains(" WHERE DateTime>='20250309 03:00:00.000' AND DateTime<'20250309 20:00:00.000'", parts[1]);
        // Each select repeats the tag filter, the excluded list and the user filter; flags false
        // and true give a.UserKey<>0.
        Assert.All(parts, p => Assert.EndsWith(" AND TagName IN ('Reactor.Temp') AND TagName NOT IN ('Reactor.Level') AND a.UserKey<>0", p));

        // The two flags choose the user filter: true,false gives UserKey IN (0, 7), false,false
        // gives UserKey=7, and true,true gives none. Null tag lists add no TagName filter.
        Assert.EndsWith("'20250309 20:00:00.000' AND a.UserKey IN (0, 7)", aaSqlTools.GetAnnotationsQueryString(server, null, null, start, end, true, false, 7));
        Assert.EndsWith(" AND a.UserKey=7", aaSqlTools.GetAnnotationsQueryString(server, null, null, start, end, false, false, 7));
        Assert.EndsWith("'20250309 20:00:00.000'", aaSqlTools.GetAnnotationsQueryString(server, null, null, start, end, true, true, 7));
        Assert.Throws<ArgumentNullException>(() => aaSqlTools.GetAnnotationsQueryString(null, tags, null, start, end, true, true, 7));
    }
}
