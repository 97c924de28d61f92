/*
 * Runs GetProcessData end to end against logged-on servers whose tables a test can seed, and
 * checks the rows in the returned DataView. Options fixes a cycle count of 12 and source Both.
 * Tags fills in every tag's details in one batch before the call, and Values reads aaDV for one
 * tag in view order. The tests also cover moving averages, manual and event rows, batched
 * expressions, the per-server error flag that ReadConnectionState reads, and ComputeMovingAverages
 * on a table the caller builds.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using ElleLix.HistClient.Database;
using Xunit;

public class RetrievalTests
{
    static readonly DateTime Day = new DateTime(2025, 1, 15);

    static aaRetrievalOptions Options(aaRetrievalMode mode, int movingAverage = 0, int rowLimit = 0)
    {
        return new aaRetrievalOptions(aaRetrievalSource.Both, mode, rowLimit, 12, 0, aaInterpolationType.ServerDefault, 0, 0,
            aaRetrievalVersion.Latest, aaTimeStampRules.ServerDefault, aaQualityRules.ServerDefault, aaStateCalculation.Average, "",
            0, movingAverage, 0);
    }

    static aaTag[] Tags(IServerInterface server, params string[] names)
    {
        // The array form of FillIn resolves all the tags' details before any of them is passed to
        // GetProcessData.
        aaTag[] tags = names.Select(n => new aaTag(n, server)).ToArray();
        aaTag.FillIn(tags);
        return tags;
    }

    static double[] Values(DataView view, string tag)
    {
        // aaDV is cast to double, so this helper only suits tags whose rows all hold a numeric
        // value.
        return view.Cast<DataRowView>().Where(r => (string)r["aaN"] == tag).Select(r => (double)r["aaDV"]).ToArray();
    }

    [Fact]
    public void GetProcessDataReturnsTheStoredRowsOfTwoTags()
    {
        IServerInterface server = Historian.LogOn("retrieval", "23.1");
        DataView view = Options(aaRetrievalMode.Delta).GetProcessData(server, new ArrayList(Tags(server, "Reactor.Temp", "Reactor.Level")), Day, Day.AddDays(1));

        // Reactor.Temp returns 12 rows, rising from 20 in steps of 5, and the two tags return 24
        // rows in all. The last row is at 22:00.
        Assert.Equal(24, view.Count);
        Assert.Equal(Enumerable.Range(0, 12).Select(i => 20.0 + 5 * i), Values(view, "Reactor.Temp"));
        Assert.Equal(50.0, Values(view, "Reactor.Level")[0]);
        Assert.Equal(new DateTime(2025, 1, 15, 22, 0, 0), view[view.Count - 1]["aaT"]);
        // aaS 0 marks rows read from History.
        Assert.Equal(0, view[0]["aaS"]);
        // A successful read leaves this server's error flag false.
        Assert.False(aaRetrievalOptions.ReadConnectionState("retrieval"));
    }

    [Fact]
    public void GetProcessDataAppliesTheMovingAverage()
    {
        IServerInterface server = Historian.LogOn("retrieval-average", "23.1");
        // A window of 3 turns each tag's 12 rows into 10 averages. The first temperature is (20 +
        // 25 + 30) / 3 = 25.
        DataView view = Options(aaRetrievalMode.Delta, 3).GetProcessData(server, new ArrayList(Tags(server, "Reactor.Temp", "Reactor.Level")), Day, Day.AddDays(1));

        Assert.Equal(20, view.Count);
        Assert.Equal(Enumerable.Range(0, 10).Select(i => 25.0 + 5 * i), Values(view, "Reactor.Temp"));
        Assert.Equal(51.0, Values(view, "Reactor.Level")[0]);
    }

    [Fact]
    public void ManualAndEventPartsReturnTheRowsOfTheirOwnTagsUnderARowLimit()
    {
        IServerInterface server = Historian.LogOn("retrieval-parts", "23.1", data =>
        {
            // One manual row and one event row are seeded for requested tags, and one of each for
            // names the query will not ask for.
            data.Tables["ManualAnalogHistory"].Rows.Add(Day.AddHours(10), "Reactor.Temp", 99.0, "99", 192, 0, 192, 1, 1, null);
            data.Tables["ManualAnalogHistory"].Rows.Add(Day.AddHours(10), "Site.Reactor.Temp", 98.0, "98", 192, 0, 192, 1, 1, null);
            data.Tables["EventHistory"].Rows.Add(Day.AddHours(11), "Batch.Started", null, null, 192, 0, 192, 3, 1, null);
            data.Tables["EventHistory"].Rows.Add(Day.AddHours(11), "Other.Event", null, null, 192, 0, 192, 3, 1, null);
        });
        DataView view = Options(aaRetrievalMode.Delta, rowLimit: 100).GetProcessData(server, new ArrayList(Tags(server, "Reactor.Temp", "Batch.Started")), Day, Day.AddDays(1));

        // Only the two requested names come back, so the Site.Reactor.Temp and Other.Event rows
        // are left out even though they share those tables.
        Assert.Equal(14, view.Count);
        Assert.Equal(new[] { "Batch.Started", "Reactor.Temp" }, view.Cast<DataRowView>().Select(r => (string)r["aaN"]).Distinct().OrderBy(n => n));
        // The manual value 99 arrives merged with the History rows of the same tag.
        Assert.Contains(99.0, Values(view, "Reactor.Temp"));
    }

    [Fact]
    public void ExpressionsRunInBatchesAndTheirRowsAreMerged()
    {
        // Each 200-character name makes a long expression; the three separate recorded expressions
        // show that each tag ran in a batch of its own.
        string[] names = { new string('A', 200), new string('B', 200), new string('C', 200) };
        IServerInterface server = Historian.LogOn("retrieval-expressions", "23.1", data =>
        {
            DataTable tags = data.Tables["Tag"];
            DataTable history = data.Tables["History"];
            DataRow temp = tags.Select("TagName='Reactor.Temp'")[0];
            foreach (string name in names)
            {
                // Copying Reactor.Temp's row gives each new tag the same type and settings, with
                // only the two name columns changed.
                DataRow tag = tags.Rows.Add(temp.ItemArray);
                tag["TagName"] = name;
                tag["HierarchicalName"] = name;
                history.Rows.Add(Day.AddHours(1), name, 1.0, "1", 192, 0, 192, 0, 1, "degC");
            }
        });
        aaTag[] tags = Tags(server, names);
        tags[0].Units = "degF";
        Historian.Recorder recorder = new Historian.Recorder(server);

        DataView view = Options(aaRetrievalMode.Delta).GetProcessData(recorder.Server, new ArrayList(tags), Day, Day.AddDays(1));
        // The rows from the separate batches are merged back in the order of the tags.
        Assert.Equal(names, view.Cast<DataRowView>().Select(r => (string)r["aaN"]).ToArray());
        // Only the first tag, whose Units were changed, is wrapped in UOM, and each expression
        // ends with a semicolon.
        Assert.Equal(new[] { "UOM([" + names[0] + "],[degF]) as [" + names[0] + "];", "[" + names[1] + "] as [" + names[1] + "];",
            "[" + names[2] + "] as [" + names[2] + "];" }, recorder.Expressions);
    }

    [Fact]
    public void AFailingQuerySetsTheServersErrorFlagUntilOneSucceeds()
    {
        IServerInterface server = Historian.LogOn("retrieval-error", "23.1");
        ArrayList tags = new ArrayList(Tags(server, "Reactor.Temp"));
        server.LogOff();

        // A failed read returns null and sets the flag for this server name, and a second failure
        // keeps the flag set.
        Assert.Null(Options(aaRetrievalMode.Delta).GetProcessData(server, tags, Day, Day.AddDays(1)));
        Assert.True(aaRetrievalOptions.ReadConnectionState("retrieval-error"));
        Assert.Null(Options(aaRetrievalMode.Delta).GetProcessData(server, tags, Day, Day.AddDays(1)));
        Assert.True(aaRetrievalOptions.ReadConnectionState("retrieval-error"));

        Assert.True(server.QuickLogon());
        // After QuickLogon, the next successful read returns the 12 rows and clears the flag.
        Assert.Equal(12, Options(aaRetrievalMode.Delta).GetProcessData(server, tags, Day, Day.AddDays(1)).Count);
        Assert.False(aaRetrievalOptions.ReadConnectionState("retrieval-error"));
        // A null server is rejected with ArgumentNullException rather than given a null result.
        Assert.Throws<ArgumentNullException>(() => Options(aaRetrievalMode.Delta).GetProcessData(null, tags, Day, Day));
    }

    [Fact]
    public void ComputeMovingAveragesOverAViewTheCallerBuilds()
    {
        // The table has only aaN and aaDV, so ComputeMovingAverages works without any time column.
        DataTable table = new DataTable();
        table.Columns.Add("aaN", typeof(string));
        table.Columns.Add("aaDV", typeof(double));
        foreach (double value in new[] { 10.0, 20.0, 30.0, 40.0 })
        {
            table.Rows.Add("A", value);
        }
        table.Rows.Add("B", 1.0);
        table.Rows.Add("B", 2.0);
        aaRetrievalOptions options = Options(aaRetrievalMode.Cyclic, 3);

        // The averages are applied per tag to the table behind the view. A's four values become
        // (10+20+30)/3 = 20 and (20+30+40)/3 = 30, leaving two rows. B has fewer rows than the
        // window and keeps both of its values unchanged.
        options.ComputeMovingAverages(table.DefaultView, new ArrayList { new aaTag("A", null), new aaTag("B", null) });
        DataView a = new DataView(table, "aaN='A'", "", DataViewRowState.CurrentRows);
        Assert.Equal(new[] { 20.0, 30.0 }, a.Cast<DataRowView>().Select(r => (double)r["aaDV"]));
        DataView b = new DataView(table, "aaN='B'", "", DataViewRowState.CurrentRows);
        Assert.Equal(new[] { 1.0, 2.0 }, b.Cast<DataRowView>().Select(r => (double)r["aaDV"]));
    }
}
