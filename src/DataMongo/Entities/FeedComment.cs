using System;
using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class FeedComment
    {
        public ObjectId _id { get; set; }
        public int CommentId { get; set; }
        public int FeedId { get; set; }
        public int ReplyCommentId { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CommentedOn { get; set; }
    }
}
