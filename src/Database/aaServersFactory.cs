namespace ElleLix.HistClient.Database
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Abstract factory to create a server or a server object.
    /// </summary>
    public static class aaServersFactory
    {
        /// <summary>
        /// Create an IServersInterface using the default assembly aaHistClientDatabase
        /// </summary>
        /// <param name="persistToFile">if set to <c>true</c> [persist to file].</param>
        /// <returns>An instance of implementation of <see cref="IServersInterface"/>
        /// interface.</returns>
        public static IServersInterface Create(bool persistToFile)
        {
            IServersInterface servers = null;

            // load the assembly.
            System.Reflection.Assembly assm = null;

            // first try to use the qualified version of the string.
            assm = System.Reflection.Assembly.Load("aaHistClientDatabase, Version=6.0.0.0" +
                ", Culture=neutral, " +
                "PublicKeyToken=7ebd82b507d9e10c");

            if (assm != null)
            {
                // Create the instance. Pass in persistToFile to the constructor
                servers = assm.CreateInstance(
                    "ElleLix.HistClient.Database.aaServers", false,
                    BindingFlags.CreateInstance, null,
                    new object[] { persistToFile }, null, null) as IServersInterface;
            }

            return servers;
        }

        /// <summary>
        /// Create an IServersInterface using the default assembly aaHistClientDatabase
        /// </summary>
        /// <returns></returns>
        public static IServersInterface Create()
        {
            IServersInterface servers = null;

            // load the assembly.
            System.Reflection.Assembly assm = null;

            // first try to use the qualified version of the string.
            assm = System.Reflection.Assembly.Load("aaHistClientDatabase, Version=6.0.0.0" +
                ", Culture=neutral, " +
                "PublicKeyToken=7ebd82b507d9e10c");

            if (assm != null)
            {
                // Create the instance using the default constructor
                servers = assm.CreateInstance(
                    "ElleLix.HistClient.Database.aaServers", false,
                    BindingFlags.CreateInstance,
                    null,
                    null,
                    null, null) as IServersInterface;
            }
            return servers;
        }

        /// <summary>
        /// Create an IServersInterface using the default assembly aaHistClientDatabase
        /// </summary>
        /// <param name="persistToFile">if set to <c>true</c> [persist to file].</param>
        /// <param name="enableInTouchHistory">if set to <c>true</c> [enable in touch history].</param>
        /// <returns>An instance of implementation of <see cref="IServersInterface"/>
        /// interface.</returns>
        public static IServersInterface Create(bool persistToFile, bool enableInTouchHistory)
        {
            IServersInterface servers = null;
            // load the assembly.
            System.Reflection.Assembly assm = null;

            // first try to use the qualified version of the string.
            assm = System.Reflection.Assembly.Load("aaHistClientDatabase, Version=6.0.0.0" +
                ", Culture=neutral, " +
                "PublicKeyToken=7ebd82b507d9e10c");

            if (assm != null)
            {
                // Create the instance. Pass in persistToFile and enableInTouchHistory to the constructor
                servers = assm.CreateInstance(
                    "ElleLix.HistClient.Database.aaServers", false,
                    BindingFlags.CreateInstance,
                    null,
                    new object[] { persistToFile, enableInTouchHistory },
                    null, null) as IServersInterface;
            }

            return servers;
        }

        /// <summary>
        /// Create the implementation of <see cref="IServersInterface"/> class with given settings.
        /// </summary>
        /// <param name="assemblyName">Name of the target assembly.</param>
        /// <param name="typeName">Name of the target type.</param>
        /// <param name="persistToFile">if set to <c>true</c> [persist to file].</param>
        /// <returns>An instance of implementation of <see cref="IServersInterface"/>
        /// interface.</returns>
        public static IServersInterface Create(AssemblyName assemblyName, string typeName, bool persistToFile)
        {
            IServersInterface servers = null;

            System.Reflection.Assembly assm = null;

            // attempt to load the assembly name given by the user.
            assm = System.Reflection.Assembly.Load(assemblyName);

            if (assm != null)
            {
                // create the instance since we can
                servers = assm.CreateInstance(typeName, false,
                    BindingFlags.CreateInstance, null, new object[] { persistToFile }, null, null)
                        as
                        IServersInterface;
            }

            return servers;
        }

        /// <summary>
        /// Create the implementation of <see cref="IServersInterface"/> class with given settings.
        /// </summary>
        /// <param name="assemblyPath">The path of assembly.</param>
        /// <param name="typeName">Name of the target type.</param>
        /// <param name="persistToFile">if set to <c>true</c> [persist to file].</param>
        /// <returns>An instance of implementation of <see cref="IServersInterface"/>
        /// interface.</returns>
        public static IServersInterface CreateFrom(string assemblyPath, string typeName, bool persistToFile)
        {
            IServersInterface servers = null;

            System.Reflection.Assembly assm = null;

            // attempt to load the assembly name given by the user.
            assm = System.Reflection.Assembly.LoadFrom(assemblyPath);

            if (assm != null)
            {
                // create the instance since we can
                servers = assm.CreateInstance(typeName, false,
                    BindingFlags.CreateInstance,
                    null,
                    new object[] { persistToFile },
                    null, null) as IServersInterface;
            }

            return servers;
        }
    }
}
