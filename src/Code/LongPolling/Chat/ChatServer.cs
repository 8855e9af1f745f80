using System.Collections.Concurrent;
using System.Collections.Generic;
using ChatJs.Net;

namespace MVCMongo.Code.LongPolling.Chat
{
    /// <summary>
    /// The chat rooms by id, kept in memory.
    /// </summary>
    public static class ChatServer
    {
        public static readonly ConcurrentDictionary<string, ChatRoom> Rooms = new ConcurrentDictionary<string, ChatRoom>();

        public static void SetupRoomIfNonexisting(string roomId)
        {
            Rooms.GetOrAdd(roomId, id => new ChatRoom());
        }
    }

    public class ChatRoom
    {
        private readonly List<ChatUser> _users = new List<ChatUser>();

        public void RegisterNewUser(ChatUser user)
        {
            lock (_users)
                _users.Add(user);
        }

        public List<ChatUser> GetUsers()
        {
            lock (_users)
                return new List<ChatUser>(_users);
        }
    }
}
