/*
 * Five COM-visible status levels named by colour, numbered from 0 for Gray to 4 for Red.
 */
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    [ComVisible(true)]
    public enum aaServersStatus
    {
        Gray = 0,

        Green = 1,

        Yellow = 2,

        Orange = 3,

        Red = 4
    }
}
