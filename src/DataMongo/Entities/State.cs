using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class State
    {
        public ObjectId _id { get; set; }
        public int StateId { get; set; }
        public string Title { get; set; }
    }
}
