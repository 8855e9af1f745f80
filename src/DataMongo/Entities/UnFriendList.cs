using System;
using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class UnFriendList
    {
        public ObjectId _id { get; set; }
        public int UnFriendListId { get; set; }
        public int MyId { get; set; }
        public int FriendId { get; set; }
        public DateTime UnAccpetDate { get; set; }
    }
}
