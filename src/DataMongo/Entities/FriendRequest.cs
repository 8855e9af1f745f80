using System;
using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class FriendRequest
    {
        public ObjectId _id { get; set; }
        public int FriendRequestId { get; set; }
        public int SenderId { get; set; }
        public int ReceiverId { get; set; }
        public DateTime RequestDate { get; set; }
        public bool IsRead { get; set; }
    }
}
