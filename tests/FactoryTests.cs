/*
 * Checks that the server and server-list factories build objects both from default arguments and
 * from an assembly name or file path plus a type name, and that an asynchronous connector reports
 * the outcome of its most recent logon. The first test creates servers and lists, then adds one
 * server to a fresh list and reads it back by name, by index and through Items. The second test
 * first writes a data file for a historian named logon through Historian.LogOn, so factory-made
 * servers with that name can log on, while a name without a file fails.
 */
using System.IO;
using System.Reflection;
using ElleLix.HistClient.Database;
using Xunit;

public class FactoryTests
{
    /// <summary>
    /// Path of the assembly file beside the test binaries; CreateFrom loads types from it, and for
    /// a type name the file lacks it returns null rather than throwing, as the NoServer assertion
    /// shows.
    /// </summary>
    static readonly string StandIn = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "aaHistClientDatabase.dll");

    [Fact]
    public void FactoriesLoadTheServerClassesByName()
    {
        // Without the flag the factory gives a plain aaServer with UseHttp false; with true it
        // gives an object that implements IServerInterface2 and has UseHttp true.
        IServerBase server = aaServerFactory.Create("localhost");
        Assert.Equal("ElleLix.HistClient.Database.aaServer", server.GetType().FullName);
        Assert.False(server.UseHttp);
        IServerBase http = aaServerFactory.Create("localhost", true);
        Assert.True(http is IServerInterface2);
        Assert.True(http.UseHttp);
        Assert.Equal("web", aaServerFactory.Create(new AssemblyName("aaHistClientDatabase"), "ElleLix.HistClient.Database.aaHttpServer", "web").Name);
        Assert.Equal("byPath", aaServerFactory.CreateFrom(StandIn, "ElleLix.HistClient.Database.aaServer", "byPath").Name);
        Assert.Null(aaServerFactory.CreateFrom(StandIn, "ElleLix.HistClient.Database.NoServer", "byPath"));

        // A new list starts empty; only this instance is used for the Add checks below.
        IServersInterface servers = aaServersFactory.Create();
        Assert.Equal(0, servers.Count);
        Assert.NotNull(aaServersFactory.Create(true));
        Assert.NotNull(aaServersFactory.Create(true, false));
        Assert.NotNull(aaServersFactory.Create(new AssemblyName("aaHistClientDatabase"), "ElleLix.HistClient.Database.aaServers", false));
        Assert.NotNull(aaServersFactory.CreateFrom(StandIn, "ElleLix.HistClient.Database.aaServers", false));

        // Add returns the stored server, so the same instance comes back by name, at index 0 and
        // as the single element of Items.
        IServerInterface added = servers.Add("localhost");
        Assert.Same(added, servers.GetServer("localhost"));
        Assert.Same(added, servers.ItemByIndex(0));
        Assert.Single(servers.Items);
    }

    [Fact]
    public void AsyncLogonKeepsTheResultOfTheLastAttempt()
    {
        // Writes the data file for a server named logon, so later logons under that name succeed.
        Historian.LogOn("logon", "23.1");
        aaAsyncServerConnect connect = new aaAsyncServerConnect();
        // With no Server set, Logon leaves Connected false instead of throwing.
        connect.Logon();
        Assert.False(connect.Connected);

        connect.Server = (IServerInterface)aaServerFactory.Create("logon");
        connect.QuickLogon();
        Assert.True(connect.Connected);
        Assert.Equal(aaServerState.LoggedOn, connect.Server.State);
        // After an explicit LogOff, Logon on the connector logs the same server on again, so
        // Connected turns true.
        connect.Server.LogOff();
        Assert.Equal(aaServerState.LoggedOff, connect.Server.State);
        connect.Logon();
        Assert.True(connect.Connected);

        // No data file exists for this name, so QuickLogon fails, and LogOn returns false with a
        // message that names the server.
        connect.Server = (IServerInterface)aaServerFactory.Create("no-such-historian");
        connect.QuickLogon();
        Assert.False(connect.Connected);
        string message;
        Assert.False(connect.Server.LogOn(out message));
        Assert.Contains("no-such-historian", message);
        // Setting Server to null after a failed attempt still leaves Connected false on the next
        // Logon.
        connect.Server = null;
        connect.Logon();
        Assert.False(connect.Connected);
    }
}
