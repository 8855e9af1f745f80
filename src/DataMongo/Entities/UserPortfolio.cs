using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class UserPortfolio
    {
        public ObjectId _id { get; set; }
        public int UserPortfolioId { get; set; }
        public int UserId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageURl { get; set; }
    }
}
