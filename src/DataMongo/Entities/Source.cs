using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class Source
    {
        public ObjectId _id { get; set; }
        public int SourceId { get; set; }
        public string ShortDescription { get; set; }
    }
}
