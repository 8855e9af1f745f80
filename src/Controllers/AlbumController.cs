/*
 * Manages a signed-in user's photo albums kept in the Album, Photos and UserPost collections.
 * Images reach an album in two steps. First, UploadImages saves each posted image in a temporary
 * folder under a GUID name and returns JSON with a rendered preview. Then AlbumAdd or AlbumEdit
 * receives those names, moves each file into a folder named after the album id and records a
 * Photos entry. New album, photo and post ids are the largest stored id plus one. AlbumEdit and
 * PhotoDelete first check that the album belongs to the current user id.
 */
using DataMongo;
using DataMongo.Entities;
using MVCMongo.Models;
using MVCMongo.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using WebMatrix.WebData;



namespace MVCMongo.Controllers
{
    public class AlbumController : Controller
    {
        /// <summary>
        /// Read when the controller is constructed, which MVC does once per request, so it holds
        /// the id of the requesting user; every album filter and ownership check below compares
        /// against it.
        /// </summary>
        int userId = WebSecurity.GetUserId(WebSecurity.CurrentUserName);
        public ActionResult Album()
        {
            var repo = new RepositoryBaseMongo("Album");
            // Only albums whose UserId matches the current user reach the view, which is rendered
            // with the profile layout as its master.
            var listAlbum = repo.GetAll<Album>().Where(x => x.UserId == userId);
            return View("Album" , "~/Views/Shared/_LayoutProfile.cshtml" , listAlbum);
        }

        public ActionResult AlbumAdd()
        {
            Album album = new Album();
            return View(album);
        }

        [HttpPost]
        public ActionResult AlbumAdd(Album model, List<string> picture)
        {
            var repo = new RepositoryBaseMongo("Album");

            // The next id is the largest stored AlbumId plus one, or 1 when the collection is
            // empty; stored ids 3 and 5 give 6.
            int albumId = 0;
            var albumList = repo.GetAll<Album>().ToList();
            if (albumList.Any())
                albumId = albumList.Max(x => x.AlbumId);
            albumId++;

            model.AlbumId = albumId;
            // The owner comes from the signed-in user, not from the posted form.
            model.UserId = userId;
            repo.InsertOrUpdate(model);

            // For finding whether some image is uploaded or not
            var photoCount = picture == null ? 0 : picture.Count(x => x != null);

            // photoCount counts every non-null name, including names later skipped for failing
            // IsPlainFileName, and the post below stores it as the upload count.
            if (photoCount != 0)
            {
                foreach (var img in picture)
                {
                    // Names come from the request, so anything that is not a single plain file
                    // name is skipped before it is joined into a path.
                    if (img == null || !IsPlainFileName(img))
                        continue;

                    // For finding Photo Id
                    int photoId = 0;
                    // The photo list is reread on each pass so the id includes the photo inserted
                    // on the previous pass; with a stored max of 7, the first image gets 8 and the
                    // next gets 9.
                    var photoRepo = new RepositoryBaseMongo("Photos");
                    var photoList = photoRepo.GetAll<Photos>().ToList();
                    if (photoList.Any())
                        photoId = photoList.Max(x => x.PhotoId);
                    photoId++;
                    
                    Photos photo = new Photos();
                    photo.AlbumId = model.AlbumId;
                    photo.PhotoId = photoId;
                    photo.PhotoUrl = img;
                    // Find the Target path for Saving picture
                    var path = AppDomain.CurrentDomain.BaseDirectory + "Content\\UserProfile\\UserUploadedPic\\Albums\\" + model.AlbumId + "\\";
                    
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);

                    path = Path.Combine(path, img);
                    // The source is the temp file that UploadImages saved under this GUID-based
                    // name; if File.Move throws, the request ends before this photo record is
                    // written.
                    var tempPath = Server.MapPath(Url.Content("~/Content/AlbumImageTemp/" + img));
                    System.IO.File.Move(tempPath,path);
                    photoRepo.InsertOrUpdate(photo);
                }
            }

            #region USER POST

            // A post announcing the album is always written here, even when no photo was attached,
            // in which case NoOfPhotoUpload is 0.
            var postRepo = new RepositoryBaseMongo("UserPost");

            int postId = 0;
            var postList = postRepo.GetAll<Post>().ToList();
            var post = new Post();
            if (postList.Any())
                postId = postList.Max(x => x.PostId);
            postId++;

            post.PostedBy = userId;
            post.PostedDate = DateTime.UtcNow;
            post.PostId = postId;
            post.NoOfPhotoUpload = photoCount;
            post.Source = "added a new Photo";
            post.AlbumId = albumId;
            postRepo.InsertOrUpdate(post);
            #endregion
            return RedirectToAction("Album");
        }

        public ActionResult AlbumEdit(int id)
        {
            var album = new MVCMongo.ViewModel.Albums.AlbumListViewModel();
            var albumRepo = new RepositoryBaseMongo("Album");
            var photoRepo = new RepositoryBaseMongo("Photos");
            // FirstOrDefault leaves Album null when no album has this id.
            album.Album = albumRepo.GetAll<Album>().FirstOrDefault(x => x.AlbumId == id);
            album.Photos = photoRepo.GetAll<Photos>().Where(x => x.AlbumId == id).ToList();
            return View(album);
        }

        [HttpPost]
        public ActionResult AlbumEdit(Album album, List<string> picture)
        {
            var repo = new RepositoryBaseMongo("Album");
            var albumList = repo.GetAll<Album>().Where(x => x.AlbumId == album.AlbumId).ToList();
            Album model = new Album();
            if (albumList.Count > 0)
                model = albumList[0];
            // Ownership is checked against the stored record, so any UserId in the posted form has
            // no effect.
            if (model.UserId != userId)
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            // Copies the stored record's _id onto the posted album before it is saved.
            album._id = model._id;

            album.UserId = userId;
            repo.InsertOrUpdate(album);

            // For finding whether some image is uploaded or not
            var photoCount = picture == null ? 0 : picture.Count(x => x != null);

            // Unlike AlbumAdd, an edit writes a UserPost only when at least one non-null picture
            // name was posted.
            if (photoCount != 0)
            {
                foreach (var img in picture)
                {
                    if (img == null || !IsPlainFileName(img))
                        continue;

                    // For finding Photo Id
                    int photoId = 0;
                    var photoRepo = new RepositoryBaseMongo("Photos");
                    var photoList = photoRepo.GetAll<Photos>().ToList();
                    if (photoList.Any())
                        photoId = photoList.Max(x => x.PhotoId);
                    photoId++;

                    Photos photo = new Photos();
                    photo.AlbumId = album.AlbumId;
                    photo.PhotoId = photoId;
                    photo.PhotoUrl = img;
                    // Find the Target path for Saving picture
                    var path = AppDomain.CurrentDomain.BaseDirectory + "Content\\UserProfile\\UserUploadedPic\\Albums\\" + album.AlbumId + "\\";

                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);

                    path = Path.Combine(path, img);
                    var tempPath = Server.MapPath(Url.Content("~/Content/AlbumImageTemp/" + img));
                    System.IO.File.Move(tempPath, path);
                    photoRepo.InsertOrUpdate(photo);
                }
                #region USER POST

 
                    var postRepo = new RepositoryBaseMongo("UserPost");

                    int postId = 0;
                    var postList = postRepo.GetAll<Post>().ToList();
                    var post = new Post();
                    if (postList.Any())
                        postId = postList.Max(x => x.PostId);
                    postId++;

                    post.PostedBy = userId;
                    post.PostedDate = DateTime.UtcNow;
                    post.PostId = postId;
                    post.NoOfPhotoUpload = photoCount;
                    post.Source = "added a new Photo";
                    post.AlbumId = album.AlbumId;
                    postRepo.InsertOrUpdate(post);
                
                #endregion
            }

            return RedirectToAction("Album");
        }


        [HttpPost]
        public ActionResult UploadImages(IEnumerable<HttpPostedFileBase> attachments)
        {

            // The Name of the Upload component is "attachments"
            string ID = string.Empty;
            string fullName = string.Empty;
            string caption = string.Empty;
            string extension = string.Empty;

            foreach (var file in attachments)
            {
                // Extension and caption are taken before the image check, so a skipped non-image
                // file still overwrites them.
                extension = Path.GetExtension(file.FileName).ToLower();
                caption = Path.GetFileNameWithoutExtension(file.FileName);

                if (!UtilityService.IsImageFile(file.FileName))
                {
                    continue;
                }

                // A fresh GUID becomes the stored name, so the client's file name never reaches
                // the file system; this is the name AlbumAdd and AlbumEdit later look up in the
                // same temp folder.
                ID = Guid.NewGuid().ToString();
                var fileName = ID + extension;
                var path = AppDomain.CurrentDomain.BaseDirectory + "Content\\AlbumImageTemp\\";

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                path = Path.Combine(path, fileName);
                file.SaveAs(path);

                fullName = ID + extension;
            }

            // Each pass overwrites ID and extension, so with several files the URL, preview and
            // JSON describe only the last image saved; if no image was saved, ID stays empty.
            string tempUrl = "/Content/AlbumImageTemp/" + ID + extension;
            var fileHtml = RenderPartialViewToString("_partialImageTemp", tempUrl);

            return Json(new
            {
                FileName = ID,
                FileHtml = fileHtml,
                Caption = fullName,
                NumMaj = extension,
                NumMin = caption,
                Path = tempUrl
            });
        }

        /// <summary>
        /// Any exception is reported as the string false rather than as an error status, and
        /// AllowGet lets this action answer GET requests.
        /// </summary>
        public ActionResult DeleteImageTemp(string image)
        {
            try
            {
                if (!IsPlainFileName(image))
                    return Json("false", JsonRequestBehavior.AllowGet);
                var path = Server.MapPath(Url.Content("~/Content/AlbumImageTemp/" + image));
                System.IO.File.Delete(path);
                return Json("true", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json("false", JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// Accepts only a single path segment. It rejects empty names, characters invalid in file
        /// names, an explicit backslash, and the . and .. entries, so a joined path stays inside
        /// its intended folder.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name.IndexOf('\\') < 0
                && name != "."
                && name != "..";
        }

        public string RenderPartialViewToString(string viewName, object model)
        {
            // An empty view name falls back to the current action's name.
            if (string.IsNullOrEmpty(viewName))
                viewName = ControllerContext.RouteData.GetRequiredString("action");

            // Sets the model on the controller's own ViewData, which the ViewContext below passes
            // to the partial view.
            ViewData.Model = model;

            using (StringWriter sw = new StringWriter())
            {
                ViewEngineResult viewResult = ViewEngines.Engines.FindPartialView(ControllerContext, viewName);
                ViewContext viewContext = new ViewContext(ControllerContext, viewResult.View, ViewData, TempData, sw);
                viewResult.View.Render(viewContext, sw);
                return sw.GetStringBuilder().ToString();
            }
        }

        public ActionResult PhotoDelete(int photoId,string con)
        {
            var repo = new RepositoryBaseMongo("Photos");

            // Loads the whole collection and searches it in memory; an unknown id returns 404.
            var photo = repo.GetAll<Photos>().ToList().FirstOrDefault(x => x.PhotoId == photoId);
            if (photo == null)
                return HttpNotFound();
            var albumRepo = new RepositoryBaseMongo("Album");
            // Deletion is allowed only when the photo's album belongs to the current user.
            if (!albumRepo.GetAll<Album>().Any(x => x.AlbumId == photo.AlbumId && x.UserId == userId))
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            repo.Delete<Photos>(photo._id);
            // The caller picks the action to return to through con, and the album id is passed as
            // Id.
            return RedirectToAction(con, new { Id = photo.AlbumId });
        }
        public ActionResult AlbumDetails(int Id)
        {
            var repo = new RepositoryBaseMongo("Photos");
            var albumRepo = new RepositoryBaseMongo("Album");
            var photos = repo.GetAll<Photos>().Where(x => x.AlbumId == Id);
            // AlbumName is null when no album has this id.
            ViewBag.AlbumName = albumRepo.GetAll<Album>().Where(x => x.AlbumId == Id).Select(x => x.Name).FirstOrDefault();
            return View(photos);
        }

    }
}
