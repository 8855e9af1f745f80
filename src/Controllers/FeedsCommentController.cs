/*
 * Serves feed posts with their latest comments and stores new comments, reading the Mongo
 * collections "FeedPost", "FeedComment" and "Users". GetPosts picks a post list by feed type, then
 * turns each post into a display object with image, share links, like data, up to two recent
 * comments and a comment count, returning at most 30. PostPostComment stamps a new comment with
 * the signed-in user, the time and the next comment id, saves it, and returns it with status 201.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using DataMongo;
using DataMongo.Entities;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;
using System.Net.Mail;
using WebMatrix.WebData;
using System.Configuration;
using MVCMongo.Services;




namespace MVCMongo.Controllers
{
    public class FeedsCommentController : ApiController
    {      
        /// <summary>
        /// Share bases; each link appends the configured share URL, the post id and the encoded
        /// title.
        /// </summary>
        private string fbBaseUrl = "http://www.facebook.com/sharer.php?u=";
        private string twitterUrl = "http://twitter.com/home?status=";

        // get feeds
        public object GetPosts(int feedtype, int CategoryId)
        {            
            var connFeedComment = new RepositoryBaseMongo("FeedComment");

            var conn = new RepositoryBaseMongo("FeedPost");
            var userconnection = new RepositoryBaseMongo("Users");
            var shareUrl = ConfigurationManager.AppSettings["ShareLinkUrl"].ToString() + "/Feed/";

            List<FeedPost> postList = new List<FeedPost>();

            // The ifs are exclusive, and types 1 and 2 give the same list; any feedtype outside 1
            // to 7 leaves the list empty, so the result is empty.
            if (feedtype == 1 || feedtype == 2)
            {
                postList = conn.GetAll<FeedPost>().Where(x => x.PostType != "submit" && x.PostType != "submitUrl").OrderByDescending(x => x.FeedPostId).ToList();
            }
            if (feedtype == 3)
            {
                postList = conn.GetAll<FeedPost>().OrderByDescending(x => x.NumberofViews).ToList();
            }
            if (feedtype == 4) // for Hot News
            {
                postList = conn.GetAll<FeedPost>().Where(x => x.IsUpcoming).ToList();
            }
            if(feedtype==5) // by category
            {
                // CategoryId is read only by feed type 5.
                postList = conn.GetAll<FeedPost>().Where(x => x.CategoryId==CategoryId).ToList();
            }
            if (feedtype == 6)
            {
                postList = conn.GetAll<FeedPost>().Where(x => x.PostType == "submit").ToList();
            }
            if (feedtype == 7)
            {
                postList = conn.GetAll<FeedPost>().Where(x => x.PostType == "submitUrl").ToList();
            }


            // Type 3 keeps its most-viewed order, and every other type is re-sorted newest id
            // first. Select is deferred, so with Take(30) at most 30 posts are projected when the
            // result is enumerated.
            var posts = (feedtype == 3 ? postList.AsEnumerable() : postList.OrderByDescending(feed => feed.FeedPostId)).Select(feed =>
                {
                    
                    var FeedImage = ConfigurationManager.AppSettings["ImageLinkUrl"] + feed.ImageURL1;
                    var Title = feed.Title;
                    var FeedSource = UtilityService.GetSourceNameById(feed.SourceId);
                    var ShortDesc = feed.ShortDescription;
                    var FeedPostId = feed.FeedPostId;
                    var LikeCount = UtilityService.GetFeedLikeCount(feed.FeedPostId);
                    var Like = UtilityService.GetLikeOrUnlike(feed.FeedPostId);
                    var PublishDate = feed.PublishDate;
                    // geting url contact
                    var webLink = "/Feed/" + feed.FeedPostId + "/" + UtilityService.RemoveSpecialCharacters(feed.Title);
                    var shareFBlink = "javascript:popup_share('" + fbBaseUrl + shareUrl + feed.FeedPostId + "/" + ShareLinkTitle(feed.Title) + "&t=Share',800,320)";
                    var shareT1 = "javascript:popup_share('" + twitterUrl + shareUrl + feed.FeedPostId + "/" + ShareLinkTitle(feed.Title) + "',800,320)";

                    
                    // Each projected post loads the whole comment and user collections again.
                    var feedcomments = connFeedComment.GetAll<FeedComment>();
                    var users = userconnection.GetAll<Users>().ToList();

                    // The inner join drops comments whose UserId has no user and repeats a comment
                    // if two users share its id. Take(2) keeps the two newest by CommentedOn, and
                    // OrderBy then shows them by id; newest ids 9 then 7 come out as 7, 9.
                    var comments = feedcomments.Join(users,
                                       comment => comment.UserId,
                                       user => user.UserId,
                                       (comment, user) => new { comment, user })
                            .Where(comment => comment.comment.FeedId == feed.FeedPostId)
                            .OrderByDescending(x => x.comment.CommentedOn)
                            .Select(x => new {
                                CommentedBy = x.comment.Name,
                                CommentedByAvatar = "/Content/UserProfile/User/" + x.user.ImageUrl,
                                CommentedOn = x.comment.CommentedOn,
                                CommentId = x.comment.CommentId,
                                Description = x.comment.Description,
                                FeedId = x.comment.FeedId
                            })
                            .Take(2)
                            .OrderBy(x => x.CommentId);

                    // The count comes from UtilityService, not from this join, so it can exceed
                    // the comments shown.
                    var CommentCount = "Comment ( " + UtilityService.GetCommentCount(feed.FeedPostId) + " )";
                    var feeds = new { FeedImage, Title, FeedSource, ShortDesc, FeedPostId, LikeCount, Like, PublishDate, webLink, shareFBlink, shareT1, comments, CommentCount }; 
                    return feeds;

                }
            );  
         

            return posts.Take(30);
        }

        private static string ShareLinkTitle(string title)
        {
            // Single quotes become backticks so a title cannot end the quoted popup_share
            // argument. Escaping % after encoding keeps a literal percent through URL decoding;
            // "50% off" becomes "50%25 off".
            return HttpUtility.JavaScriptStringEncode(title.Replace("'", "`")).Replace("%", "%25");
        }

        

        public HttpResponseMessage PostPostComment(FeedComment feedComment)
        {
            var users = new RepositoryBaseMongo("Users");
            // With no matching user, currentUser stays a new empty Users, and the avatar path is
            // built from its ImageUrl.
            var userCurrent = users.GetAll<Users>().Where(u => u.UserId == WebSecurity.CurrentUserId).ToList();
            Users currentUser = new Users();
            if (userCurrent.Count > 0)
                currentUser = userCurrent[0];


            feedComment.CommentedOn = DateTime.UtcNow;
            var conn = new RepositoryBaseMongo("FeedComment");
            var allcomment = conn.GetAll<FeedComment>().ToList();
            // The new id is the largest stored CommentId plus one, or 1 for an empty collection; a
            // maximum of 41 gives 42.
            int i = 0;
            if (allcomment.Any())
                i = allcomment.Max(x => x.CommentId);
            i++;
            feedComment.CommentId = i;
            // Name and UserId come from the signed-in user, replacing whatever the request sent.
            feedComment.Name = UtilityService.GetCurrentUserFullName(WebSecurity.CurrentUserId);
            feedComment.UserId = WebSecurity.CurrentUserId;
            conn.InsertOrUpdate<FeedComment>(feedComment);

         var comment= new{
                CommentedBy = feedComment.Name,
                CommentedByAvatar = "/Content/UserProfile/User/" + currentUser.ImageUrl,
                CommentedOn = feedComment.CommentedOn,
                CommentId = feedComment.CommentId,
                Description = feedComment.Description,
                FeedId = feedComment.FeedId,
            };

            // The Location header points at the "DefaultApi" route with the new comment id.
            var response = Request.CreateResponse(HttpStatusCode.Created, comment);
            response.Headers.Location = new Uri(Url.Link("DefaultApi", new { id = feedComment.CommentId }));
            return response;
        }
    }
}
