using System;
using MongoDB.Bson.Serialization.Attributes;

namespace DataMongo.Entities
{
    /// <summary>
    /// Keyed by the membership account's UserId, so a user is found by that id.
    /// </summary>
    public class Users
    {
        [BsonId]
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string BhUsername { get; set; }
        public string Gender { get; set; }
        public DateTime BirthDay { get; set; }
        public string ImageUrl { get; set; }
    }
}
