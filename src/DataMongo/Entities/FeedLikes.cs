using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class FeedLikes
    {
        public ObjectId _id { get; set; }
        public int FeedLikesId { get; set; }
        public int FeedPostId { get; set; }
        public int UserId { get; set; }
        public bool isLiked { get; set; }
    }
}
