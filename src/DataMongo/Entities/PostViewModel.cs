namespace DataMongo.Entities
{
    public class PostViewModel
    {
        public Post Post { get; set; }
        public string Source { get; set; }
        public FeedSourceDetail FeedSourceDetail { get; set; }
    }
}
