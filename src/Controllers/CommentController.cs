/*
 * Creates a comment for the signed-in user through the Web API: it stamps the author and UTC time,
 * assigns the next numeric comment id, saves it to the PostComment collection and answers 201
 * Created with a display-ready summary.
 */
using DataMongo;
using DataMongo.Entities;
using System.Collections.Generic;
using System.Linq;
using MVCMongo.Code;
using System.Net.Http;
using System.Web.Http;
using System;
using WebMatrix.WebData;
using System.Net;
using MVCMongo.Services;

namespace MVCMongo.Controllers
{
    public class CommentController : ApiController
    {

        /// <summary>
        /// Any author, date or id sent in the body is overwritten before saving.
        /// </summary>
        public HttpResponseMessage PostPostComment(PostComment postcomment)
        {
            //get the id of login user
            postcomment.CommentedBy = WebSecurity.GetUserId(WebSecurity.CurrentUserName);
            postcomment.CommentedDate = DateTime.UtcNow;
            RepositoryBaseMongo commentCollection = new RepositoryBaseMongo("PostComment");
            //get the list of comments
            List<PostComment> tmpCommentList = commentCollection.GetAll<PostComment>().ToList();
            // The new id is the largest stored CommentId plus one, read from a full scan: stored
            // ids 4 and 9 give 10, and an empty collection gives 1.
            int newCommentId = 0;
            if (tmpCommentList.Any())
                newCommentId = tmpCommentList.Max(x => x.CommentId);

            newCommentId = newCommentId + 1;
            postcomment.CommentId = newCommentId;
            //save to database
            commentCollection.InsertOrUpdate(postcomment);

            // Author name and image path are looked up by user id so the client can render the
            // comment at once.
            var response = new
            {
                userId = postcomment.CommentedBy,
                name = UtilityService.GetCurrentUserFullName(postcomment.CommentedBy),
                imageurl = "/Content/UserProfile/User/" + UtilityService.GetCurrentUserImage(postcomment.CommentedBy),
                date = postcomment.CommentedDate,
                commentId = postcomment.CommentId,
                message = postcomment.Message,
                postId = postcomment.PostId
            };

            var result = Request.CreateResponse(HttpStatusCode.Created, response);
            //set the location to get the post url
            result.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = postcomment.CommentId }));
            return result;
        }

    }
}
