/*
 * Saves a wall post sent to the web API. When the post's source is "s", it also saves a
 * feed-source record and downloads that record's image into the content folder. The new post id is
 * one more than the largest PostId in the UserPost collection, and the same number keys the
 * feed-source record and the image file name. The reply is a 201 response with display fields for
 * the poster and a Location header built from the DefaultApi route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using DataMongo;
using DataMongo.Entities;
using System.IO;





using MVCMongo.Services;


namespace MVCMongo.Controllers
{
    public class GroupWallPostController : ApiController
    {
        public HttpResponseMessage PostPost(PostViewModel postViewModel)
        {
            RepositoryBaseMongo RepoPost = new RepositoryBaseMongo("UserPost");
            int maxPostId = 0;
            List<Post> postList = RepoPost.GetAll<Post>().ToList();
            if (postList.Any())
                maxPostId = postList.Max(x => x.PostId);
            // Ids start at 1: an empty collection leaves maxPostId at 0, giving 1, and stored ids
            // 3 and 7 give 8.
            maxPostId = maxPostId + 1;
            postViewModel.Post.PostedBy = WebMatrix.WebData.WebSecurity.GetUserId(WebMatrix.WebData.WebSecurity.CurrentUserName);
            postViewModel.Post.PostedDate = DateTime.UtcNow;
            postViewModel.Post.PostId = maxPostId;
            // Any other source, including null, is saved as "p".
            if (postViewModel.Source == "s")
                postViewModel.Post.Source = postViewModel.Source;
            else
                postViewModel.Post.Source = "p";
            RepoPost.InsertOrUpdate(postViewModel.Post);
            if (postViewModel.Source == "s")
            {
                var repo = new RepositoryBaseMongo("FeedSourceDetail");
                FeedSourceDetail feedSourceDetail = new FeedSourceDetail();
                feedSourceDetail.UserPostId = maxPostId;
                feedSourceDetail.Body = postViewModel.FeedSourceDetail.Body;
                feedSourceDetail.Title = postViewModel.FeedSourceDetail.Title;
                string directory = AppDomain.CurrentDomain.BaseDirectory + "Content\\UserProfile\\PostShareImage\\";
                // The folder is created first so the download has somewhere to write.
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                string imagePath = AppDomain.CurrentDomain.BaseDirectory + "Content\\UserProfile\\PostShareImage\\" + maxPostId + "_" + UtilityService.RemoveSpecialCharacters(postViewModel.FeedSourceDetail.Title) + ".jpg";
                bool isImageDownLoaded = UtilityService.DownloadImageFromUrl(postViewModel.FeedSourceDetail.ImageUrl, imagePath);
                // A failed download leaves ImageUrl unset, and the record is still saved with the
                // post id.
                if (isImageDownLoaded)
                {
                    feedSourceDetail.ImageUrl = maxPostId + "_" + UtilityService.RemoveSpecialCharacters(postViewModel.FeedSourceDetail.Title) + ".jpg";
                }
                feedSourceDetail.Embed = postViewModel.FeedSourceDetail.Embed;
                repo.InsertOrUpdate(feedSourceDetail);
            }
            // Only posts with source "s" take embed from FeedSourceDetail; all others send an
            // empty string, and isFollowing is always 0 here.
            var response = Request.CreateResponse(HttpStatusCode.Created, new
            {
                message = postViewModel.Post.Message,
                userId = postViewModel.Post.PostedBy,
                userName = UtilityService.GetCurrentUserFullName(postViewModel.Post.PostedBy),
                userImageUrl = "/Content/UserProfile/User/" + UtilityService.GetCurrentUserImage(postViewModel.Post.PostedBy),
                postDate = postViewModel.Post.PostedDate,
                postId = postViewModel.Post.PostId,
                isFollowing = 0,
                embed = postViewModel.Source == "s" ? postViewModel.FeedSourceDetail.Embed : "",
            });
            // Location points at the new post id through the DefaultApi route.
            response.Headers.Location = new Uri(Url.Link("DefaultApi", new { id = postViewModel.Post.PostId }));

            return response;
        }




    }
}
