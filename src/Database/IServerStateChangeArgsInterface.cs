/*
 * Read-only COM dual interface describing a server state change: which server, its new
 * aaServerState, when it happened and a message. Every member is a getter only.
 */
using System;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    [
    Guid("F46BF38A-9D8C-4fab-AAF9-AF913FFA6F20"),
    ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsDual)
    ]
    public interface IServerStateChangeArgsInterface
    {
        IServerInterface Server
        {
            get;
        }

        aaServerState State
        {
            get;
        }

        DateTime When
        {
            get;
        }

        String Message
        {
            get;
        }
    }
}
