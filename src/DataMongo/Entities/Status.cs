using System;
using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class Status
    {
        public ObjectId _id { get; set; }
        public int StatusId { get; set; }
        public string StatusText { get; set; }
        public int UserId { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
