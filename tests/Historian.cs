using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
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

    /// <summary>
    /// Passes every call on to a server and keeps the text of each query it runs and the
    /// @expression value of each batch.
    /// </summary>
    public class Recorder : RealProxy
    {
        readonly IServerInterface m_server;
        public readonly List<string> Queries = new List<string>();
        public readonly List<string> Expressions = new List<string>();

        public Recorder(IServerInterface server) : base(typeof(IServerInterface))
        {
            m_server = server;
        }

        public IServerInterface Server
        {
            get { return (IServerInterface)GetTransparentProxy(); }
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            object[] args = call.Args;
            if (call.MethodName.StartsWith("CreateDataView"))
            {
                Queries.Add((string)args[0]);
            }
            if (call.MethodName == "CreateDataViewForWorker" && args[1] is List<SqlParameter> param && param.Count > 0)
            {
                Expressions.Add((string)param[0].Value);
            }
            return new ReturnMessage(call.MethodBase.Invoke(m_server, args), args, args.Length, call.LogicalCallContext, call);
        }
    }
}
