using System;
using System.Web;
using ChatJs.Net;

namespace MVCMongo.Code
{
    /// <summary>
    /// Keeps the id of a browser's chat user in a cookie between requests.
    /// </summary>
    public static class ChatHelper
    {
        private const string CookieName = "chatjs-user";

        public static ChatUser GetChatUserFromCookie(HttpRequestBase request)
        {
            var cookie = request.Cookies[CookieName];
            int id;
            if (cookie == null || !int.TryParse(cookie.Value, out id))
                return null;
            return new ChatUser { Id = id };
        }

        public static void CreateNewUserCookie(HttpResponseBase response, ChatUser user)
        {
            response.Cookies.Add(new HttpCookie(CookieName, user.Id.ToString()));
        }

        public static void RemoveCookie(HttpResponseBase response)
        {
            response.Cookies.Add(new HttpCookie(CookieName) { Expires = DateTime.UtcNow.AddDays(-1) });
        }
    }
}
