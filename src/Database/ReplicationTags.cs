/*
 * Pairs a destination tag name with a replication server name.
 */
namespace ElleLix.HistClient.Database
{
    public class ReplicationTags
    {
        public string DestinationTagName { get; set; }

        public string ReplicationServerName { get; set; }
    }
}
