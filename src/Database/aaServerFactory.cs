namespace ElleLix.HistClient.Database
{
    using System;

    /// <summary>
    /// Description:
    /// This class is implemented to provide the flexibility to make a family of servers
    /// that all conform to a certain interface.
    /// It allows the user to instantiate an object that implements a certain interface
    /// without specifically specifying the object.
    ///
    /// For Example, the default implementation of IServerBase is aaServer
    /// If I create one of these using the default create
    /// I would get an aaServer.
    ///
    /// If I create one specifying ElleLix.HistClient.runtimeHistorian as the assembly name, I
    /// would get a ElleLix.HistClient.runtimeHistorian that was cast to an IServerBase in my return
    /// value.
    ///
    /// The same features exist for Creating IServersInterface, the default is to return
    /// aaServers, with the assembly name you may create an alternate version.
    ///  Servers interface describes the interface to the list of
    /// servers that stores and accesses server objects. Either by the localhost or
    /// the ServerList name defined in the aaServers class.
    /// </summary>
    using System.Reflection;

    public static class aaServerFactory
    {
        //-------------------------------------------------------------

        /// <summary>
        /// Create an IServerBase using the default assembly aaHistClientDatabase
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="useHttp"></param>
        /// <returns></returns>
        public static IServerBase Create(string serverName, bool useHttp = false)
        {
            IServerBase server = null;

            // load the assembly.
            System.Reflection.Assembly assm = null;

            // first try to use the qualified version of the string.
            assm = System.Reflection.Assembly.Load("aaHistClientDatabase, Version=6.0.0.0" +
                ", Culture=neutral, " +
                "PublicKeyToken=7ebd82b507d9e10c");

            if (assm != null)
            {
                if (useHttp)
                {
                    // The type must have a public constructor that takes one string. If the type
                    // exists but does not implement IServerBase, the 'as' cast gives null and no
                    // error is raised.
                    server = assm.CreateInstance("ElleLix.HistClient.Database.aaHttpServer", false,
                    BindingFlags.CreateInstance, null, new object[] { serverName }, null, null) as IServerBase;
                }
                else
                {
                    server = assm.CreateInstance("ElleLix.HistClient.Database.aaServer", false,
                    BindingFlags.CreateInstance, null, new object[] { serverName }, null, null) as IServerBase;
                }
            }

            return server;
        }
        //---------------------------------------------------

        /// <summary>
        /// Description:
        /// Create an IServerBase using a specified assembly
        /// </summary>
        /// <param name="assmName"></param>
        /// <param name="typeName"></param>
        /// <param name="serverName"></param>
        /// <returns></returns>
        public static IServerBase Create(AssemblyName assmName, string typeName, string serverName)
        {
            IServerBase server = null;

            System.Reflection.Assembly assm = null;

            // attempt to load the assembly name given by the user.
            assm = System.Reflection.Assembly.Load(assmName);

            if (assm != null)
            {
                server = assm.CreateInstance(typeName, false, BindingFlags.CreateInstance,
                    null, new object[] { serverName }, null, null) as IServerBase;
            }

            return server;
        }

        /// <summary>
        /// Description:
        /// Create an IServerBase using a specified assembly, gotten from the path
        /// </summary>
        /// <param name="assemPath">The path of the assembly.</param>
        /// <param name="typeName">Name of the instantiating object type.</param>
        /// <param name="serverName">Name of the server.</param>
        /// <returns>Initialized IServerBase instance.</returns>
        public static IServerBase CreateFrom(string assemPath, string typeName, string serverName)
        {
            IServerBase server = null;

            System.Reflection.Assembly assm = null;

            // attempt to load the assembly name given by the user.
            assm = System.Reflection.Assembly.LoadFrom(assemPath);

            if (assm != null)
            {
                // A missing type name gives null, because the second argument makes the lookup
                // case-sensitive and no error is raised.
                server = assm.CreateInstance(typeName, false, BindingFlags.CreateInstance,
                    null, new object[] { serverName }, null, null) as IServerBase;
            }

            return server;
        }
    }
}
