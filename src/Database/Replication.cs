/*
 * Three replication choices, with None at value 2 rather than zero.
 */
namespace ElleLix.HistClient.Database
{
    public enum Replication
    {
        ReplicatedTag = 0, 

        ReplicatedEntity = 1, 

        None = 2
    }
}
