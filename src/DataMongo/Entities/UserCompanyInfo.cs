using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace DataMongo.Entities
{
    public class UserCompanyInfo
    {
        public ObjectId _id { get; set; }
        public int UserCompanyInfoId { get; set; }
        public int UserId { get; set; }
        public string CompanyName { get; set; }
        public string CompanyDivision { get; set; }
        public int CompanyStartDate { get; set; }
        public int CompanyEndDate { get; set; }
        public string Description { get; set; }
        [BsonIgnore]
        public List<int> YearList { get; set; }
    }
}
