using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class Tags
    {
        public ObjectId _id { get; set; }
        public string TagName { get; set; }
    }
}
