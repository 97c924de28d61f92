using System;
using System.Data;
using System.IO;
using ElleLix.HistClient.Database;
using Xunit;

/// <summary>
/// Writes a server's data file for the historian stand-in, made from its sample file, into the
/// folder that HISTCLIENT_DATA names, and logs on to it through the library's factory.
/// </summary>
static class Historian
{
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "histclient-tests");

    public static DataSet Sample()
    {
        DataSet data = new DataSet();
        data.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localhost.xml"), XmlReadMode.ReadSchema);
        return data;
    }

    public static IServerInterface LogOn(string name, string version, Action<DataSet> change = null, bool useHttp = false)
    {
        DataSet data = Sample();
        data.Tables["Server"].Rows[0]["Version"] = version;
        change?.Invoke(data);
        Directory.CreateDirectory(Folder);
        data.WriteXml(Path.Combine(Folder, name + ".xml"), XmlWriteMode.WriteSchema);
        Environment.SetEnvironmentVariable("HISTCLIENT_DATA", Folder);
        IServerInterface server = (IServerInterface)aaServerFactory.Create(name, useHttp);
        string message;
        Assert.True(server.LogOn(out message), message);
        return server;
    }

    public static aaTag Tag(IServerBase server, string name, aaTagType type)
    {
        return new aaTag(name, server) { TypeAsTagType = type };
    }
}
