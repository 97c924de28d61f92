/*
 * Exposes to COM, as a dual interface, one read-only server reference carried by a server-list
 * change.
 */
using System;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    [
    Guid("33BA0441-7143-4ff7-B7AE-BDAD11143DE4"),
    ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsDual)
    ]
    public interface IServerListChangeArgsInterface
    {
        IServerInterface Server
        {
            get;
        }
    }
}
