using System;
using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class GroupMember
    {
        public ObjectId _id { get; set; }
        public int GroupId { get; set; }
        public int MemberID { get; set; }
        public bool IsAdmin { get; set; }
        public DateTime JoinDate { get; set; }
    }
}
