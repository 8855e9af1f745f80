using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class Album
    {
        public ObjectId _id { get; set; }
        public int AlbumId { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
    }
}
