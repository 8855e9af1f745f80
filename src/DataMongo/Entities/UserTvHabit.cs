using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class UserTvHabit
    {
        public ObjectId _id { get; set; }
        public int IvHabitId { get; set; }
        public int UserDetailsId { get; set; }
    }
}
