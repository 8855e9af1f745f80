using System;
using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class FriendList
    {
        public ObjectId _id { get; set; }
        public int FriendListId { get; set; }
        public int MyId { get; set; }
        public int FriendId { get; set; }
        public DateTime AccpetDate { get; set; }
    }
}
