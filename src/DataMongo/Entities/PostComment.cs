using System;
using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class PostComment
    {
        public ObjectId _id { get; set; }
        public int CommentId { get; set; }
        public int PostId { get; set; }
        public int CommentedBy { get; set; }
        public DateTime CommentedDate { get; set; }
        public string Message { get; set; }
    }
}
