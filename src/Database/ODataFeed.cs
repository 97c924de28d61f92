namespace ElleLix.HistClient.Database
{
    /// <summary>
    /// One batch of the tag feed: the token that asks for it, and whether its tags have been
    /// counted yet.
    /// </summary>
    public class ODataFeed
    {
        public string Token { get; set; }

        public bool Executed { get; set; }
    }
}
