using System.Collections.Generic;
using System.Web.Mvc;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace DataMongo.Entities
{
    public class UserAcademyInfo
    {
        public ObjectId _id { get; set; }
        public int UserAcademyInfoId { get; set; }
        public int UserId { get; set; }
        public string ScName { get; set; }
        public string ScType { get; set; }
        public int ScCountryId { get; set; }
        public int ScState { get; set; }
        public int ScCity { get; set; }
        public int ScDegreeId { get; set; }
        public int ScStartDate { get; set; }
        public int ScEndDate { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        [BsonIgnore]
        public List<int> YearList { get; set; }
        [BsonIgnore]
        public SelectList DegreeList { get; set; }
        [BsonIgnore]
        public SelectList CityList { get; set; }
        [BsonIgnore]
        public SelectList CountryList { get; set; }
        [BsonIgnore]
        public SelectList StateList { get; set; }
    }
}
