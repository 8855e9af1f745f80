/*
 * Gathers static helpers for a social feed site: counts, names, images and share links looked up
 * in Mongo collections, plus web page scraping and image downloads. Each lookup opens a
 * RepositoryBaseMongo on a named collection, reads it with GetAll and filters with LINQ, so no
 * state is kept between calls. Several helpers act on the signed-in user through
 * WebSecurity.CurrentUserId, and GetUserchatFriendList builds on GetUserNamebyId. Web access goes
 * through WebClient, and DownloadImageFromUrl runs IsPublicUrl before it fetches anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DataMongo;
using DataMongo.Entities;
using System.Threading;
using WebMatrix.WebData;
using System.Text.RegularExpressions;
using System.Configuration;
using ChatJs.Net;
using Group = DataMongo.Entities.Group;

namespace MVCMongo.Services
{
    public static class UtilityService
    {
        /// <summary>
        /// Returns the first image on the page whose resolved, lowercased address is a .jpg or
        /// .jpeg under a known media folder, or null if none is found. Errors from the download
        /// itself are not caught, because it runs before the try block.
        /// </summary>
        public static string GetImageUrlFromSite(string stringUrl)
        {
            var HTML = string.Empty;
            using (var client = new System.Net.WebClient())
            {
                HTML = client.DownloadString(stringUrl);
            }
            // Group 1 captures the src value, whether quoted or not, up to a quote, space or
            // closing bracket.
            String strRegex = "<img[^>]*?src\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>";
            Regex myRegex = new Regex(strRegex, RegexOptions.Singleline | RegexOptions.IgnoreCase);MatchCollection matches = myRegex.Matches(HTML);
            try
            {
                if (matches.Count > 0)
                {
                    string src, imageUrl;
                    foreach (Match match in matches)
                    {

                        src = match.Groups[1].Value;
                        // Resolves relative src values against the page address, so "img/a.jpg" on
                        // a page in /news/ becomes an absolute URL under /news/. A src that cannot
                        // form a URI throws here and ends the method with null.
                        imageUrl = new Uri(new Uri(stringUrl), src).ToString().ToLower();
                        // All tests run on the lowercased URL, so matching ignores case. Any URL
                        // that contains "height" or "width", for example in a query string, is
                        // skipped.
                        if ((imageUrl.Contains("/media/") || imageUrl.Contains("/assets/img/") ||
                            imageUrl.Contains("/assets/images/") ||
                            imageUrl.Contains("/assets/") ||
                            imageUrl.Contains("/images/article/") ||
                            imageUrl.Contains("/images/") ||
                            imageUrl.Contains("/files/")) && !imageUrl.Contains("/ads/") &&
                            !imageUrl.Contains(".png") && (imageUrl.Contains(".jpg") || imageUrl.Contains(".jpeg")) && !imageUrl.Contains(".gif")
                            && !imageUrl.Contains("height") && !imageUrl.Contains("width"))
                        {
                            return imageUrl;
                        }
                    }
                }
               
                    return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Subtracts birth year from the current UTC year, then takes one off if this year's
        /// birthday has not yet come. For someone born later in the year than today's month and
        /// day, the raw difference is one too high and gets reduced.
        /// </summary>
        public static int GetAge(DateTime birthDay)
        {
            var today = DateTime.UtcNow.Date;
            int age = today.Year - birthDay.Year;
            if (birthDay.Date > today.AddYears(-age))
                age--;
            return age;
        }
        /// <summary>
        /// Builds a javascript: link that calls popup_share with the Facebook sharer URL for the
        /// post. Apostrophes in the title become backticks because the URL sits inside a
        /// single-quoted script string. If no post matches, the fields of a newly constructed
        /// FeedPost are used.
        /// </summary>
        public static string GetFacebookShareLink(int feedpostId)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FeedPost");
            var feedpostlist = repo.GetAll<FeedPost>().Where(f => f.FeedPostId == feedpostId).ToList();
            FeedPost feedpost = new FeedPost();
            if (feedpostlist.Count > 0)
                feedpost = feedpostlist[0];

            var feedurl = ConfigurationManager.AppSettings["ShareLinkUrl"].ToString() + "/Feed/" + feedpost.FeedPostId + "/" + feedpost.Title.Replace("'", "`");
            var fblink = "javascript:popup_share('http://www.facebook.com/sharer.php?u=" + feedurl + "&t=Share',800,320)";
            return fblink;
        }
        /// <summary>
        /// Same lookup and URL scheme as the Facebook link, but the post URL is passed as the
        /// Twitter status text and no title parameter is added.
        /// </summary>
        public static string GettwitterShareLink(int feedpostId)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FeedPost");
            var feedpostlist = repo.GetAll<FeedPost>().Where(f => f.FeedPostId == feedpostId).ToList();
            FeedPost feedpost = new FeedPost();
            if (feedpostlist.Count > 0)
                feedpost = feedpostlist[0];
            var feedurl = ConfigurationManager.AppSettings["ShareLinkUrl"].ToString() + "/Feed/" + feedpost.FeedPostId + "/" + feedpost.Title.Replace("'", "`");
            var tweetlink = "javascript:popup_share('http://twitter.com/home?status=" + feedurl + "',800,320)";
            return tweetlink;
        }
        /// <summary>
        /// Keeps ASCII letters, digits and underscores, turns spaces and dots into hyphens, and
        /// drops everything else. For example, "a.b c!" gives "a-b-c".
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_')
                {
                    // A dot passes the first test only so it can be handled below. It is never
                    // copied itself.
                    if (c != '.')
                        sb.Append(c);
                }
                if (c == ' ' || c == '.')
                    sb.Append('-');
            }


            return sb.ToString();
        }
        /// <summary>
        /// Counts the posts whose SourceId matches. GeTagFeedsCount below does the same for
        /// CategoryId.
        /// </summary>
        public static int GetSourceFeedCount(int sourceId)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FeedPost");
            var feedpostlist = repo.GetAll<FeedPost>().Where(f => f.SourceId == sourceId).ToList();
            return feedpostlist.Count();
        }
        public static int GeTagFeedsCount(int categoryId)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FeedPost");
            var feedpostlist = repo.GetAll<FeedPost>().Where(f => f.CategoryId == categoryId).ToList();
            return feedpostlist.Count();
        }
        /// <summary>
        /// Returns Tag from the first matching category, or from a newly constructed Category when
        /// none matches.
        /// </summary>
        public static string GetTagbyCategory(int categoryId)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("Category");
            var categorylist = repo.GetAll<Category>().Where(f => f.CategoryId == categoryId).ToList();
            Category category = new Category();
            if (categorylist.Count > 0)
                category = categorylist[0];
            return category.Tag;
        }
        public static int GetCommentCount(int feedid)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FeedComment");
            var commentlist = repo.GetAll<FeedComment>().Where(f => f.FeedId == feedid).ToList();
            return commentlist.Count();
        }
        /// <summary>
        /// Returns false when the address fails IsPublicUrl or when anything throws, including the
        /// DNS lookup inside IsPublicUrl. A successful download is followed by a one-second pause
        /// before returning true.
        /// </summary>
        public static bool DownloadImageFromUrl(string imageUrl, string saveurl)
        {
            try
            {
                if (!IsPublicUrl(imageUrl))
                    return false;
                using (WebClient webClient = new WebClient())
                    webClient.DownloadFile(imageUrl, saveurl);
                Thread.Sleep(1000);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether a web address is http or https and its host is on no loopback, private or link-local address,
        /// so that the site fetches no page of its own machine or network for a user.
        /// </summary>
        public static bool IsPublicUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return false;
            // Every resolved address must pass, so a host with one private address among public
            // ones is rejected. If the lookup yields no addresses, the loop is skipped and true is
            // returned.
            foreach (var address in Dns.GetHostAddresses(uri.DnsSafeHost))
            {
                // IPv4-mapped IPv6 addresses are converted back so that the four-byte checks below
                // apply to them.
                var ip = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
                var b = ip.GetAddressBytes();
                if (IPAddress.IsLoopback(ip) || ip.Equals(IPAddress.IPv6Any) || ip.IsIPv6LinkLocal || ip.IsIPv6SiteLocal || (b.Length == 16 && (b[0] & 0xFE) == 0xFC)
                    || (b.Length == 4 && (b[0] == 0 || b[0] == 10 || b[0] == 127 || (b[0] == 169 && b[1] == 254) || (b[0] == 172 && (b[1] & 0xF0) == 16) || (b[0] == 192 && b[1] == 168))))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts .jpg, .jpeg and .png in any letter case, because the extension from
        /// Path.GetExtension includes the dot and is lowercased.
        /// </summary>
        public static bool IsImageFile(string fileName)
        {
            var extension = Path.GetExtension(fileName).ToLower();
            return extension == ".jpg" || extension == ".png" || extension == ".jpeg";
        }

        /// <summary>
        /// Returns UserName of the first matching user, or the value on a newly constructed Users
        /// when no user has that id.
        /// </summary>
        public static string GetUserNamebyId(int id)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("Users");
            var userlist = repo.GetAll<Users>().Where(f => f.UserId == id).ToList();
            Users user = new Users();
            if (userlist.Count > 0)
                user = userlist[0];
            return user.UserName;
        }

        /// <summary>
        /// Returns the source's ShortDescription, not a separate name field.
        /// </summary>
        public static string GetSourceNameById(int id)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("Source");
            var sourcelist = repo.GetAll<Source>().Where(f => f.SourceId == id).ToList();
            Source source = new Source();
            if (sourcelist.Count > 0)
                source = sourcelist[0];
            return source.ShortDescription;
        }

        /// <summary>
        /// Picks the last matching photo in the order GetAll yields them, or an empty string when
        /// the album has none.
        /// </summary>
        public static string GetImageByAlbumId(int albumId)
        {
            string ImageUrl = "";
            RepositoryBaseMongo Imagerepo = new RepositoryBaseMongo("Photos");
            var albumImage = Imagerepo.GetAll<Photos>().LastOrDefault(x => x.AlbumId == albumId);
            if (albumImage != null)
            {
                ImageUrl = albumImage.PhotoUrl;
            }
            return ImageUrl;

        }

        public static string GetImageByPhotoId(int photoId)
        {
            string ImageUrl = "";
            RepositoryBaseMongo Imagerepo = new RepositoryBaseMongo("Photos");
            var photo = Imagerepo.GetAll<Photos>().FirstOrDefault(x => x.PhotoId == photoId);
            if (photo != null)
            {
                ImageUrl = photo.PhotoUrl;
            }
            return ImageUrl;
        }

        /// <summary>
        /// Counts only like records flagged isLiked and returns a ready-made display sentence
        /// rather than a number.
        /// </summary>
        public static string GetFeedLikeCount(int feedpostid)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FeedLikes");
            var count = repo.GetAll<FeedLikes>().Count(x => x.FeedPostId == feedpostid && x.isLiked);
            string likedperson = count + " people liked this.";
            return likedperson;

        }

        /// <summary>
        /// Any like record by the current user on the post yields "Unlike", whatever its isLiked
        /// flag holds. This differs from GetFeedLikeCount, which counts only rows with isLiked set.
        /// </summary>
        public static string GetLikeOrUnlike(int feedid)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FeedLikes");
            int count = repo.GetAll<FeedLikes>().Count(x => x.FeedPostId == feedid && x.UserId == WebSecurity.CurrentUserId);
            if (count > 0)
            {
                return "Unlike";
            }
            else
                return "Like";
        }
        public static List<FriendRequest> FriendRequestList(int userId)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FriendRequest");
            // ToList loads every friend request before filtering, so the receiver and unread tests
            // run in memory.
            var frlist = repo.GetAll<FriendRequest>().ToList().Where(x => x.ReceiverId == userId && !x.IsRead).ToList();
            return frlist;
        }
        /// <summary>
        /// Joins first and last name with a space, or returns an empty string when the signed-in
        /// user has no record. The overload below does the same for a given id.
        /// </summary>
        public static string GetCurrentUserFullName()
        {
            string CurrentUserFullName = "";
            RepositoryBaseMongo repo = new RepositoryBaseMongo("Users");
            var user = repo.GetAll<Users>().FirstOrDefault(u => u.UserId == WebSecurity.CurrentUserId);
            if (user != null)
            {
                CurrentUserFullName = user.FirstName + " " + user.LastName;
            }
            return CurrentUserFullName;
        }
        public static string GetCurrentUserFullName(int userId)
        {
            string CurrentUserFullName = "";
            RepositoryBaseMongo repo = new RepositoryBaseMongo("Users");
            var user = repo.GetAll<Users>().FirstOrDefault(u => u.UserId == userId);
            if (user != null)
            {
                CurrentUserFullName = user.FirstName + " " + user.LastName;
            }
            return CurrentUserFullName;
        }
        public static string GetCurrentUserImage()
        {
            string CurrentUserImage = "";
            RepositoryBaseMongo repo = new RepositoryBaseMongo("Users");
            var user = repo.GetAll<Users>().FirstOrDefault(u => u.UserId == WebSecurity.CurrentUserId);
            if (user != null)
            {
                CurrentUserImage = user.ImageUrl;
            }
            return CurrentUserImage;
        }
        public static string GetCurrentUserImage(int userId)
        {
            string CurrentUserImage = "";
            RepositoryBaseMongo repo = new RepositoryBaseMongo("Users");
            var user = repo.GetAll<Users>().FirstOrDefault(u => u.UserId == userId);
            if (user != null)
            {
                CurrentUserImage = user.ImageUrl;
            }
            return CurrentUserImage;
        }
        /// <summary>
        /// Compares user names case-insensitively by lowercasing both sides, then uses the first
        /// match.
        /// </summary>
        public static string GetUserImageByUserName(string username)
        {
            string CurrentUserImage = "";
            RepositoryBaseMongo repo = new RepositoryBaseMongo("Users");
            var users = repo.GetAll<Users>().Where(u => u.UserName.ToLower() == username.ToLower());
            if (users.Any())
            {
                CurrentUserImage = users.FirstOrDefault().ImageUrl;
            }
            return CurrentUserImage;
        }

        /// <summary>
        /// Counts the same unread incoming requests that FriendRequestList returns.
        /// </summary>
        public static int FindingFriend(int userId)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FriendRequest");
            var frlist = repo.GetAll<FriendRequest>().ToList().Where(x => x.ReceiverId == userId && !x.IsRead).ToList();
            return frlist.Count();
        }
        /// <summary>
        /// Collects the group ids of the current user's memberships first, then returns the groups
        /// whose id is in that list.
        /// </summary>
        public static IEnumerable<Group> GetGroupList()
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("Group");
            RepositoryBaseMongo repomember = new RepositoryBaseMongo("GroupMember");
            var member = repomember.GetAll<GroupMember>().Where(x => x.MemberID == WebSecurity.CurrentUserId).Select(x => x.GroupId).ToList();
            var groupList = repo.GetAll<Group>().Where(x => member.Contains(x.GroupId)).ToList();
            return groupList;

        }
        public static string GetGroupNamebyId(int groupId)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("Group");
            var groupList = repo.GetAll<Group>().Where(x => x.GroupId == groupId);
            if (groupList.Any())
                return groupList.FirstOrDefault().GroupName;
            else
                return string.Empty;
        }
        /// <summary>
        /// A friendship may be stored in either direction, so both the rows where the user is MyId
        /// and those where the user is FriendId are read. Union merges them and drops duplicate
        /// ids.
        /// </summary>
        public static List<int> GetFriendList()
        {
            var userId = WebSecurity.CurrentUserId;
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FriendList");
            var acceptedByMe = repo.GetAll<FriendList>().Where(x => x.MyId == userId).Select(x => x.FriendId);
            var acceptedMe = repo.GetAll<FriendList>().Where(x => x.FriendId == userId).Select(x => x.MyId);
            return acceptedByMe.Union(acceptedMe).ToList();
        }
        public static string GetCategoryNameById(int id)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("Category");
            var categorylist = repo.GetAll<Category>().Where(f => f.CategoryId == id).ToList();
            Category category = new Category();
            if (categorylist.Count > 0)
                category = categorylist[0];
            return category.ShortDescription;
        }
        public static List<int> GetFriendList(int userId)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FriendList");
            var acceptedByMe = repo.GetAll<FriendList>().Where(x => x.MyId == userId).Select(x => x.FriendId);
            var acceptedMe = repo.GetAll<FriendList>().Where(x => x.FriendId == userId).Select(x => x.MyId);
            return acceptedByMe.Union(acceptedMe).ToList();
        }
        /// <summary>
        /// Each entry has the form "friendId_imageUrl". Every friend triggers its own Users lookup
        /// through GetCurrentUserImage, and Union drops identical strings.
        /// </summary>
        public static List<string> GetFriendListForImage()
        {
            var userId = WebSecurity.CurrentUserId;
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FriendList");
            var acceptedByMe = repo.GetAll<FriendList>().Where(x => x.MyId == userId).Select(x => x.FriendId + "_" + GetCurrentUserImage(x.FriendId));
            var acceptedMe = repo.GetAll<FriendList>().Where(x => x.FriendId == userId).Select(x => x.MyId + "_" + GetCurrentUserImage(x.MyId));
            return acceptedByMe.Union(acceptedMe).ToList();
        }
        /// <summary>
        /// True only when the current user has a membership row in that group marked IsAdmin.
        /// </summary>
        public static bool IsGroupAdmin(int groupId)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("GroupMember");
            var member = repo.GetAll<GroupMember>().Where(x => x.MemberID == WebSecurity.CurrentUserId && x.GroupId==groupId && x.IsAdmin).ToList();
            if (member.Any())
            {
                return true;
            }
            else
                return false;
        }
        public static int GroupMemberCount(int groupId)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("GroupMember");
            var member = repo.GetAll<GroupMember>().Where(x => x.GroupId == groupId).ToList();
            return member.Count();
        }

        /// <summary>
        /// Keeps only the chat users whose Email equals the UserName of one of the current user's
        /// friends. An empty list is returned unchanged without any lookup.
        /// </summary>
        public static List<ChatUser> GetUserchatFriendList(List<ChatUser> Userlist)
        {
            if (Userlist.Any()) { 
            var currentUserid = WebSecurity.CurrentUserId;
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FriendList");
            var acceptedByMe = repo.GetAll<FriendList>().Where(x => x.MyId == currentUserid).Select(x => x.FriendId);
            var acceptedMe = repo.GetAll<FriendList>().Where(x => x.FriendId == currentUserid).Select(x => x.MyId);
            var idlist = acceptedByMe.Union(acceptedMe).ToList();
            var usernames = new List<string>();
            // Each friend id costs one Users lookup through GetUserNamebyId.
            foreach (var userId in idlist)
            {
                usernames.Add(UtilityService.GetUserNamebyId(userId));
            }
            return Userlist.Where(x => usernames.Contains(x.Email)).ToList();
        }
            return Userlist;
        }
    }
}
