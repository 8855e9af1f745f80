using System;
using MongoDB.Bson;

namespace DataMongo.Entities
{
    public class Post
    {
        public ObjectId _id { get; set; }
        public int PostId { get; set; }
        public int PostedBy { get; set; }
        public DateTime PostedDate { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public int GroupId { get; set; }
        public int AlbumId { get; set; }
        public int NoOfPhotoUpload { get; set; }
    }
}
