using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class Category
    {
        public ObjectId _id { get; set; }
        public int CategoryId { get; set; }
        public string ShortDescription { get; set; }
        public string Tag { get; set; }
    }
}
