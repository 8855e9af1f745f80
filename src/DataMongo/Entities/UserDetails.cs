using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class UserDetails
    {
        public ObjectId _id { get; set; }
        public int UserDetailsId { get; set; }
        public int UserId { get; set; }
        public string MobileNo { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Religion { get; set; }
        public string AboutYout { get; set; }
        public string FavQuotation { get; set; }
        public int SexualOrientationId { get; set; }
        public int EthnicityId { get; set; }
        public int HeightId { get; set; }
        public int WeightId { get; set; }
        public int EyeColorId { get; set; }
        public string Language { get; set; }
        public int LivingId { get; set; }
        public int ReligionId { get; set; }
        public int SmokingHabitId { get; set; }
        public int DrinkingHabitId { get; set; }
    }
}
