using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class Country
    {
        public ObjectId _id { get; set; }
        public int CountryID { get; set; }
        public string Title { get; set; }
    }
}
