using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    // Interface IServerDCM contained an ambiguity method signatures issue 
    // causing binding errors when using methods with
    // default parameters so IServerDCM2 is introduced to cover those situations.

    [
    Guid("C539272D-5E2B-42E5-A56B-DFFE7F57430D"),
    ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsDual)
    ]
    public interface IServerDCM2 : IServerDCM
    {
        /// <summary>
        /// Executes an sql command and returns a single string value
        /// </summary>
        /// <param name="commandText">The sql command</param>
        /// <param name="errorCode">Index in string array to check errors</param>
        /// <returns>The result value of the command</returns>
        string ExecuteSingleStringValue(string commandText, out int errorCode);
    }
}
