/*
 * Carries the user's sign-in state, id, name and picture URL for chat.
 */
namespace MVCMongo.ViewModel
{
    public class ChatViewModel
    {
        public bool IsUserAuthenticated { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string UserProfilePictureUrl { get; set; }
    }
}
