/*
 * Gathers statuses, chat user data, a group and a post type for a profile page.
 */
using DataMongo.Entities;
using System.Collections.Generic;

namespace MVCMongo.ViewModel
{
    public class ProfileIndexViewModel
    {
        public IEnumerable<Status> Statuses { get; set; }
        public ChatViewModel ChatModel { get; set; }
        public Group Group { get; set; }
        public string PostType { get; set; }
    }
}
