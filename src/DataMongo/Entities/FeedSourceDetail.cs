using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class FeedSourceDetail
    {
        public ObjectId _id { get; set; }
        public int UserPostId { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string ImageUrl { get; set; }
        public string Embed { get; set; }
    }
}
