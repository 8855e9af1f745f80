/*
 * An MVC controller serving pages, partial views and JSON over Mongo collections of feed posts,
 * categories, sources, comments and likes. Data actions build a RepositoryBaseMongo for a named
 * collection, load documents with GetAll<T>() and narrow them with LINQ before passing them to a
 * view or ViewBag. New comments and likes get numeric ids computed as the current maximum plus
 * one. FeedComment counts a view by writing the post back, and both comment POSTs redirect there.
 * FeedLike and FeedUnlike return JSON with the updated count from UtilityService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DataMongo.Entities;
using DataMongo;
using HtmlAgilityPack;
using WebMatrix.WebData;

namespace MVCMongo.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Read from WebSecurity.CurrentUserId when the controller is constructed; only FeedUnlike
        /// uses it, while FeedLike reads the current user id again directly.
        /// </summary>
        private readonly int _userId = WebSecurity.CurrentUserId;

        public ActionResult Index()
        {
            ViewBag.Message = "Modify this template to jump-start your ASP.NET MVC application.";

            RepositoryBaseMongo mongoFeed = new RepositoryBaseMongo("FeedPost");

            MVCMongo.ViewModel.FeedListViewModel fvm = new ViewModel.FeedListViewModel();
            // Only posts with a first image URL are kept, sorted by highest FeedPostId first and
            // capped at 20.
            fvm.FeedList = mongoFeed.GetAll<FeedPost>().Where(f => f.ImageURL1 != null).OrderByDescending(x => x.FeedPostId).Take(20).ToList();
            // No ordering is applied here, so the 20 upcoming posts follow whatever order GetAll
            // yields.
            fvm.UpComingFeedList=mongoFeed.GetAll<FeedPost>().Where(x=>x.IsUpcoming).Take(20);
            return View(fvm);
        }

        public ActionResult Latest()
        {
            return View();
        }
        public ActionResult Hot()
        {
            return View();
        }
        public ActionResult Upcoming()
        {
            return View();
        }
        public ActionResult Stories()
        {
            return View();
        }
        public ActionResult Website()
        {
            return View();
        }

        public ActionResult Category(int id, string categoryname)
        {
            // Only the numeric id reaches the view; the view decides what to load for it.
            ViewBag.CategoryId = id;

            return View();
        }

        public ActionResult CategoryList()
        {
            RepositoryBaseMongo categories = new RepositoryBaseMongo("Category");
            var lst = categories.GetAll<Category>();
            return PartialView(lst);
        }

        public ActionResult Feed(int id, string title)
        {
            RepositoryBaseMongo feedpost = new RepositoryBaseMongo("FeedPost");
            // If no post matches, fp stays a newly constructed FeedPost and the view still renders
            // with its default SourceLink and Title.
            var feedl = feedpost.GetAll<FeedPost>().Where(f => f.FeedPostId == id).ToList();
            FeedPost fp = new FeedPost();
            if (feedl.Count > 0)
            {
                fp = feedl[0];
            }

            ViewBag.FeedUrl = fp.SourceLink;
            ViewBag.FeedTitle = fp.Title;
            return View();
        }


        public ActionResult FeedComment(int id, string title)
        {
            RepositoryBaseMongo feedpost = new RepositoryBaseMongo("FeedPost");
            var feedl = feedpost.GetAll<FeedPost>().Where(f => f.FeedPostId == id).ToList();
            // Unlike Feed, an unknown id here yields a 404 instead of an empty page.
            if (feedl.Count == 0)
                return HttpNotFound();
            FeedPost fp = new FeedPost();
            if (feedl.Count > 0)
            {
                fp = feedl[0];
            }
            
            ViewBag.FeedUrl = fp.SourceLink;
            ViewBag.FeedTitle = fp.Title;
            // Every request to this action counts as a view and is saved straight away, including
            // the redirect that follows posting a comment or reply.
            fp.NumberofViews += 1;
            feedpost.InsertOrUpdate(fp);
            return View(fp);
        }


        public ActionResult GetFeedComments(int feedid)
        {
            RepositoryBaseMongo feedcomment = new RepositoryBaseMongo("FeedComment");
            MVCMongo.ViewModel.FeedCommentViewModel fc = new ViewModel.FeedCommentViewModel();
            // A ReplyCommentId of 0 marks a top-level comment; any other value is a reply, so the
            // partial gets parents and replies as two separate lists.
            fc.ParentComments=feedcomment.GetAll<FeedComment>().Where(f=>f.FeedId==feedid && f.ReplyCommentId==0).ToList();
            fc.ChildComments=feedcomment.GetAll<FeedComment>().Where(f=>f.FeedId==feedid && f.ReplyCommentId!=0).ToList();
            return PartialView(fc);
        }


        public ActionResult WriteComment(int feedId)
        {
            FeedComment f = new FeedComment();
            f.FeedId = feedId;
            return PartialView(f);
        }

        public ActionResult ReplyComment(int commentId,int feedId)
        {
            FeedComment f = new FeedComment();
            f.FeedId = feedId;
            // Pre-filling the parent comment and post ids means the form posts them back to the
            // POST overload below.
            f.ReplyCommentId = commentId;
            return View(f);
        }

        /// <summary>
        /// _id, CommentId and CommentedOn are excluded from binding, so a client cannot set them;
        /// the timestamp and id are assigned server-side.
        /// </summary>
        [HttpPost]
        public ActionResult ReplyComment([Bind(Exclude = "_id,CommentId,CommentedOn")] FeedComment feedcomment)
        {
            RepositoryBaseMongo feedcomments = new RepositoryBaseMongo("FeedComment");
            feedcomment.CommentedOn = DateTime.UtcNow;
            int commentid = 0;
            // The next id is the largest existing CommentId plus one across all comments. For
            // example, ids 3 and 7 give 8, and an empty collection gives 1.
            List<FeedComment> feedcommentlst = feedcomments.GetAll<FeedComment>().ToList();
            if (feedcommentlst.Any())
                commentid = feedcommentlst.Max(x => x.CommentId);
            commentid++;
            feedcomment.CommentId = commentid;
            feedcomments.InsertOrUpdate(feedcomment);

            // Only id is routed, so the title parameter of FeedComment arrives empty.
            return RedirectToAction("FeedComment", "Home", new { id = feedcomment.FeedId });
        }

        [HttpPost]
        public ActionResult WriteComment([Bind(Exclude = "_id,CommentId,CommentedOn")] FeedComment feedcomment)
        {
            RepositoryBaseMongo feedcomments = new RepositoryBaseMongo("FeedComment");
            feedcomment.CommentedOn = DateTime.UtcNow;
            int commentid = 0;
            List<FeedComment> feedcommentlst = feedcomments.GetAll<FeedComment>().ToList();
            if (feedcommentlst.Any())
                commentid = feedcommentlst.Max(x => x.CommentId);
            commentid++;
            feedcomment.CommentId=commentid;
            feedcomments.InsertOrUpdate(feedcomment);

            return RedirectToAction("FeedComment", "Home", new { id=feedcomment.FeedId});
        }


        public ActionResult LatestFeeds()
        {
             RepositoryBaseMongo feedpost = new RepositoryBaseMongo("FeedPost");
            // ToList loads every post before sorting, then the five with the highest FeedPostId
            // are kept.
            IEnumerable<FeedPost> fd = feedpost.GetAll<FeedPost>().ToList().OrderByDescending(x=>x.FeedPostId).Take(5);
            return PartialView(fd);
        }

        public ActionResult RelatedFeed(int categoryId,int feedpostId)
        {
            RepositoryBaseMongo feedpost = new RepositoryBaseMongo("FeedPost");
            // The current post is excluded, and the two returned are the first matches in
            // retrieval order, since nothing is sorted.
            var lstfeed = feedpost.GetAll<FeedPost>().Where(f => f.CategoryId == categoryId && f.FeedPostId!=feedpostId).ToList();
            return PartialView(lstfeed.Take(2));
        }
        
        public ActionResult AllFeeds()
        {
            RepositoryBaseMongo feedpost = new RepositoryBaseMongo("FeedPost");
            List<FeedPost> fd = feedpost.GetAll<FeedPost>().ToList();
            return View(fd);
        }

        public ActionResult Sources()
        {
            RepositoryBaseMongo source = new RepositoryBaseMongo("Source");
            var lst = source.GetAll<Source>();
            return View(lst);
        }


        public ActionResult SourceDetails(int id,string source)
        {
            RepositoryBaseMongo feedpost = new RepositoryBaseMongo("FeedPost");
            var feedl = feedpost.GetAll<FeedPost>().Where(f => f.SourceId == id).ToList();
            RepositoryBaseMongo sources = new RepositoryBaseMongo("Source");
            // The name shown comes from the matching Source's ShortDescription; an unknown id
            // falls back to a new Source and its default value.
            var sourceList = sources.GetAll<Source>().Where(f => f.SourceId == id).ToList();
            Source feedSource = new Source();
                if (sourceList.Count > 0)
                {
                    feedSource = sourceList[0];
                }
                ViewBag.SourceName = feedSource.ShortDescription;
            return View(feedl);
        }

        public ActionResult Tags()
        {
            RepositoryBaseMongo category = new RepositoryBaseMongo("Category");
            var lst = category.GetAll<Category>();
            return View(lst);
        }

        public ActionResult TagDetails(int id, string source)
        {
            RepositoryBaseMongo feedpost = new RepositoryBaseMongo("FeedPost");
            // Posts are matched by CategoryId, and the category's ShortDescription is passed
            // through ViewBag.SourceName, the same key SourceDetails uses.
            var feedl = feedpost.GetAll<FeedPost>().Where(f => f.CategoryId== id).ToList();
            RepositoryBaseMongo categories = new RepositoryBaseMongo("Category");
            var categoryList = categories.GetAll<Category>().Where(f => f.CategoryId == id).ToList();
            Category category = new Category();
            if (categoryList.Count > 0)
            {
                category = categoryList[0];
            }
            ViewBag.SourceName = category.ShortDescription;
            return View(feedl);
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your app description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }


        public JsonResult FeedLike(int feedId)
        {
            // Anonymous callers get data1 set to "false" and no data2.
            if (Request.IsAuthenticated)
            {
                RepositoryBaseMongo feedlikes = new RepositoryBaseMongo("FeedLikes");
                List<FeedLikes> feedlikelst = feedlikes.GetAll<FeedLikes>().ToList();
                int likeid = 0;
                // The like id follows the same max-plus-one rule as comments. For example,
                // existing ids 1 to 4 give 5.
                if (feedlikelst.Any())
                    likeid = feedlikelst.Max(x => x.FeedLikesId);
                likeid++;
                FeedLikes fl = new FeedLikes();
                fl.FeedPostId = feedId;
                fl.FeedLikesId = likeid;
                fl.isLiked = true;
                fl.UserId = WebSecurity.CurrentUserId;
                // A like is stored only if this user has none yet for this post, so repeated calls
                // add no duplicates. In that case the computed id is simply not used.
                if (!feedlikelst.Any(x => x.FeedPostId == fl.FeedPostId && x.UserId == fl.UserId))
                    feedlikes.InsertOrUpdate(fl);
                // The count comes back as a string in data1, with data2 set to "Unlike" as the
                // opposite action.
                string likeCount = MVCMongo.Services.UtilityService.GetFeedLikeCount(fl.FeedPostId);
                
                return Json(new {
                    data1 = likeCount,
                    data2 = "Unlike"
                }, JsonRequestBehavior.AllowGet);
            }
            else
                return Json(new
                {
                    data1 = "false",
                },JsonRequestBehavior.AllowGet);
        }


        public JsonResult FeedUnlike(int feedId)
        {
            RepositoryBaseMongo feedlikes = new RepositoryBaseMongo("FeedLikes");
            // The like is found by the user id captured when the controller was built. If none
            // exists, nothing is deleted, but the current count is still returned with data2 set
            // to "Like".
            var feedlike = feedlikes.GetAll<FeedLikes>().FirstOrDefault(x => x.FeedPostId == feedId && x.UserId == _userId);

            if (feedlike != null)
                feedlikes.Delete<FeedLikes>(feedlike._id);
           
            string likeCount = MVCMongo.Services.UtilityService.GetFeedLikeCount(feedId);
            return Json(new
                {
                    data1 = likeCount,
                    data2 = "Like"
                }, JsonRequestBehavior.AllowGet);
        }

    }
}
