/*
 * Declares a two-member enum and the handler signatures for completion events; every handler
 * receives the sender plus one result, either a DataSet, an affected-row count, or a single int or
 * string value.
 */
using System.Data;

namespace ElleLix.HistClient.Database
{
    public enum ExpectedUI { InSql9, InSql10 };

    public delegate void GetAnnotationsCompletedEventHandler(
        object sender, DataSet ds);

    public delegate void GetHistorianDataCompletedEventHandler(
        object sender, DataSet ds);

    public delegate void GetDataSetCompletedEventHandler(
        object sender, DataSet ds);

    public delegate void ExecuteNonQueryCompletedEventHandler(
        object sender, int rowsAffected);

    public delegate void ExecuteSingleIntValueCompletedEventHandler(
        object sender, int retValue);

    public delegate void ExecuteSingleStringValueCompletedEventHandler(
        object sender, string retValue);
}
