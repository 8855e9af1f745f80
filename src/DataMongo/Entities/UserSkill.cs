using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class UserSkill
    {
        public ObjectId _id { get; set; }
        public int UserSkillId { get; set; }
        public int UserId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
