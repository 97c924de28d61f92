/*
 * Checks how aaTag reads its details, limits and replication targets from a server, and how tags
 * compare and group by server. FillIn on one tag and FillIn on an array fill the same properties,
 * with the queries chosen by server version and by whether the connection is over HTTP. A private
 * static ServerVersion is kept between calls, so one test clears it first.
 */
using System;
using System.Collections;
using System.Reflection;
using ElleLix.HistClient.Database;
using Xunit;

public class TagTests
{
    [Fact]
    public void FillInReadsTheTagsDetails()
    {
        IServerInterface server = Historian.LogOn("tags", "23.1");
        aaTag temp = new aaTag("Reactor.Temp", server);
        temp.FillIn();

        Assert.Equal(aaTagType.Analog, temp.TypeAsTagType);
        Assert.Equal("Analog", temp.Type);
        Assert.Equal("Cyclic", temp.Mode);
        Assert.Equal("Reactor temperature", temp.Description);
        Assert.Equal("degC", temp.Units);
        Assert.Equal(200.0, temp.MaxEU);
        Assert.Equal(4095.0, temp.MaxRaw);
        Assert.Equal(@"\\PLC1\DASABCIP|Reactor!Temp", temp.IOAddress);
        Assert.Equal("Plant.Reactor.Temperature", temp.HierarchicalName);
        Assert.Equal(aaInterpolationType.Linear, temp.InterpolationType);
        Assert.Equal(Replication.None, temp.TagCategory);
        Assert.Equal("", temp.Dimension);

        aaTag missing = new aaTag("No.Such.Tag", server);
        // A name the server does not know still fills in, as UnknownTag shown as "Unknown",
        // without throwing.
        missing.FillIn();
        Assert.Equal(aaTagType.UnknownTag, missing.TypeAsTagType);
        Assert.Equal("Unknown", missing.Type);
    }

    [Fact]
    public void FillInOfManyTagsOnAFreshProcess()
    {
        // Clearing the static ServerVersion by reflection makes the next FillIn run as if no
        // version had been read yet in this process.
        typeof(aaTag).GetProperty("ServerVersion", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        IServerInterface server = Historian.LogOn("tags-many", "10.2");
        aaTag[] tags = { new aaTag("Reactor.Level", server), new aaTag("Pump.Running", server), new aaTag("Site.Reactor.Temp", server) };
        aaTag.FillIn(tags);

        Assert.Equal(aaInterpolationType.Stairstep, tags[0].InterpolationType);
        Assert.Equal("Delta", tags[0].Mode);
        Assert.Equal("Discrete", tags[1].Type);
        Assert.Equal("Running", tags[1].Message1);
        // A discrete tag's Units hold both of its messages joined by |, and its interpolation type
        // stays ServerDefault.
        Assert.Equal("Stopped|Running", tags[1].Units);
        Assert.Equal(aaInterpolationType.ServerDefault, tags[1].InterpolationType);
        Assert.Equal(Replication.ReplicatedTag, tags[2].TagCategory);
        Assert.Equal("plant01", tags[2].SourceServer);
    }

    [Fact]
    public void FillInOnServersBelow10Pt2AndOverHttp()
    {
        IServerInterface old = Historian.LogOn("tags-9", "9.0");
        aaTag[] tags = { new aaTag("Reactor.Temp", old), new aaTag("Batch.Name", old) };
        aaTag.FillIn(tags);
        Assert.Equal("Cyclic", tags[0].Mode);
        Assert.Equal(aaInterpolationType.Linear, tags[0].InterpolationType);
        // Below 10.2, HierarchicalName and SourceTag stay null.
        Assert.Null(tags[0].HierarchicalName);
        Assert.Null(tags[0].SourceTag);
        Assert.Equal("String", tags[1].Type);

        aaTag single = new aaTag("Reactor.Level", old);
        single.FillIn();
        Assert.Equal(aaInterpolationType.Stairstep, single.InterpolationType);
        Assert.Equal("%", single.Units);

        // The fourth LogOn argument gives an HTTP connection, on which FillIn also fills
        // Dimension.
        IServerInterface http = Historian.LogOn("tags-http", "23.1", null, true);
        aaTag feedTag = new aaTag("Reactor.Temp", http);
        feedTag.FillIn();
        Assert.Equal("Temperature", feedTag.Dimension);
        Assert.Equal("Plant.Reactor.Temperature", feedTag.HierarchicalName);

        aaTag[] feedTags = { new aaTag("Site.Reactor.Temp", http), new aaTag("Reactor.Level", http) };
        aaTag.FillIn(feedTags);
        Assert.Equal(Replication.ReplicatedTag, feedTags[0].TagCategory);
        // On the batch path over HTTP, a replicated tag also gets its SourceTag and source server.
        Assert.Equal("Reactor.Temp", feedTags[0].SourceTag);
        Assert.Equal("plant01", feedTags[0].SourceServer);
        Assert.Equal("Temperature", feedTags[0].Dimension);
        Assert.Equal("Ratio", feedTags[1].Dimension);
    }

    [Theory]
    [InlineData("23.0", false)]
    [InlineData("23.1", true)]
    [InlineData("24.0", true)]
    public void ServersFrom23Pt1OnGetTheTagQueryWithLocalizedUnits(string version, bool localized)
    {
        // The Recorder captures the SQL that is sent, so the first tag query can be checked for
        // the localized-unit table.
        Historian.Recorder recorder = new Historian.Recorder(Historian.LogOn("tags-query-" + version, version));
        aaTag temp = new aaTag("Reactor.Temp", recorder.Server);
        temp.FillIn();

        Assert.Equal("degC", temp.Units);
        // Only servers from 23.1 on read TagLocalizedPropertyInfo, yet the unit is degC either
        // way.
        Assert.Equal(localized, recorder.Queries[0].Contains("TagLocalizedPropertyInfo"));
    }

    [Fact]
    public void LimitsAreTheCheckedOnesOrNullWhenLoggedOff()
    {
        IServerInterface server = Historian.LogOn("tags-limits", "23.1");
        aaTag temp = new aaTag("Reactor.Temp", server);
        // Limits come back in a Hashtable keyed by limit name. A tag without limits gives an empty
        // table, and after LogOff the call returns null.
        Hashtable limits = temp.GetLimits();

        Assert.Equal(2, limits.Count);
        Assert.Equal(150.0, ((aaTrendLimitValue)limits["Hi"]).Value);
        Assert.Equal("Lo", ((aaTrendLimitValue)limits["Lo"]).Name);
        Assert.Empty(new aaTag("Reactor.Level", server).GetLimits());

        server.LogOff();
        Assert.Null(temp.GetLimits());
    }

    [Fact]
    public void ReplicationTagsListNamesLocalReplicationByTheTagsServer()
    {
        IServerInterface server = Historian.LogOn("tags-replication", "23.1", data =>
            data.Tables["ReplicationTagEntity"].Rows.Add("Reactor.Temp", "Reactor.Temp.Remote", "plant02"));
        aaTag temp = new aaTag("Reactor.Temp", server);

        // The local replication comes first, named after the tag's own server, followed by the
        // entry seeded for plant02; a 9.0 server returns an empty list.
        Assert.Equal(2, temp.ReplicationTagsList.Count);
        Assert.Equal("tags-replication", temp.ReplicationTagsList[0].ReplicationServerName);
        Assert.Equal("Reactor.Temp.Copy", temp.ReplicationTagsList[0].DestinationTagName);
        Assert.Equal("plant02", temp.ReplicationTagsList[1].ReplicationServerName);
        Assert.Empty(new aaTag("Reactor.Temp", Historian.LogOn("tags-replication-9", "9.0")).ReplicationTagsList);
    }

    [Fact]
    public void CompareToOrdersByServerThenNameAndTagsSeparateByServer()
    {
        IServerInterface a = Historian.LogOn("tags-a", "23.1");
        IServerInterface b = Historian.LogOn("tags-b", "23.1");
        aaTag aLevel = new aaTag("Reactor.Level", a);
        aaTag aTemp = new aaTag("Reactor.Temp", a);
        aaTag bLevel = new aaTag("Reactor.Level", b);

        // Server is compared before name, so Reactor.Temp on tags-a sorts ahead of Reactor.Level
        // on tags-b.
        Assert.True(aLevel.CompareTo(aTemp) < 0);
        Assert.True(aTemp.CompareTo(bLevel) < 0);
        Assert.Equal(0, aLevel.CompareTo(new aaTag("Reactor.Level", a)));
        ArgumentException error = Assert.Throws<ArgumentException>(() => aLevel.CompareTo("Reactor.Level"));
        Assert.Equal("The object to compare with is not an aaTag.", error.Message);

        // Returns one SortedList per server, keyed and sorted by tag name. A second tag with the
        // same name on one server throws ArgumentException.
        Hashtable byServer = aaTag.SeparateTagsByServer(new[] { aTemp, bLevel, aLevel });
        Assert.Equal(2, byServer.Count);
        Assert.Equal(new object[] { "Reactor.Level", "Reactor.Temp" }, new ArrayList(((SortedList)byServer[a]).Keys).ToArray());
        Assert.Throws<ArgumentException>(() => aaTag.SeparateTagsByServer(new[] { aTemp, new aaTag("Reactor.Temp", a) }));
        Assert.Throws<ArgumentNullException>(() => aaTag.SeparateTagsByServer(null));
        // LocalizeRetrievalMode turns ValueState into the readable text "Value state".
        Assert.Equal("Value state", aaTag.LocalizeRetrievalMode(aaRetrievalMode.ValueState));
    }
}
