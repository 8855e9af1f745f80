// Stand-in for ChatJs.Net.ChatUser, the chat library's user, which no registry serves: the members the site sets.
namespace ChatJs.Net
{
    public class ChatUser
    {
        public enum StatusType
        {
            Offline,
            Online
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string ProfilePictureUrl { get; set; }
        public StatusType Status { get; set; }
        public string RoomId { get; set; }
    }
}
