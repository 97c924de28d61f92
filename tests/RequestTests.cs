/*
 * Checks aaRequest, which reads the tags a server returns for an aaFilter, keeping a few cached
 * and fetching the rest again when asked. Each test writes a server's data file with
 * Historian.LogOn, builds a request from the server's restricted group node, then reads tags by
 * index, searches them with FindTag and fetches them in bulk with GetTags. The theories run on
 * versions 9.0 and 23.1 and expect the same names and order from both; other tests edit the sample
 * data to share a description, add replicated tags or set a page size for the HTTP feed.
 */
using System;
using System.Data;
using System.Linq;
using ElleLix.HistClient.Database;
using Xunit;

public class RequestTests
{
    /// <summary>
    /// Tag names of the sample file in the default order, which is alphabetical.
    /// </summary>
    static readonly string[] ByName = { "Batch.Name", "Batch.Started", "Pump.Running", "Reactor.Level", "Reactor.Temp", "Site.Reactor.Temp" };

    /// <summary>
    /// The small defaults of three cached tags and two prefetched ones are below the six sample
    /// tags, so reads take more than one route.
    /// </summary>
    static aaRequest Request(IServerInterface server, aaFilter filter, int maxCachedTags = 3, int prefetch = 2)
    {
        return new aaRequest(server.GetRestrictedGrpNode(), filter, maxCachedTags, prefetch);
    }

    /// <summary>
    /// Reads every tag forwards, then backwards, so each is read inside the cache, through the TOP
    /// query after a cached tag, and through the cursor after eviction.
    /// </summary>
    static string[] ReadForwardsAndBackwards(aaRequest request)
    {
        // The backwards pass reads from the last index down and is reversed again, so both arrays
        // list names by index and must be equal.
        string[] forwards = Enumerable.Range(0, request.Count).Select(i => request.GetTag(i).Name).ToArray();
        string[] backwards = Enumerable.Range(0, request.Count).Reverse().Select(i => request.GetTag(i).Name).Reverse().ToArray();
        Assert.Equal(forwards, backwards);
        return forwards;
    }

    [Theory]
    [InlineData("9.0")]
    [InlineData("23.1")]
    public void BrowsesTagsThroughCacheTopAndCursor(string version)
    {
        IServerInterface server = Historian.LogOn("browse-" + version, version);
        aaRequest request = Request(server, new aaFilter());

        Assert.Equal(6, request.Count);
        Assert.Equal(ByName, ReadForwardsAndBackwards(request));
        aaTag temp = request.GetTag(4);
        Assert.Equal("degC", temp.Units);
        Assert.Equal(aaInterpolationType.Linear, temp.InterpolationType);
        // Indexes outside 0 to Count-1 give null rather than throwing.
        Assert.Null(request.GetTag(-1));
        Assert.Null(request.GetTag(6));

        // FindTag matches a case-insensitive name prefix from the start index and wraps around, so
        // from 3 Batch is found at 0; with a true third argument a partial name is not enough, so
        // Reactor.Te finds nothing.
        Assert.Equal(3, request.FindTag(0, "reactor"));
        Assert.Equal(4, request.FindTag(0, "Reactor.Temp", true));
        Assert.Equal(0, request.FindTag(3, "Batch"));
        Assert.Equal(-1, request.FindTag(2, "Zzz"));
        Assert.Equal(-1, request.FindTag(4, "Reactor.Te", true));
        // All six tags fit in the first read, so no cursor is opened.
        aaRequest cached = Request(server, new aaFilter(), 10, 10);
        // The same whole-name searches give the same answers when every tag is in the cache.
        Assert.Equal(4, cached.FindTag(0, "Reactor.Temp", true));
        Assert.Equal(-1, cached.FindTag(4, "Reactor.Te", true));

        // GetTags returns full tags with type and interpolation, while GetEmptyTags returns the
        // same names with UnknownTag type.
        aaTag[] tags = request.GetTags();
        Assert.Equal(ByName, tags.Select(t => t.Name));
        Assert.Equal(aaInterpolationType.Stairstep, tags[3].InterpolationType);
        Assert.Equal("Event", tags[1].Type);
        aaTag[] empty = request.GetEmptyTags();
        Assert.Equal(ByName, empty.Select(t => t.Name));
        Assert.Equal(aaTagType.UnknownTag, empty[4].TypeAsTagType);

        // Close can be called twice and tags can still be read afterwards; after Dispose, Filter
        // is null.
        request.Close();
        request.Close();
        Assert.Equal("Site.Reactor.Temp", request.GetTag(5).Name);
        ((IDisposable)request).Dispose();
        Assert.Null(request.Filter);
    }

    [Fact]
    public void ATagWhoseCursorFetchFailedIsFetchedAgain()
    {
        // Logging off before the first read makes the fetch of tag 5 fail and give null; after
        // QuickLogon the same index is fetched again rather than staying empty.
        IServerInterface server = Historian.LogOn("browse-refetch", "9.0");
        aaRequest request = Request(server, new aaFilter());
        server.LogOff();
        Assert.Null(request.GetTag(5));

        Assert.True(server.QuickLogon());
        Assert.Equal("Site.Reactor.Temp", request.GetTag(5).Name);
    }

    [Theory]
    [InlineData("9.0")]
    [InlineData("23.1")]
    public void FiltersOnTypeAndNameAndSortsByDescriptionDescending(string version)
    {
        // Two tags share a description, so the sort falls back to their names.
        IServerInterface server = Historian.LogOn("filter-" + version, version,
            data => data.Tables["Tag"].Select("TagName='Batch.Started'")[0]["Description"] = "Current batch");

        // An Analog type filter keeps three tags, returned in name order with a cache of 10, and a
        // start index of -1 is accepted by FindTag.
        aaRequest analog = Request(server, new aaFilter { TagType = aaFilterTagType.Analog }, 10);
        Assert.Equal(new[] { "Reactor.Level", "Reactor.Temp", "Site.Reactor.Temp" }, analog.GetTags().Select(t => t.Name));
        Assert.Equal(2, analog.FindTag(-1, "site"));

        // TagName and IOAddress filters take % wildcards, so Reactor% excludes Site.Reactor.Temp.
        Assert.Equal(2, Request(server, new aaFilter { TagName = "Reactor%" }).Count);
        Assert.Equal(new[] { "Pump.Running" }, Request(server, new aaFilter { IOAddress = "%Feed%" }).GetTags().Select(t => t.Name));

        // The tie between Batch.Started and Batch.Name is broken by name, also descending.
        aaRequest sorted = Request(server, new aaFilter { SortColumn = aaSortColumn.ByDescription, SortDirection = aaSortDirection.Descending });
        Assert.Equal(new[] { "Site.Reactor.Temp", "Reactor.Temp", "Reactor.Level", "Pump.Running", "Batch.Started", "Batch.Name" },
            ReadForwardsAndBackwards(sorted));
        // The search starts at index 1, so Batch.Started at index 4 is the first Batch match in
        // this order.
        Assert.Equal(4, sorted.FindTag(1, "Batch"));
    }

    [Fact]
    public void FiltersOnSourceTagAndSortsBySourceServer()
    {
        // Two copies of the Site.Reactor.Temp row become replicas of Reactor.Level and
        // Pump.Running, each with its own name, source tag and source server.
        IServerInterface server = Historian.LogOn("filter-source", "23.1", data =>
        {
            DataTable tags = data.Tables["Tag"];
            DataRow replicated = tags.Select("TagName='Site.Reactor.Temp'")[0];
            foreach (string[] copy in new[] { new[] { "Site.Reactor.Level", "Reactor.Level", "plant00" }, new[] { "Site.Pump.Running", "Pump.Running", "plant02" } })
            {
                DataRow tag = tags.Rows.Add(replicated.ItemArray);
                tag["TagName"] = tag["HierarchicalName"] = copy[0];
                tag["SourceTag"] = copy[1];
                tag["SourceServer"] = copy[2];
            }
        });

        // The pattern %.% matches just the three replicated rows, returned in name order.
        aaRequest replicas = Request(server, new aaFilter { SourceTag = "%.%" });
        Assert.Equal(3, replicas.Count);
        Assert.Equal(new[] { "Site.Pump.Running", "Site.Reactor.Level", "Site.Reactor.Temp" }, replicas.GetTags().Select(t => t.Name));
        Assert.Equal(2, replicas.FindTag(0, "Site.Reactor.T"));

        // The expected order puts the plant02 replica first and the plant00 one third, with the
        // sample's own tags after them.
        aaRequest sorted = Request(server, new aaFilter { SortColumn = aaSortColumn.BySourceServer, SortDirection = aaSortDirection.Descending });
        Assert.Equal(new[] { "Site.Pump.Running", "Site.Reactor.Temp", "Site.Reactor.Level", "Reactor.Temp", "Reactor.Level", "Pump.Running", "Batch.Started", "Batch.Name" },
            ReadForwardsAndBackwards(sorted));
        Assert.Equal(2, sorted.FindTag(0, "Site.Reactor.L"));
    }

    [Fact]
    public void HierarchicalNamesFilterAndSort()
    {
        // UseHierarchicalName makes the TagName filter and FindTag use hierarchical names, so
        // Plant.% matches five tags, while GetTag still reports the plain names.
        IServerInterface server = Historian.LogOn("hierarchical", "23.1");
        aaRequest request = Request(server, new aaFilter { UseHierarchicalName = true, TagName = "Plant.%", SortDirection = aaSortDirection.Descending });

        Assert.Equal(5, request.Count);
        Assert.Equal(new[] { "Reactor.Temp", "Reactor.Level", "Pump.Running", "Batch.Started", "Batch.Name" }, ReadForwardsAndBackwards(request));
        Assert.Equal(1, request.FindTag(0, "plant.reactor.l"));
    }

    [Fact]
    public void TheFeedIsReadPageByPage()
    {
        // PageSize 2 on the HTTP server makes the request load the feed two tags at a time, with a
        // cache of three.
        IServerInterface server = Historian.LogOn("feed", "23.1", data => data.Tables["Server"].Rows[0]["PageSize"] = 2, true);
        aaRequest request = Request(server, new aaFilter(), 3);

        // Count covers only the pages loaded so far: it starts at 2, GetTag past it gives null,
        // and FindTag searches loaded tags only, so Reactor.T is not found yet.
        Assert.Equal(2, request.Count);
        Assert.Null(request.GetTag(2));
        Assert.Equal(1, request.FindTag(-1, "Batch.S"));
        Assert.Equal(-1, request.FindTag(-1, "Reactor.T"));
        // Each GetTags call returns the page after those already loaded and raises Count by two;
        // an empty array comes back once all six are in.
        Assert.Equal(new[] { "Pump.Running", "Reactor.Level" }, request.GetTags().Select(t => t.Name));
        Assert.Equal(4, request.Count);
        Assert.Equal(new[] { "Reactor.Temp", "Site.Reactor.Temp" }, request.GetTags().Select(t => t.Name));
        Assert.Empty(request.GetTags());
        Assert.Equal(6, request.Count);

        // With every page loaded, index reads work in both directions, Count stays at 6 and tag
        // details such as Dimension are filled.
        Assert.Equal(ByName, ReadForwardsAndBackwards(request));
        Assert.Equal(6, request.Count);
        Assert.Equal(aaInterpolationType.Linear, request.GetTag(4).InterpolationType);
        Assert.Equal("Ratio", request.GetTag(3).Dimension);
        Assert.Equal(5, request.FindTag(0, "site"));

        // GetTagExpression makes a tag named by the expression text and bound to the same server
        // instance.
        aaTag expression = request.GetTagExpression("Reactor.Temp*2");
        Assert.Equal("Reactor.Temp*2", expression.Name);
        Assert.Same(server, expression.Server);
    }
}
