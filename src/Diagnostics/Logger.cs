using System.Diagnostics;

namespace ElleLix.Diagnostics
{
    /// <summary>
    /// Writes the library's messages through System.Diagnostics.Trace, so the client program
    /// decides where they go by the trace listeners it configures.
    /// </summary>
    public static class Logger
    {
        public static void LogTrace(string message)
        {
            Trace.WriteLine(message, "Trace");
        }

        public static void LogInfo(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void LogWarning(string message)
        {
            Trace.TraceWarning(message);
        }

        public static void LogError(string message)
        {
            Trace.TraceError(message);
        }
    }
}
