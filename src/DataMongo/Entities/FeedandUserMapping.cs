using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class FeedandUserMapping
    {
        public ObjectId _id { get; set; }
        public int UserID { get; set; }
        public int CategoryId { get; set; }
    }
}
