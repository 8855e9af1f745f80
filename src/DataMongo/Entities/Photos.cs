using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class Photos
    {
        public ObjectId _id { get; set; }
        public int PhotoId { get; set; }
        public int AlbumId { get; set; }
        public string PhotoUrl { get; set; }
    }
}
