using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class FeedPost
    {
        public ObjectId _id { get; set; }
        public int FeedPostId { get; set; }
        public string Title { get; set; }
        public string ShortDescription { get; set; }
        public string ImageURL1 { get; set; }
        public int SourceId { get; set; }
        public int CategoryId { get; set; }
        public string SourceLink { get; set; }
        public string PublishDate { get; set; }
        public int NumberofViews { get; set; }
        public bool IsUpcoming { get; set; }
        public string PostType { get; set; }
        public string Tags { get; set; }
        public int PostByUserId { get; set; }
        public bool IsActive { get; set; }
    }
}
