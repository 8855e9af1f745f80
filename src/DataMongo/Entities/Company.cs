using System.Collections.Generic;
using System.Web.Mvc;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace DataMongo.Entities
{
    public class Company
    {
        public ObjectId _id { get; set; }
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public int ProductServiceCategoryId { get; set; }
        [BsonIgnore]
        public List<SelectListItem> ProductServiceCategoryList { get; set; }
    }
}
