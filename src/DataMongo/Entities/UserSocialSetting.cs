using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class UserSocialSetting
    {
        public ObjectId _id { get; set; }
        public int SocialSettingId { get; set; }
        public int UserDetailsId { get; set; }
    }
}
