/*
 * Extends IServerBase with query and retrieval calls in blocking and non-blocking forms, exposed
 * to COM as a dual interface. Each Async method is void and takes the same parameters as its
 * blocking twin, which returns a DataSet, int or string. The only channel this interface declares
 * for that result is the matching Completed event, whose handler type carries a value of the same
 * type. ExecuteNonQueryAsync pairs with the ExecuteNonQuery inherited from IServerBase.
 */
using System;
using System.Data;
using System.Security;
using System.Collections;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    [
    Guid("103a3e86-8d4e-11dc-9cdf-001372310503"),
    ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsDual)
    ]
    public interface IServerDCM : IServerBase
    {
        /// <summary>
        /// RequestId of call made via RDAS.
        /// </summary>
        int RequestId { get; set; }

        /// <summary>
        /// Obtain the user Autehntication Id.
        /// </summary>
        string DomainUser { get; set; }

        /// <summary>
        /// Obtain the user Authentication Password.
        /// </summary>
        SecureString DomainPassword { get; set; }

        // Proxied private methods for use by the server
        DataSet GetDataSet(string commandText);
        void GetDataSetAsync(string commandText);

        void ExecuteNonQueryAsync(string commandText);

        int ExecuteSingleIntValue(string commandText);
        void ExecuteSingleIntValueAsync(string commandText);

        /// <summary>
        /// IServerDCM2 adds an overload of this method with an out errorCode.
        /// </summary>
        string ExecuteSingleStringValue(string commandText);
        void ExecuteSingleStringValueAsync(string commandText);

        DataSet GetHistorianData(ArrayList tags, aaRetrievalOptions options,
            DateTime startTime, DateTime endTime);
        void GetHistorianDataAsync(ArrayList tags, aaRetrievalOptions options,
            DateTime startTime, DateTime endTime);

        /// <summary>
        /// Takes the same parameters as IServerInterface.GetAnnotations, which returns a DataView
        /// instead of a DataSet; tags and ignoredTags accept any IEnumerable, unlike the ArrayList
        /// taken by GetHistorianData.
        /// </summary>
        DataSet GetAnnotations(IEnumerable tags,
            IEnumerable ignoredTags, DateTime startTime, DateTime endTime,
            bool publicUser, bool allUsers);
        void GetAnnotationsAsync(IEnumerable tags,
            IEnumerable ignoredTags, DateTime startTime, DateTime endTime,
            bool publicUser, bool allUsers);

        event GetDataSetCompletedEventHandler GetDataSetCompleted;

        event ExecuteNonQueryCompletedEventHandler ExecuteNonQueryCompleted;

        event ExecuteSingleIntValueCompletedEventHandler
            ExecuteSingleIntValueCompleted;

        event ExecuteSingleStringValueCompletedEventHandler
            ExecuteSingleStringValueCompleted;

        event GetHistorianDataCompletedEventHandler GetHistorianDataCompleted;

        event GetAnnotationsCompletedEventHandler GetAnnotationsCompleted;
    }
}
