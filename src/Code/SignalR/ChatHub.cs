using System.Collections.Generic;
using System.Linq;
using ChatJs.Net;

namespace MVCMongo.Code.SignalR
{
    /// <summary>
    /// The chat users known to the site, kept in memory: they are gone when the application restarts.
    /// </summary>
    public class ChatHub
    {
        private static readonly List<ChatUser> Users = new List<ChatUser>();

        public static void RegisterNewUser(ChatUser user)
        {
            lock (Users)
                Users.Add(user);
        }

        public static bool IsUserRegistered(ChatUser user)
        {
            lock (Users)
                return Users.Any(x => x.Id == user.Id);
        }

        public static bool IsEmailInChatUser(string email)
        {
            lock (Users)
                return Users.Any(x => x.Email == email);
        }
    }
}
