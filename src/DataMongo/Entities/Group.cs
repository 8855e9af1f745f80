using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class Group
    {
        public ObjectId _id { get; set; }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public string Type { get; set; }
    }
}
