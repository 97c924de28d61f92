/*
 * Binds the time functions of a native library at a fixed absolute path with the C calling
 * convention. The runtime loads the DLL on the first call, so a missing file surfaces then as
 * DllNotFoundException.
 */
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.UI.Simulation
{
    static class LibTime
    {
        const string LibTimeDll = @"C:\Program Files (x86)\SIMSCI\CE\libTime.dll";

        [DllImport(LibTimeDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int baseTimeSetup();

        [DllImport(LibTimeDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint baseGetTime();

        /// <summary>
        /// C# long is 64-bit, so the native function must return a 64-bit integer for the value to
        /// arrive intact.
        /// </summary>
        [DllImport(LibTimeDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern long baseGetFileTime();

		[DllImport(LibTimeDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern long baseGetResetFileTime();

		/// <summary>
		/// Returns the raw int, because no bool marshaling is applied.
		/// </summary>
		[DllImport(LibTimeDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int baseIsSimTime();

		[DllImport(LibTimeDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint baseGetMilliSec();

		[DllImport(LibTimeDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern ulong baseGetTickCount();

		[DllImport(LibTimeDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern double baseGetWCTime();

		[DllImport(LibTimeDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern long baseGetReset();

	}
}
