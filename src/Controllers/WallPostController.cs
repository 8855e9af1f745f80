/*
 * Creates a wall post through Web API and answers with a summary of it. The new post id is one
 * more than the largest PostId found by loading every stored post in the "UserPost" collection.
 * The post is stamped with the current user and UTC time, then saved. When the view model's Source
 * is exactly "share this", the code also downloads the shared item's image into a folder under the
 * application's base directory and saves a FeedSourceDetail keyed by the same post id. The reply
 * is 201 with a Location link built from the DefaultApi route.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using DataMongo;
using DataMongo.Entities;
using WebMatrix.WebData;
using MVCMongo.Services;


namespace MVCMongo.Controllers
{
    public class WallPostController : ApiController
    {
        // POST /api/wallpost
        public HttpResponseMessage PostPost(PostViewModel postViewModel)
        {
            var userPostRespository = new RepositoryBaseMongo("UserPost");
            // An empty collection leaves 0, which the increment turns into 1; posts with ids 3 and
            // 7 give 8.
            var maxPostId = 0;
            var post = userPostRespository.GetAll<Post>().ToList();
            if(post.Any())
            {
                maxPostId = post.Max(x => x.PostId);
            }
            maxPostId++;
            postViewModel.Post.PostedBy = WebSecurity.GetUserId(WebSecurity.CurrentUserName);
            postViewModel.Post.PostedDate = DateTime.UtcNow;
            postViewModel.Post.PostId = maxPostId;
            
            
            // Only the exact string "share this" is kept; any other value, null included, is
            // stored as an empty string, which is why the later check reads the view model's
            // Source rather than the post's.
            if (postViewModel.Source == "share this")
                postViewModel.Post.Source = postViewModel.Source;
            else
            {
                postViewModel.Post.Source = "";
            }
            // The post is saved before the shared detail, so the UserPostId written below refers
            // to a post already stored.
            userPostRespository.InsertOrUpdate(postViewModel.Post);
            
            if (postViewModel.Source == "share this")
            {
                var sharedPostRespository = new RepositoryBaseMongo("FeedSourceDetail");
                var feedSourceDetail = new FeedSourceDetail();
                feedSourceDetail.UserPostId = maxPostId;
                feedSourceDetail.Body = postViewModel.FeedSourceDetail.Body;
                feedSourceDetail.Title = postViewModel.FeedSourceDetail.Title;
                var dstFullPath = String.Concat(AppDomain.CurrentDomain.BaseDirectory, @"Content\UserProfile\PostShareImage\");

                if (!System.IO.Directory.Exists(dstFullPath))
                { //Create directory if not exist
                    System.IO.Directory.CreateDirectory(dstFullPath);
                }
                // For post 8 the image file is named "8_" plus the title with special characters
                // removed, plus ".jpg". The same expression is rebuilt below so that ImageUrl
                // stores only that file name, not the full disk path.
                var saveLocationPath = String.Concat(AppDomain.CurrentDomain.BaseDirectory, @"Content\UserProfile\PostShareImage\", maxPostId + "_", UtilityService.RemoveSpecialCharacters(postViewModel.FeedSourceDetail.Title), ".jpg");
                var isSucceed = UtilityService.DownloadImageFromUrl(postViewModel.FeedSourceDetail.ImageUrl, saveLocationPath);
                // If the download fails, ImageUrl stays unset, but the detail is still saved with
                // its title, body and embed.
                if(isSucceed)
                {
                    feedSourceDetail.ImageUrl = maxPostId + "_" + UtilityService.RemoveSpecialCharacters(postViewModel.FeedSourceDetail.Title) + ".jpg";
                }
                feedSourceDetail.Embed = postViewModel.FeedSourceDetail.Embed;
                sharedPostRespository.InsertOrUpdate(feedSourceDetail);
            }
            // commentCount is 0 because the post was just created; FeedSourceDetail on the view
            // model is read only when Source is "share this".
            var response= Request.CreateResponse(HttpStatusCode.Created, new
                {
                    postedMessage = postViewModel.Post.Message, postedBy = postViewModel.Post.PostedBy,
                    postedUserName = UtilityService.GetCurrentUserFullName(postViewModel.Post.PostedBy),
                    postedUserImage = @"/Content/UserProfile/User/" + UtilityService.GetCurrentUserImage(postViewModel.Post.PostedBy),
                    postedDate = postViewModel.Post.PostedDate, postId = postViewModel.Post.PostId, commentCount = 0, 
                    source = postViewModel.Source,  
                    embed = postViewModel.Source == "share this" ? postViewModel.FeedSourceDetail.Embed : ""
                });
            response.Headers.Location = new Uri(Url.Link("DefaultApi", new { id = postViewModel.Post.PostId }));
            return response;
        }
    }

}
