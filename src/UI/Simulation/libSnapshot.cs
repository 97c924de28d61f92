using System.Runtime.InteropServices;
using System.Text;

namespace ElleLix.HistClient.UI.Simulation
{
    /// <summary>
    /// Calls bind to an absolute install path; the library must exist there or the first call
    /// throws DllNotFoundException.
    /// </summary>
    static class LibSnapshot
    {
        const string LibSnapshotDll = @"C:\Program Files (x86)\SIMSCI\CE\libSnapshot.dll";

        [DllImport(LibSnapshotDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sseInitialize(string programId, int connectionId);

        [DllImport(LibSnapshotDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void sseDisconnect(int iReconnect);

        /// <summary>
        /// The native side writes the file name as ANSI text into the caller's buffer, so pass a
        /// StringBuilder with room for it.
        /// </summary>
        [DllImport(LibSnapshotDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void sseGetSnapshotDirFileName(StringBuilder sFileName);

		/// <summary>
		/// Returns an int flag; pair each handled request with sseSetRequestComplete.
		/// </summary>
		[DllImport(LibSnapshotDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int sseGetSnapshotRequest();

		[DllImport(LibSnapshotDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void sseSetRequestComplete();
	}
}
