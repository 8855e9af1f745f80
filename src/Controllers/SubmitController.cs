/*
 * Lets a signed-in user look up a public web address, preview its title, description and image,
 * and save it as a feed post. GetUrlDetail and GetSubmitUrlDetail each fetch the page once with a
 * GET request, parse it with HtmlAgilityPack and render a partial view. GetUrlDetail adds category
 * and tag lists to that view, while GetSubmitUrlDetail adds tags only and first refuses paths and
 * already stored titles. SubmitUrlPost and GetSubmitUrlPost then take the filled form and insert a
 * FeedPost of type "submit" or "submitUrl", with ids from NextFeedPostId and images saved under
 * Content\FeedImages named after the title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Net;
using System.IO;
using HtmlAgilityPack;
using MVCMongo.Services;
using MVCMongo.ViewModel;
using MVCMongo.ViewModel.Submit;
using DataMongo;
using DataMongo.Entities;

using System.Net.Http;
namespace MVCMongo.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user, so WebSecurity.CurrentUserId in the post actions
    /// refers to the signed-in account.
    /// </summary>
    [Authorize]
    public class SubmitController : Controller
    {
        /// <summary>
        /// The lock and the last id handed out are static, so all controller instances in the
        /// process share them; the counter starts at 0 on each start, after which the stored
        /// maximum leads again.
        /// </summary>
        private static readonly object FeedPostLock = new object();
        private static int lastFeedPostId;

        /// <summary>
        /// The id for a new post: the next after the stored ones, and after every id handed out before,
        /// so that two submissions at the same time get ids of their own.
        /// </summary>
        private static int NextFeedPostId(int next)
        {
            lock (FeedPostLock)
            {
                // Example: if the store's maximum is 7 (next 8) and an earlier request already
                // took 8 but has not saved yet, the result is 9; if the store has moved to 20,
                // next 21 wins.
                lastFeedPostId = Math.Max(lastFeedPostId + 1, next);
                return lastFeedPostId;
            }
        }

        // GET: /Submit/

        public ActionResult Index()
        {
            return View();
        }
        public ActionResult GetUrlDetail(string url)
        {
            UrlInfoViewModel urlInfoViewModel = new UrlInfoViewModel();
            // The address is checked before any request is made; one that fails returns the Index
            // view with a model error and nothing is fetched.
            if (!UtilityService.IsPublicUrl(url))
            {
                ModelState.AddModelError("", "Needed a public web address");
                return View("Index");
            }

            HttpWebRequest myHttpWebRequest1 = (HttpWebRequest)WebRequest.Create(new Uri(url));
            myHttpWebRequest1.Method = "GET";
            string RES;
            // The whole body is read into one string, and the response and reader are disposed
            // even if reading throws; an error status makes GetResponse throw a WebException,
            // which is not caught here.
            using (HttpWebResponse myHttpWebResponse1 = (HttpWebResponse)myHttpWebRequest1.GetResponse())
            using (StreamReader myStreamReader1 = new StreamReader(myHttpWebResponse1.GetResponseStream()))
                RES = myStreamReader1.ReadToEnd();
            // Take one response So Save Bandwith...
            HtmlDocument doc = new HtmlDocument();
            // The title is the first title element's text, and the description is the content of
            // the first meta tag named description, with tag and name compared lower-cased; either
            // is null when missing. The img sources are gathered only to learn whether the page
            // has any image.
            doc.LoadHtml(RES);
            //Get Title of WebPage
            urlInfoViewModel.Title = doc.DocumentNode.Descendants().Where(x => x.Name.ToLower() == "title").Select(x => x.InnerText).FirstOrDefault();

            //Get Description of WebPage
            urlInfoViewModel.Description = doc.DocumentNode.Descendants().
            Where(x => x.Name.ToLower() == "meta" && x.Attributes["name"] != null && x.Attributes["name"].Value.ToLower() == "description" && x.Attributes["content"] != null).
            Select(x => x.Attributes["content"].Value).FirstOrDefault();

            //Get Image of WebPage

            var ImageUrlList = doc.DocumentNode.Descendants().
                Where(x => x.Name.ToLower() == "img" && x.Attributes["src"] != null).
                Select(x => x.Attributes["src"].Value).ToList();
            //Decode The Title and Description
            if (!String.IsNullOrEmpty(urlInfoViewModel.Title))
            {
                // Entities such as &amp; are decoded and surrounding whitespace is trimmed; the
                // null check skips pages with no title.
                urlInfoViewModel.Title = HttpUtility.HtmlDecode(urlInfoViewModel.Title).Trim();
            }
            if (!String.IsNullOrEmpty(urlInfoViewModel.Description))
            {
                urlInfoViewModel.Description = HttpUtility.HtmlDecode(urlInfoViewModel.Description).Trim();
            }

            if (ImageUrlList.Any())
            {
                // The image address comes from GetImageUrlFromSite with the page address, not from
                // the gathered list; with no img tags ImageURl stays null.
                urlInfoViewModel.ImageURl = UtilityService.GetImageUrlFromSite(url);
            }

            RepositoryBaseMongo categoryList = new RepositoryBaseMongo("Category");
            RepositoryBaseMongo tagList = new RepositoryBaseMongo("Tags");


            // Category options use CategoryId as value and ShortDescription as text, while tag
            // options use the tag name for both.
            ViewBag.CategoryList = new SelectList(categoryList.GetAll<Category>(), "CategoryId", "ShortDescription");
            ViewBag.TagList = new SelectList(tagList.GetAll<Tags>(), "TagName", "TagName");
            return View("_partialGetUrlInfo", urlInfoViewModel);
        }
        [HttpPost]
        public ActionResult SubmitUrlPost(UrlInfoViewModel model, List<string> Tag)
        {
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FeedPost");
            // Every stored post is loaded just to find the largest FeedPostId.
            List<FeedPost> feedPostList = repo.GetAll<FeedPost>().ToList();
            int maxFeedPostId = 0;
            if (feedPostList.Any())
                maxFeedPostId = feedPostList.Max(x => x.FeedPostId);
            // With an empty collection the first id is 1, unless the shared counter is already
            // higher.
            maxFeedPostId = NextFeedPostId(maxFeedPostId + 1);
            FeedPost feedPost = new FeedPost();
            int i = 0;
            // Tags are joined with ", ", so ["news", "tech"] becomes "news, tech"; a null or empty
            // list leaves Tags unset.
            if (Tag != null && Tag.Any())
            {
                foreach (var s in Tag)
                {
                    if (i == 0)
                        feedPost.Tags = s;
                    else
                    {
                        feedPost.Tags = feedPost.Tags + ", " + s;
                    }
                    i++;
                }
            }
            feedPost.Title = model.Title;
            feedPost.ShortDescription = model.Description;
            feedPost.PostType = "submit";
            // The poster comes from the current login, not from the form.
            feedPost.PostByUserId = WebMatrix.WebData.WebSecurity.CurrentUserId;
            feedPost.CategoryId = model.CategoryId;
            feedPost.FeedPostId = maxFeedPostId;
            feedPost.IsActive = true;
            // The file name is the title with special characters removed plus ".jpg", and only
            // that name is stored. ImageURL1 is null when there is no image address or the
            // download reports failure.
            if (model.ImageURl != null)
            {
                string directory = AppDomain.CurrentDomain.BaseDirectory + "Content\\FeedImages\\";
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                string imagePath = AppDomain.CurrentDomain.BaseDirectory + "Content\\FeedImages\\" + UtilityService.RemoveSpecialCharacters(feedPost.Title) + ".jpg";
                bool isImageDownLoaded = UtilityService.DownloadImageFromUrl(model.ImageURl, imagePath);
                if (isImageDownLoaded)
                {
                    feedPost.ImageURL1 = UtilityService.RemoveSpecialCharacters(feedPost.Title) + ".jpg";
                }
                else
                {
                    feedPost.ImageURL1 = null;
                }
            }
            else
            {
                feedPost.ImageURL1 = null;
            }
            // PublishDate is stored as text: the UTC date in the server culture's long date
            // format.
            feedPost.PublishDate = DateTime.UtcNow.ToLongDateString();
            repo.InsertOrUpdate(feedPost);
            return View(feedPost);

        }

        //Submit Url
        public ActionResult SubmitUrl()
        {
            Url_Info urlViewModel = new Url_Info();
            return View(urlViewModel);
        }

        public ActionResult GetSubmitUrlDetail(string url)
        {
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "http://" + url;
            }
            Uri myUri = new Uri(url);
            string[] actualArray = myUri.AbsolutePath.Split('/');
            if (actualArray.Count() > 2 || actualArray[1] != "" || !UtilityService.IsPublicUrl(url))
            {
                ModelState.AddModelError("", "Needed only Valid HostName");
                return View("SubmitUrl");
            }
            UrlInfoViewModel urlInfoViewModel = new UrlInfoViewModel();

            // Fetching and parsing follow the same steps as GetUrlDetail.
            HttpWebRequest myHttpWebRequest1 = (HttpWebRequest)WebRequest.Create(new Uri(url));
            myHttpWebRequest1.Method = "GET";
            string RES;
            using (HttpWebResponse myHttpWebResponse1 = (HttpWebResponse)myHttpWebRequest1.GetResponse())
            using (StreamReader myStreamReader1 = new StreamReader(myHttpWebResponse1.GetResponseStream()))
                RES = myStreamReader1.ReadToEnd();
            // Take one response So Save Bandwith...
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(RES);
            //Get Title of WebPage
            urlInfoViewModel.Title = doc.DocumentNode.Descendants().Where(x => x.Name.ToLower() == "title").Select(x => x.InnerText).FirstOrDefault();

            //Get Description of WebPage
            urlInfoViewModel.Description = doc.DocumentNode.Descendants().
            Where(x => x.Name.ToLower() == "meta" && x.Attributes["name"] != null && x.Attributes["name"].Value.ToLower() == "description" && x.Attributes["content"] != null).
            Select(x => x.Attributes["content"].Value).FirstOrDefault();

            //Get Image of WebPage

            var ImageUrlList = doc.DocumentNode.Descendants().
                Where(x => x.Name.ToLower() == "img" && x.Attributes["src"] != null).
                Select(x => x.Attributes["src"].Value).ToList();

            //Get FeedPost 

            RepositoryBaseMongo feedPostRepo = new RepositoryBaseMongo("FeedPost");

            //Decode The Title and Description
            if (!String.IsNullOrEmpty(urlInfoViewModel.Title))
            {
                urlInfoViewModel.Title = HttpUtility.HtmlDecode(urlInfoViewModel.Title).Trim();
            }
            if (!String.IsNullOrEmpty(urlInfoViewModel.Description))
            {
                urlInfoViewModel.Description = HttpUtility.HtmlDecode(urlInfoViewModel.Description).Trim();
            }

            if (ImageUrlList.Any())
            {
                urlInfoViewModel.ImageURl = UtilityService.GetImageUrlFromSite(url);
            }
            // A duplicate is any stored post of type submitUrl whose title equals the decoded
            // title, case-sensitively; posts of type submit are not checked, and a page without a
            // title matches stored posts without one.
            var postSubmitUrl = feedPostRepo.GetAll<FeedPost>().Where(x => x.PostType == "submitUrl");
            var feedTitle = postSubmitUrl.Select(x => x.Title);
            var isExistUrl = feedTitle.Contains(urlInfoViewModel.Title);
            if (isExistUrl)
            {
                ModelState.AddModelError("", "Already Exist");
                return View("SubmitUrl");
            }
            RepositoryBaseMongo categoryList = new RepositoryBaseMongo("Category");
            RepositoryBaseMongo tagList = new RepositoryBaseMongo("Tags");


            // Only the tag list goes into ViewBag for this partial.
            ViewBag.TagList = new SelectList(tagList.GetAll<Tags>(), "TagName", "TagName");
            return View("_partialGetSubmitUrlInfo", urlInfoViewModel);
        }
        [HttpPost]
        public ActionResult GetSubmitUrlPost(UrlInfoViewModel model, List<string> Tag)
        {
            // Same steps as SubmitUrlPost. The differences are the PostType "submitUrl", which
            // GetSubmitUrlDetail's duplicate check looks for, and an explicitly named view.
            RepositoryBaseMongo repo = new RepositoryBaseMongo("FeedPost");
            List<FeedPost> feedPostList = repo.GetAll<FeedPost>().ToList();
            int maxFeedPostId = 0;
            if (feedPostList.Any())
                maxFeedPostId = feedPostList.Max(x => x.FeedPostId);
            maxFeedPostId = NextFeedPostId(maxFeedPostId + 1);
            FeedPost feedPost = new FeedPost();
            int i = 0;
            if (Tag != null && Tag.Any())
            {
                foreach (var s in Tag)
                {
                    if (i == 0)
                        feedPost.Tags = s;
                    else
                    {
                        feedPost.Tags = feedPost.Tags + ", " + s;
                    }
                    i++;
                }
            }
            feedPost.Title = model.Title;
            feedPost.ShortDescription = model.Description;
            feedPost.PostType = "submitUrl";
            feedPost.PostByUserId = WebMatrix.WebData.WebSecurity.CurrentUserId;
            feedPost.CategoryId = model.CategoryId;
            feedPost.FeedPostId = maxFeedPostId;
            feedPost.IsActive = true;
            if (model.ImageURl != null)
            {
                string directory = AppDomain.CurrentDomain.BaseDirectory + "Content\\FeedImages\\";
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                string imagePath = AppDomain.CurrentDomain.BaseDirectory + "Content\\FeedImages\\" + UtilityService.RemoveSpecialCharacters(feedPost.Title) + ".jpg";
                bool isImageDownLoaded = UtilityService.DownloadImageFromUrl(model.ImageURl, imagePath);
                if (isImageDownLoaded)
                {
                    feedPost.ImageURL1 = UtilityService.RemoveSpecialCharacters(feedPost.Title) + ".jpg";
                }
                else
                {
                    feedPost.ImageURL1 = null;
                }
            }
            else
            {
                feedPost.ImageURL1 = null;
            }
            feedPost.PublishDate = DateTime.UtcNow.ToLongDateString();
            repo.InsertOrUpdate(feedPost);
            // The view is named because this action's name differs from the SubmitUrlPost view it
            // reuses.
            return View("SubmitUrlPost", feedPost);

        }


    }
}
