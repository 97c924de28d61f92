namespace ElleLix.HistClient.UI.Simulation
{
    using System;
    using ElleLix.Diagnostics;

    /// <summary>
    /// A clock class that overrides DateTime.Now and UtcNow to return simulation time if
    /// the simulation supporting DLL is installed and enabled.
    /// </summary>
    public static class aaClock
    {
        /// <summary>
        /// Gets Sim time of local time if enabled, otherwise the actual local time.
        /// </summary>        
        public static DateTime Now
        {
            get
            {
                // Both clocks ask the simulation library for the time on every read, so they
                // follow any change to the simulated clock as it happens.
                if (aaSimulationAccess.IsSimTime)
                {
                    // sim time, return sim Localtime
                    return DateTime.FromFileTime(LibTime.baseGetFileTime());
                }
                else
                {
                    return DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Gets Sim time of UTC time if enabled, otherwise the actual UTC time.
        /// </summary>
        public static DateTime UtcNow
        {
            get
            {
                if (aaSimulationAccess.IsSimTime)
                {
                    // sim time, return sim time of UTC
                    uint ctime = LibTime.baseGetTime();
                    // The simulation library returns UTC as seconds since 1970-01-01; the result's
                    // Kind is Unspecified, not Utc.
                    return new DateTime(1970, 1, 1).AddSeconds(ctime);
                }
                else
                {
                    return DateTime.UtcNow;
                }
            }
        }
    }

    /// <summary>
    /// Provides access to simulation capabilities.
    /// Determines whether simulation related requests should
    /// be made of the server.
    /// </summary>
    public static class aaSimulationAccess
    {
        //----------------------------------
        //          PRIVATE DATA
        //----------------------------------
        private static readonly bool Capable;


        /// <summary>
        /// Determines if this software is capable of handling simulation time
        /// requests/operations.
        /// </summary>
        public static bool SimulationCapable
        {
            get { return Capable; }
        }

        //-------------------------------------------------------------------------

        static aaSimulationAccess()
        {
            // Only a missing native DLL counts as "not capable". Any other exception, such as a
            // missing entry point, escapes the static constructor, and later uses of this class
            // then throw TypeInitializationException.
            try
            {
                //try to init simulation supporting dll
                Logger.LogTrace(string.Format(
                    "Successfully loaded LibTime.dll, simMode = {0}", LibTime.baseTimeSetup()));

                string sseHostName = "";
                int sseHisPort = 0;
                // An empty host name and port 0 are passed as given when the snapshot library is
                // set up.
                int status = LibSnapshot.sseInitialize(sseHostName, sseHisPort);
                Logger.LogTrace(string.Format(
                    "Successfully loaded LibSnapshot.dll, status = {0}", status));

                Capable = true;
            }
            catch (DllNotFoundException)
            {
                //sim is not capable
                Logger.LogTrace("Simulation capability is not installed or enabled.");
                Capable = false;
            }
        }

        //---------------------------------------------------------------

        /// <summary>
        /// Calls simulation DLL to get ResetFlag value.
        /// If not available, returns -1.
        /// </summary>
        public static long GetSimResetFlag
        {
            get
            {
                return SimulationCapable ? LibTime.baseGetReset() : -1;
            }
        }

        /// <summary>
        /// Calls simulation DLL to get the SnapshotRequest value.
        /// If not available, returns -1.
        /// </summary>
        public static int GetSnapshotRequest
        {
            get
            {
                return SimulationCapable ? LibSnapshot.sseGetSnapshotRequest() : -1;
            }
        }

        //---------------------------------------------------------------

        /// <summary>
        /// Returns whether the simulation capability is enabled.
        /// </summary>
        public static bool IsSimTime
        {
            get
            {
                // SimulationCapable is checked first, so the native call is made only when the DLL
                // has loaded.
                return SimulationCapable
                   && Convert.ToBoolean(LibTime.baseIsSimTime());
            }
        }
    }
}
