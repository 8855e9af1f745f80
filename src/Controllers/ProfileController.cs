/*
 * Serves the signed-in member's profile area, and every record it reads or writes lives in a
 * MongoDB collection reached through a RepositoryBaseMongo named after that collection. Index and
 * FriendPost load the status stream and make sure the member is registered with the chat hub, its
 * default room and a chat cookie before the page renders. The other actions cover friend search,
 * friend requests, friend lists, the profile sections (academy, skill, portfolio, company,
 * personal details), the subscribed feed and a link preview. New records get a numeric id one
 * above the collection's current maximum, and each is stamped with the userId field. Edit forms
 * post back and redirect to UserProfileEdit, while the Json edit actions return partial views
 * rendered to strings by RenderPartialViewToString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using ChatJs.Net;
using DataMongo;
using MVCMongo.Code;
using MVCMongo.Code.SignalR;
using HtmlAgilityPack;
using MVCMongo.Code.LongPolling.Chat;
using DataMongo.Entities;
using WebMatrix.WebData;
using MVCMongo.Services;
using MVCMongo.ViewModel;
using System.IO;
using System.Text.RegularExpressions;
using MongoDB.Bson;

namespace MVCMongo.Controllers
{
    /// <summary>
    /// The attribute applies to the whole controller, so every action requires an authenticated
    /// user before it runs.
    /// </summary>
    [Authorize]
    public class ProfileController : Controller
    {

        /// <summary>
        /// Computed once when the controller is built, from the signed-in user name. With the
        /// default controller factory that happens once per request. Every action uses it to filter
        /// rows to the current member and to stamp the records it creates.
        /// </summary>
        private int userId = WebSecurity.GetUserId(WebSecurity.CurrentUserName);


        /// <summary>
        /// Builds the status stream and the chat model, making sure the member has a chat identity
        /// first. A member already known to the hub by email gets the model straight away. A member
        /// whose cookie points to an unregistered chat user has the cookie removed and is
        /// redirected back here. Anyone else has a ChatUser created and registered, and a cookie
        /// written. All three paths end with the same ChatViewModel.
        /// </summary>
        public ActionResult Index()
        {

            // Returns null when the request carries no chat cookie, which sends control past the
            // second branch.
            var chatUser = ChatHelper.GetChatUserFromCookie(Request);

            RepositoryBaseMongo repository = new RepositoryBaseMongo("Status");
            // Only statuses not flagged as deleted are kept, newest first. The LINQ query is
            // deferred, so it runs when the view enumerates Statuses.
            var status = repository.GetAll<Status>().Where(x => !x.IsDeleted).OrderByDescending(x => x.CreatedDate);
            ProfileIndexViewModel model = new ProfileIndexViewModel();
            model.Statuses = status;
            model.ChatModel = null;
            // Index marks its model with post type "1"; FriendPost builds the same model with "2",
            // so the view can tell the two pages apart.
            model.PostType = "1";

            // This check comes before the cookie check, so a member the hub already knows by email
            // never gets a second ChatUser, even with no cookie.
            if (ChatHub.IsEmailInChatUser(WebSecurity.CurrentUserName))
            {

                model.ChatModel = new ChatViewModel
                {
                    IsUserAuthenticated = true,
                    UserId = userId,
                    UserName = WebSecurity.CurrentUserName,
                    UserProfilePictureUrl = "/content/UserProfile/User/"+ UtilityService.GetUserImageByUserName(WebSecurity.CurrentUserName)

                };
                return View(model);
            }
            else if (chatUser != null)
            {
                // The cookie names a chat user the hub no longer holds. Dropping the cookie and
                // redirecting means the next request arrives without it and falls through to the
                // registration branch.
                if (!ChatHub.IsUserRegistered(chatUser))
                {
                    ChatHelper.RemoveCookie(Response);
                    return RedirectToAction("Index");
                }

                model.ChatModel = new ChatViewModel
                {
                    IsUserAuthenticated = true,
                    UserId = userId,
                    UserName = WebSecurity.CurrentUserName,
                    UserProfilePictureUrl = "/content/UserProfile/User/" + UtilityService.GetUserImageByUserName(WebSecurity.CurrentUserName)

                };
                return View(model);
            }
            else
            {

                // Random.Next(100000) yields an id from 0 to 99999; it is not derived from userId.
                // Name is the member's full name here, whereas FriendPost uses the user name.
                var user = new ChatUser
                {
                    Name = UtilityService.GetCurrentUserFullName(WebSecurity.CurrentUserId),
                    Email = WebSecurity.CurrentUserName,
                    ProfilePictureUrl = "/content/UserProfile/User/" + UtilityService.GetCurrentUserImage(WebSecurity.CurrentUserId),
                    Id = new Random().Next(100000),
                    Status = ChatUser.StatusType.Online,
                    RoomId = "chatjs-room"
                };
                // sync with SignalR hub
                ChatHub.RegisterNewUser(user);
                // Join default room.
                ChatServer.SetupRoomIfNonexisting("chatjs-room");
                // SetupRoomIfNonexisting must run first so that this indexer finds the
                // "chatjs-room" key.
                ChatServer.Rooms["chatjs-room"].RegisterNewUser(user);

                // Add cookie for next request when we renew.
                ChatHelper.CreateNewUserCookie(Response, user);
                model.ChatModel = new ChatViewModel
                {
                    IsUserAuthenticated = true,
                    UserId = userId,
                    UserName = WebSecurity.CurrentUserName,
                    UserProfilePictureUrl = "/content/UserProfile/User/" + UtilityService.GetUserImageByUserName(WebSecurity.CurrentUserName)

                };


                return View(model);
            }
        }

        /// <summary>
        /// Lists members the current user could befriend whose first or last name contains the
        /// search text. It starts from everyone except the user, removes anyone on a friend-list
        /// row with the user on either side, then applies a case-insensitive substring match. For
        /// example, "an" matches "Dan" and "ANNA".
        /// </summary>
        public ActionResult Search(string search)
        {

            RepositoryBaseMongo usersRepository = new RepositoryBaseMongo("Users");
            RepositoryBaseMongo friendListRepository = new RepositoryBaseMongo("FriendList");

          
            // ToList loads every user into memory, so the filters below run as in-memory LINQ.
            var users = usersRepository.GetAll<Users>().ToList()
                .Where(x => !(x.UserId == userId));
         
            // A FriendList row stores the accepting member in MyId and the requester in FriendId,
            // so the user can appear in either column.
            var friendLists = friendListRepository.GetAll<FriendList>().Where(x => x.MyId == userId || x.FriendId == userId).ToList();
         
            if (friendLists.Any())
            {
                var friendIds = friendLists.Select(x => x.FriendId).ToList();
                var myIds = friendLists.Select(x => x.MyId).ToList();
                // Both id lists also contain userId itself, which the first filter has already
                // removed. The rule that remains is that anyone paired with the user in either
                // column is excluded.
                users = users.Where(x => !friendIds.Contains(x.UserId) && !myIds.Contains(x.UserId));

            }

            // A null search becomes the empty string, and every string contains "", so an empty
            // search returns all remaining candidates.
            search = search ?? string.Empty;
            var user = users.Where(x => x.FirstName.ToLower().Contains(search.ToLower()) || x.LastName.ToLower().Contains(search.ToLower())).ToList();
        
            return View(user);
        }

        /// <summary>
        /// Records a friend request from the current user to the member whose id is given. The new
        /// FriendRequestId is the highest existing id plus one: with ids 3 and 7 stored it becomes
        /// 8, and with none stored it becomes 1. No lookup for an earlier request between the same
        /// pair is made, so sending twice stores two requests.
        /// </summary>
        public ActionResult FriendRequest(int id)
        {
            RepositoryBaseMongo friendRequestRepository = new RepositoryBaseMongo("FriendRequest");
            var friendRequest = friendRequestRepository.GetAll<FriendRequest>().ToList();
            int friendRequestId = 0;
            if (friendRequest.Any())
                friendRequestId = friendRequest.Max(x => x.FriendRequestId);
            friendRequestId++;

            FriendRequest model = new FriendRequest();
            model.RequestDate = DateTime.UtcNow;
            model.SenderId = userId;
            model.ReceiverId = id;
            model.FriendRequestId = friendRequestId;
            friendRequestRepository.InsertOrUpdate(model);
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Fetches the requests addressed to the current user through UtilityService and renders
        /// them into the notification partial.
        /// </summary>
        public ActionResult Notification()
        {
            var friendRequests = UtilityService.FriendRequestList(userId);
            return PartialView("_partialNotification", friendRequests);
        }

        /// <summary>
        /// Handles the receiver's answer to the request with id friendRId. Matching also requires
        /// ReceiverId to equal the current user, so only requests sent to this user change. A match
        /// is marked read. Type "c" then adds a friend-list row and type "n" an UnFriendList row;
        /// any other type only marks it read. With no match nothing is written, and both cases
        /// redirect to Index.
        /// </summary>
        public ActionResult NotificationOff(int friendRId, string type)
        {

            RepositoryBaseMongo friendRequestRepository = new RepositoryBaseMongo("FriendRequest");
            var friendRequests = friendRequestRepository.GetAll<FriendRequest>().Where(f => f.FriendRequestId == friendRId && f.ReceiverId == userId).ToList();
            if (friendRequests.Any())
            {
                var friendRequest = friendRequests.FirstOrDefault();
                friendRequest.IsRead = true;
                friendRequestRepository.InsertOrUpdate(friendRequest);

                // On acceptance MyId is the accepting receiver and FriendId the original sender;
                // Search and the friend-list actions rely on that pairing.
                if (type == "c")
                {
                    // Friend Request Accept
                    RepositoryBaseMongo friendListRepository = new RepositoryBaseMongo("FriendList");
                    var friendlist = friendListRepository.GetAll<FriendList>().ToList();
                    int friendListId = 0;
                    if (friendlist.Any())
                        friendListId = friendlist.Max(x => x.FriendListId);
                    friendListId++;
                    FriendList model = new FriendList();
                    model.FriendListId = friendListId;
                    model.MyId = userId;
                    model.FriendId = friendRequest.SenderId;
                    model.AccpetDate = DateTime.UtcNow;
                    friendListRepository.InsertOrUpdate(model);
                }

                // A refusal is kept as its own row with the same MyId and FriendId layout, under
                // an id one above that collection's maximum.
                if (type == "n")
                {
                    //Friend Request not Accept
                    RepositoryBaseMongo unFriendListRepository = new RepositoryBaseMongo("UnFriendList");
                    var unfriendList = unFriendListRepository.GetAll<UnFriendList>().ToList();
                    int unFriendListId = 0;
                    if (unfriendList.Any())
                        unFriendListId = unfriendList.Max(x => x.UnFriendListId);
                    unFriendListId++;
                    UnFriendList model = new UnFriendList();
                    model.UnFriendListId = unFriendListId;
                    model.MyId = userId;
                    model.FriendId = friendRequest.SenderId;
                    model.UnAccpetDate = DateTime.UtcNow;
                    unFriendListRepository.InsertOrUpdate(model);
                }



            }

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Takes the first five FriendList rows that include the user on either side. These are
        /// rows, not users, so the partial has to pick whichever side is not the current user.
        /// </summary>
        public ActionResult FriendList()
        {
            RepositoryBaseMongo frendRepository = new RepositoryBaseMongo("FriendList");
            var friends = frendRepository.GetAll<FriendList>().Where(x => x.MyId == userId || x.FriendId == userId).Take(5);
            return PartialView(friends);
        }

        /// <summary>
        /// Stores the posted text as a new status owned by the user, with an id one above the
        /// stored maximum and the current UTC time. The redirect to Index shows it at the top of
        /// the newest-first stream.
        /// </summary>
        [HttpPost]
        public ActionResult StatusPost(string post)
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("Status");
            var status = repository.GetAll<Status>().ToList();
            int statusId = 0;
            if (status.Any())
                statusId = status.Max(x => x.StatusId);
            statusId++;
            Status newStatus = new Status
            {
                CreatedDate = DateTime.UtcNow,
                StatusId = statusId,
                StatusText = post,
                UserId = userId
            };

            repository.InsertOrUpdate(newStatus);

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Applies the same candidate filter as Search, without the name match, and reuses the
        /// Search view to list every member who could be invited.
        /// </summary>
        public ActionResult FriendInvite()
        {

            RepositoryBaseMongo usersRepository = new RepositoryBaseMongo("Users");
            RepositoryBaseMongo friendListRepository = new RepositoryBaseMongo("FriendList");

           
            var users = usersRepository.GetAll<Users>().ToList()
                                       .Where(x => !(x.UserId == userId));
                                       
         
            var friendLists = friendListRepository.GetAll<FriendList>().Where(x => x.MyId == userId || x.FriendId == userId).ToList();
            
            if (friendLists.Any())
            {
                var friendIds = friendLists.Select(x => x.FriendId).ToList();
                var myIds = friendLists.Select(x => x.MyId).ToList();
                users = users.Where(x => !friendIds.Contains(x.UserId) && !myIds.Contains(x.UserId));

            }

            
            return View("Search", users);
        }

        /// <summary>
        /// Same pairing filter as FriendList, but with no five-row cap and rendered as a full view.
        /// </summary>
        public ActionResult FriendListAll()
        {
            RepositoryBaseMongo frendRepository = new RepositoryBaseMongo("FriendList");
            var friends = frendRepository.GetAll<FriendList>().Where(x => x.MyId == userId || x.FriendId == userId);
            return View(friends);
        }

        /// <summary>
        /// An id of 0, which the model binder gives when the form carries none, means a new record.
        /// A new record takes the next id and the current user as owner. An existing record is
        /// looked up by id and owner together, and only the listed fields are copied onto it, so
        /// its stored UserId and id stay as they were.
        /// </summary>
        [HttpPost]
        public ActionResult UserProfileAcademyInfo(UserAcademyInfo model)
        {

            RepositoryBaseMongo repository = new RepositoryBaseMongo("UserAcademyInfo");
            if (model.UserAcademyInfoId == 0)
            {
                var _userAcademyInfo = repository.GetAll<UserAcademyInfo>().ToList();
                int _UserAcademyInfoId = 0;
                if (_userAcademyInfo.Any())
                    _UserAcademyInfoId = _userAcademyInfo.Max(x => x.UserAcademyInfoId);
                _UserAcademyInfoId++;


                model.UserId = userId;
                model.UserAcademyInfoId = _UserAcademyInfoId;
                repository.InsertOrUpdate(model);
            }
            else
            {
                // Matching on UserId as well as the id keeps a posted id from selecting another
                // member's academy record.
                var existing = repository.GetAll<UserAcademyInfo>().FirstOrDefault(x => x.UserAcademyInfoId == model.UserAcademyInfoId && x.UserId == userId);

                existing.ScCountryId = model.ScCountryId;
                existing.ScState = model.ScState;
                existing.ScCity = model.ScCity;
                existing.ScType = model.ScType;
                existing.ScStartDate = model.ScStartDate;
                existing.ScEndDate = model.ScEndDate;
                existing.ScDegreeId = model.ScDegreeId;
                existing.Description = model.Description;
                existing.ScName = model.ScName;
                existing.Status = model.Status;

                repository.InsertOrUpdate(existing);

            }

            return RedirectToAction("UserProfileEdit");
        }

        /// <summary>
        /// Same create-or-update rule as the academy action. Id 0 creates a skill owned by the
        /// user; any other id updates Title and Description on the user's matching skill.
        /// </summary>
        [HttpPost]
        public ActionResult UserProfileSkillInfo(UserSkill model)
        {

            // Each profile section is kept in its own collection, keyed by its own numeric id and
            // by UserId.
            RepositoryBaseMongo repository = new RepositoryBaseMongo("UserSkill");
            if (model.UserSkillId == 0)
            {
                var _userSkill = repository.GetAll<UserSkill>().ToList();
                int _userSkillId = 0;
                if (_userSkill.Any())
                    _userSkillId = _userSkill.Max(x => x.UserSkillId);
                _userSkillId++;
                model.UserSkillId = _userSkillId;
                model.UserId = userId;
                repository.InsertOrUpdate(model);
            }

            else
            {
                //Update
                var existing = repository.GetAll<UserSkill>().FirstOrDefault(x => x.UserSkillId == model.UserSkillId && x.UserId == userId);

                existing.Title = model.Title;
                existing.Description = model.Description;
                model.UserId = userId;
                repository.InsertOrUpdate(existing);

            }

            return RedirectToAction("UserProfileEdit");
        }

        /// <summary>
        /// Saves an optional uploaded image, then creates or updates the portfolio entry the same
        /// way as the other sections. The stored file name is a new GUID plus the text after the
        /// original name's last dot. For example, "my.photo.png" becomes "&lt;guid&gt;.png", and a
        /// name with no dot such as "photo" becomes "&lt;guid&gt;.photo".
        /// </summary>
        [HttpPost]
        public ActionResult UserProfilePortfolioInfo(UserPortfolio model)
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("UserPortfolio");
            //Image

            var file = Request.Files[0];
            // The upload is used only when it has content and UtilityService.IsImageFile accepts
            // its name; otherwise ImageURl keeps whatever value was bound from the form.
            if (file != null && file.ContentLength > 0 && UtilityService.IsImageFile(file.FileName))
            {
                var fileName = Path.GetFileName(file.FileName);
                if (fileName != null)
                    model.ImageURl = Guid.NewGuid().ToString().Trim() + "." + fileName.Split('.').LastOrDefault();
                // Files go under ~/Content/UserProfile/UserPortfolio/ in the site's physical
                // folder, and the record stores only the file name.
                var path = Path.Combine(Server.MapPath("~/Content/UserProfile/UserPortfolio/"), model.ImageURl);
                file.SaveAs(path);
            }


            if (model.UserPortfolioId == 0)
            {
                var _userPortfolio = repository.GetAll<UserPortfolio>().ToList();
                int _userPortfolioId = 0;
                if (_userPortfolio.Any())
                    _userPortfolioId = _userPortfolio.Max(x => x.UserPortfolioId);
                _userPortfolioId++;
                model.UserPortfolioId = _userPortfolioId;
                model.UserId = userId;
                repository.InsertOrUpdate(model);
            }

            else
            {
                //Update
                var existing = repository.GetAll<UserPortfolio>().FirstOrDefault(x => x.UserPortfolioId == model.UserPortfolioId && x.UserId == userId);

                existing.Title = model.Title;
                existing.Description = model.Description;
                // ImageURl is copied on update as well, so when no new file is sent the value
                // bound from the form is what gets stored.
                existing.ImageURl = model.ImageURl;
                repository.InsertOrUpdate(existing);

            }
            return RedirectToAction("UserProfileEdit");
        }

        /// <summary>
        /// Same create-or-update pattern for company entries. On update the division, the start and
        /// end dates, the name and the description are copied onto the user's matching record.
        /// </summary>
        [HttpPost]
        public ActionResult UserProfileCompanyInfo(UserCompanyInfo model)
        {

            RepositoryBaseMongo repository = new RepositoryBaseMongo("UserCompanyInfo");
            if (model.UserCompanyInfoId == 0)
            {
                var _userCompanyInfo = repository.GetAll<UserCompanyInfo>().ToList();
                int _userCompanyInfoId = 0;
                if (_userCompanyInfo.Any())
                    _userCompanyInfoId = _userCompanyInfo.Max(x => x.UserCompanyInfoId);
                _userCompanyInfoId++;
                model.UserCompanyInfoId = _userCompanyInfoId;
                model.UserId = userId;
                repository.InsertOrUpdate(model);

            }
            else
            {
                //Update
                var existing = repository.GetAll<UserCompanyInfo>().FirstOrDefault(x => x.UserCompanyInfoId == model.UserCompanyInfoId && x.UserId == userId);
                existing.CompanyDivision = model.CompanyDivision;
                existing.CompanyStartDate = model.CompanyStartDate;
                existing.CompanyEndDate = model.CompanyEndDate;
                existing.CompanyName = model.CompanyName;
                existing.Description = model.Description;
                model.UserId = userId;
                repository.InsertOrUpdate(existing);

            }
            return RedirectToAction("UserProfileEdit");
        }

        /// <summary>
        /// Finds the skill by its id alone and returns the skill partial, already rendered to HTML,
        /// as a JSON string for the page to insert. AllowGet is needed because MVC refuses JSON on
        /// GET requests otherwise.
        /// </summary>
        public JsonResult UserSkillEdit(int id)
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("UserSkill");
            var model = repository.GetAll<UserSkill>().FirstOrDefault(x => x.UserSkillId == id);
            var result = RenderPartialViewToString("_partialSkillInfo", model);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same approach for a portfolio entry: the rendered partial is returned as a JSON string.
        /// </summary>
        public JsonResult UserPortfolioEdit(int id)
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("UserPortfolio");
            var model = repository.GetAll<UserPortfolio>().FirstOrDefault(x => x.UserPortfolioId == id);
            var result = RenderPartialViewToString("_partialPortfolioInfo", model);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads a company entry and fills its year list before rendering the partial. The loop
        /// runs from the year 80 years back up to the current year inclusive. For current year Y
        /// that gives Y-80 through Y, 81 values.
        /// </summary>
        public JsonResult UserCompanyEdit(int id)
        {
            RepositoryBaseMongo _repository = new RepositoryBaseMongo("UserCompanyInfo");
            var model = _repository.GetAll<UserCompanyInfo>().FirstOrDefault(x => x.UserCompanyInfoId == id);
            //Year FOr Edit
            model.YearList = new List<int>();
            var currentYear = DateTime.UtcNow.Year;
            var startYear = DateTime.UtcNow.AddYears(-80).Year;
            for (int i = startYear; i <= currentYear; i++)
            {
                model.YearList.Add(i);
            }

            var result = RenderPartialViewToString("_partialCompanyInfo", model);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Fills every list the academy partial needs: the same 81-year span, degree and city lists
        /// from their enums, and country and state lists read from their collections.
        /// </summary>
        public JsonResult UserAcademyEdit(int id)
        {
            RepositoryBaseMongo _repository = new RepositoryBaseMongo("UserAcademyInfo");
            var model = _repository.GetAll<UserAcademyInfo>().FirstOrDefault(x => x.UserAcademyInfoId == id);

            //Year For Edit
            model.YearList = new List<int>();
            var currentYear = DateTime.UtcNow.Year;
            var startYear = DateTime.UtcNow.AddYears(-80).Year;
            for (int i = startYear; i <= currentYear; i++)
            {
                model.YearList.Add(i);
            }

//Degree For Edit
            model.DegreeList = new SelectList(Enum.GetValues(typeof(DegreeEnum))
                       .Cast<DegreeEnum>()
                       .Select(x => new SelectListItem { Text = x.ToString(), Value = ((int)x).ToString() }), "Value", "Text");

            //City For Edit
            model.CityList = new SelectList(Enum.GetValues(typeof(CityEnum))
                .Cast<CityEnum>()
                .Select(x => new SelectListItem { Text = x.ToString(), Value = ((int)x).ToString() }), "Value", "Text");

            //Country Edit
            RepositoryBaseMongo country = new RepositoryBaseMongo("Country");
            // The option value comes from CountryID and the shown text from Title; StateList below
            // uses StateId and Title the same way.
            model.CountryList = new SelectList(country.GetAll<Country>(), "CountryID", "Title");



            //State Edit
            RepositoryBaseMongo state = new RepositoryBaseMongo("State");
            model.StateList = new SelectList(state.GetAll<State>(), "StateId", "Title");
            var result = RenderPartialViewToString("_partialAcademyInfo", model);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves the personal-detail section and replaces the member's social-setting and TV-habit
        /// rows. When a UserDetails record exists, the scalar fields are copied, all child rows for
        /// its UserDetailsId are deleted and one row is inserted for each posted id. Otherwise a
        /// record is created with the next UserDetailsId and the children are inserted under that
        /// id. A null or empty list leaves that child set empty.
        /// </summary>
        [HttpPost]
        public ActionResult UserProfilePersonalDetail(UserProfileViewModel viewModel,
            List<int> socialSetting,List<int> Tvhabit)
        {

            RepositoryBaseMongo repository = new RepositoryBaseMongo("UserDetails");
            
            RepositoryBaseMongo socialSettingRepository = new RepositoryBaseMongo("UserSocialSetting");
            
            RepositoryBaseMongo tvHabitRepository = new RepositoryBaseMongo("UserTvHabit");


            // UserDetails is shared by the contact, about and favourites sections too, so at most
            // this one lookup by UserId decides between create and update.
            var user = repository.GetAll<UserDetails>().FirstOrDefault(x => x.UserId == userId);

            if (user != null)
            {
                user.SexualOrientationId = viewModel.UserDetails.SexualOrientationId;
                user.EthnicityId = viewModel.UserDetails.EthnicityId;
                user.HeightId = viewModel.UserDetails.HeightId;
                user.WeightId = viewModel.UserDetails.WeightId;
                user.EyeColorId = viewModel.UserDetails.EyeColorId;
                user.Language = viewModel.UserDetails.Language;
                user.LivingId = viewModel.UserDetails.LivingId;
                user.ReligionId = viewModel.UserDetails.ReligionId;
                user.SmokingHabitId = viewModel.UserDetails.SmokingHabitId;
                user.DrinkingHabitId = viewModel.UserDetails.DrinkingHabitId;



                // Existing children are removed before the new ones are added, so posting the same
                // ids again does not duplicate them.
                var userSocialSettingIdForDelete = socialSettingRepository.GetAll<UserSocialSetting>()
                    .Where(x => x.UserDetailsId == user.UserDetailsId).Select(x=>x._id);

                if (userSocialSettingIdForDelete.Any())
                {
                    foreach (var id in userSocialSettingIdForDelete)
                    {
                        socialSettingRepository.Delete<UserSocialSetting>(id);
                    }
                }
              
                if (socialSetting != null && socialSetting.Any())
                {
                    foreach (var setting in socialSetting)
                    {      
                       UserSocialSetting _userSocialsetting = new UserSocialSetting
                        {
                            SocialSettingId = setting,
                            UserDetailsId = user.UserDetailsId
                        };
                       socialSettingRepository.InsertOrUpdate(_userSocialsetting);
                    }
                }
             


                var tvHabitIdsForDelete = tvHabitRepository.GetAll<UserTvHabit>()
                   .Where(x => x.UserDetailsId == user.UserDetailsId).Select(x => x._id);


                if (tvHabitIdsForDelete.Any())
                {

                    foreach (var tv in tvHabitIdsForDelete)
                    {
                        tvHabitRepository.Delete<UserTvHabit>(tv);
                    }
                }

              

                // The posted TV-habit ids are stored in the IvHabitId field, one row each.
                if (Tvhabit != null && Tvhabit.Any())
                {
                    foreach (var tv in Tvhabit)
                    {
                        UserTvHabit _tvHabit = new UserTvHabit
                        {
                            IvHabitId = tv,
                            UserDetailsId = user.UserDetailsId
                        }; 
                        tvHabitRepository.InsertOrUpdate(_tvHabit);
                    }
                }
             
                // The parent record is written after its child rows; both are keyed by
                // UserDetailsId, which was already known.
                repository.InsertOrUpdate(user);
            }
            else
            {
                // The new record's UserDetailsId is one above the stored maximum and becomes the
                // key under which the child rows below are stored.
                user = new UserDetails();
                var repo = repository.GetAll<UserDetails>().ToList();
                int userDetailsId = 0;

                if (repo.Any())
                    userDetailsId = repo.Max(x => x.UserDetailsId);
                userDetailsId++;

                user.UserId = userId;
                user.UserDetailsId = userDetailsId;
                user.SexualOrientationId = viewModel.UserDetails.SexualOrientationId;
                user.EthnicityId = viewModel.UserDetails.EthnicityId;
                user.HeightId = viewModel.UserDetails.HeightId;
                user.WeightId = viewModel.UserDetails.WeightId;
                user.EyeColorId = viewModel.UserDetails.EyeColorId;
                user.Language = viewModel.UserDetails.Language;
                user.LivingId = viewModel.UserDetails.LivingId;
                user.ReligionId = viewModel.UserDetails.ReligionId;
                user.SmokingHabitId = viewModel.UserDetails.SmokingHabitId;
                user.DrinkingHabitId = viewModel.UserDetails.DrinkingHabitId;

                if (socialSetting != null && socialSetting.Any())
                {
                    foreach (var setting in socialSetting)
                    {
                        UserSocialSetting _userSocialsetting = new UserSocialSetting
                        {
                            SocialSettingId = setting,
                            UserDetailsId = userDetailsId
                        };
                       
                        socialSettingRepository.InsertOrUpdate(_userSocialsetting);
                    }
                }

                if (Tvhabit != null && Tvhabit.Any())
                {
                    foreach (var tv in Tvhabit)
                    {
                        UserTvHabit _tvHabit = new UserTvHabit
                        {
                            IvHabitId = tv,
                            UserDetailsId = userDetailsId
                        };
                        
                        tvHabitRepository.InsertOrUpdate(_tvHabit);
                    }
                }
                repository.InsertOrUpdate(user);

            }



            return RedirectToAction("UserProfileEdit");
        }

        /// <summary>
        /// Shows another member's profile: their user record, their details and their friends. The
        /// friend ids come from UtilityService.GetFriendList and are inner-joined with all users,
        /// so an id with no matching user is dropped. Each match becomes a User_Friend whose full
        /// name is first and last name separated by one space.
        /// </summary>
        public ActionResult UserFriendProfile(int friendId)
        {
            RepositoryBaseMongo usersRep = new RepositoryBaseMongo("Users");
            RepositoryBaseMongo userDetailRep = new RepositoryBaseMongo("UserDetails");
            RepositoryBaseMongo friendRep = new RepositoryBaseMongo("FriendList");

            var user = usersRep.GetAll<Users>().FirstOrDefault(x => x.UserId == friendId);
            
            var user_detail = userDetailRep.GetAll<UserDetails>().FirstOrDefault(x => x.UserId == friendId);
            var model = new UserProfileViewModel
            {
                Users = user,
                UserDetails = user_detail,
                UserFriendList = UtilityService.GetFriendList(friendId).Join(usersRep.GetAll<Users>().ToList(),
                n => n,
                u => u.UserId,
                (n, u) => new User_Friend
                {
                    UserId = u.UserId,
                    FullName = u.FirstName + " " + u.LastName,
                    ImageUrl = u.ImageUrl
                }).ToList()
            };
            

            return View(model);

        }

        /// <summary>
        /// Saves mobile number, country, city and religion. When the member has no UserDetails yet,
        /// a record is created with the next UserDetailsId and only these fields, and later section
        /// posts then find and update that same record.
        /// </summary>
        [HttpPost]
        public ActionResult UserProfileContact(UserProfileViewModel viewModel)
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("UserDetails");
            
                var user = repository.GetAll<UserDetails>().FirstOrDefault(x => x.UserId == userId);

                if (user != null)
                {
                    user.MobileNo = viewModel.UserDetails.MobileNo;
                    user.Country = viewModel.UserDetails.Country;
                    user.City = viewModel.UserDetails.City;
                    user.Religion = viewModel.UserDetails.Religion;
                    repository.InsertOrUpdate(user);
                }
                else
                {
                    user = new UserDetails();
                    var repo = repository.GetAll<UserDetails>().ToList();
                    int userDetailsId = 0;

                    if (repo.Any())
                        userDetailsId = repo.Max(x => x.UserDetailsId);
                    userDetailsId++;
                    user.MobileNo = viewModel.UserDetails.MobileNo;
                    user.Country = viewModel.UserDetails.Country;
                    user.City = viewModel.UserDetails.City;
                    user.Religion = viewModel.UserDetails.Religion;
                    user.UserId = userId;
                    user.UserDetailsId = userDetailsId;
                    repository.InsertOrUpdate(user);

                }
            

            return RedirectToAction("UserProfileEdit");
        }

        /// <summary>
        /// Same create-or-update pattern as the contact section, for the AboutYout field only.
        /// </summary>
        [HttpPost]
        public ActionResult UserProfileAboutUs(UserProfileViewModel viewModel)
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("UserDetails");
            
                var user = repository.GetAll<UserDetails>().FirstOrDefault(x => x.UserId == userId);
                if (user != null)
                {
                    user.AboutYout = viewModel.UserDetails.AboutYout;

                    repository.InsertOrUpdate(user);
                }
                else
                {
                    user = new UserDetails();
                    var repo = repository.GetAll<UserDetails>().ToList();
                    int userDetailsId = 0;

                    if (repo.Any())
                        userDetailsId = repo.Max(x => x.UserDetailsId);
                    userDetailsId++;
                    user.AboutYout = viewModel.UserDetails.AboutYout;
                    user.UserId = userId;
                    user.UserDetailsId = userDetailsId;
                    repository.InsertOrUpdate(user);

                }
            

            return RedirectToAction("UserProfileEdit");
        }

        /// <summary>
        /// Same pattern again, for FavQuotation only.
        /// </summary>
        [HttpPost]
        public ActionResult UserProfileFav(UserProfileViewModel viewModel)
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("UserDetails");
            
                var user = repository.GetAll<UserDetails>().FirstOrDefault(x => x.UserId == userId);
                if (user != null)
                {

                    user.FavQuotation = viewModel.UserDetails.FavQuotation;

                    repository.InsertOrUpdate(user);
                }
                else
                {
                    user = new UserDetails();
                    var repo = repository.GetAll<UserDetails>().ToList();
                    int userDetailsId = 0;

                    if (repo.Any())
                        userDetailsId = repo.Max(x => x.UserDetailsId);
                    userDetailsId++;
                    user.FavQuotation = viewModel.UserDetails.FavQuotation;
                    user.UserId = userId;
                    user.UserDetailsId = userDetailsId;
                    repository.InsertOrUpdate(user);

                }
            

            return RedirectToAction("UserProfileEdit");
        }

        /// <summary>
        /// Builds the profile edit page with the member's user record, details and the section
        /// lists filtered by UserId. It also fills every option list the forms need. The section
        /// queries are deferred and run when the view enumerates them.
        /// </summary>
        public ActionResult UserProfileEdit()
        {
            RepositoryBaseMongo country = new RepositoryBaseMongo("Country");
            RepositoryBaseMongo state = new RepositoryBaseMongo("State");
            UserProfileViewModel model = new UserProfileViewModel
            {
                Users = new RepositoryBaseMongo("Users").Find<Users>(userId),
                UserDetails = new RepositoryBaseMongo("UserDetails").GetAll<UserDetails>().FirstOrDefault(x => x.UserId == userId),
                UserAcademyInfos = new RepositoryBaseMongo("UserAcademyInfo").GetAll<UserAcademyInfo>().Where(x => x.UserId == userId),
                UserCompanyInfos = new RepositoryBaseMongo("UserCompanyInfo").GetAll<UserCompanyInfo>().Where(x => x.UserId == userId),
                UserSkills = new RepositoryBaseMongo("UserSkill").GetAll<UserSkill>().Where(x => x.UserId == userId),
                UserPortfolios = new RepositoryBaseMongo("UserPortfolio").GetAll<UserPortfolio>().Where(x => x.UserId == userId),
                YearList = Enumerable.Range(DateTime.UtcNow.AddYears(-80).Year, 81).ToList(),
                DegreeList = EnumList(typeof(DegreeEnum)),
                CityList = EnumList(typeof(CityEnum)),
                CountryList = new SelectList(country.GetAll<Country>(), "CountryID", "Title"),
                StateList = new SelectList(state.GetAll<State>(), "StateId", "Title"),
                EyeColorList = EnumList(typeof(EyeColorEnum)),
                LivingList = EnumList(typeof(LivingEnum)),
                HabitList = EnumList(typeof(HabitualEnum))
            };
            return View(model);
        }

        /// <summary>
        /// Turns any enum type into a SelectList whose text is the member name and whose value is
        /// its numeric value. Cast&lt;object&gt; is used because the type is only known at run
        /// time, and Convert.ToInt32 reads the number from the boxed value. A member defined as 2
        /// appears with value "2".
        /// </summary>
        private static SelectList EnumList(Type type)
        {
            return new SelectList(Enum.GetValues(type).Cast<object>()
                .Select(x => new SelectListItem { Text = x.ToString(), Value = Convert.ToInt32(x).ToString() }), "Value", "Text");
        }

        /// <summary>
        /// Updates the member's names, birthday, gender, BhUsername and optional picture, then
        /// returns to Index. The three birthday parts are joined as month/day/year and parsed with
        /// the invariant culture, which reads the first part as the month. Month 3 and day 4 give
        /// "3/4/…", which parses as the fourth day of March. An empty or unparsable part makes the
        /// conversion throw before anything is saved.
        /// </summary>
        [HttpPost]
        public ActionResult UserProfileEdit(UserProfileViewModel model, string dob_month, string dob_day, string dob_year)
        {

            RepositoryBaseMongo repository = new RepositoryBaseMongo("Users");
            var user = repository.GetAll<Users>().FirstOrDefault(x => x.UserId == userId);
            user.FirstName = model.Users.FirstName;
            user.LastName = model.Users.LastName;

            var dt = dob_month + "/" + dob_day + "/" + dob_year;
            user.BirthDay = Convert.ToDateTime(dt, CultureInfo.InvariantCulture);

            user.Gender = model.Users.Gender;
            user.BhUsername = model.Users.BhUsername;
            var file = Request.Files[0];
            if (file != null && file.ContentLength > 0 && UtilityService.IsImageFile(file.FileName))
            {
                // The new name is a GUID plus the lower-cased original extension, so "A.JPG" is
                // saved as "<guid>.jpg". It goes in the same folder that the chat picture URLs in
                // Index point to.
                user.ImageUrl = Guid.NewGuid() + Path.GetExtension(file.FileName).ToLower();
                var path = Path.Combine(Server.MapPath("~/Content/UserProfile/User/"), user.ImageUrl);
                file.SaveAs(path);
            }

            repository.InsertOrUpdate(user);
            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult StreamData(string url)
        {
            // Sent back unchanged as the ShareThis field of the response.
            var share_this = "share this";

            var title = "";
            if (url == null)
            {
                return Content(null);
            }
            string URL = url;
            if (!URL.Contains("http://") && !URL.Contains("https://"))
            {
                URL = "http://" + URL;
            }
            // The prefixed URL must match this pattern before anything else happens, or empty
            // content is returned.
            Regex urlRegx = new Regex(@"(([a-zA-Z][0-9a-zA-Z+\-\.]*:)?/{0,2}[0-9a-zA-Z;/?:@&=+$\.\-_!~*'()%]+)?(#[0-9a-zA-Z;/?:@&=+$\.\-_!~*'()%]+)?");
            if (!urlRegx.IsMatch(URL))
            {
                return Content(null);
            }
            var data = new FeedSourceDetail();
            HtmlWeb web = new HtmlWeb();
            StringBuilder htmlCode = new StringBuilder();

            try
            {
                // The fetch happens only when UtilityService.IsPublicUrl accepts the address;
                // otherwise empty content is returned before any request is made.
                if (!UtilityService.IsPublicUrl(URL))
                {
                    return Content(null);
                }
                var html = web.Load(URL);
                if (html.DocumentNode != null)
                {
                    var titleNode = html.DocumentNode.SelectSingleNode("//title");
                    // SelectSingleNode returns the first match in document order, so the preview
                    // uses the page's first p element.
                    var bodyNode = html.DocumentNode.SelectSingleNode("//p");
                    if (titleNode != null)
                    {
                        htmlCode.Append("<a href='" + HttpUtility.HtmlEncode(URL) + "' target='blank'>");
                        // Titles are cut to their first 100 characters; the text is encoded only
                        // after the cut.
                        if (titleNode.InnerText.Count() > 100)
                        {
                            title = titleNode.InnerText.Substring(0, 100);
                            htmlCode.Append(EncodePageText(title) + "</a>");
                        }
                        else
                        {
                            title = titleNode.InnerText;
                            htmlCode.Append(EncodePageText(title) + "</a>");
                        }

                        if (bodyNode != null)
                        {
                            // Paragraphs longer than 200 characters are cut to 200 and followed by
                            // "...".
                            if (bodyNode.InnerText.Count() > 200)
                            {
                                htmlCode.Append("<p>" + EncodePageText(bodyNode.InnerText.Substring(0, 200)));
                                htmlCode.Append("...");
                            }
                            else
                            {
                                htmlCode.Append("<p>" + EncodePageText(bodyNode.InnerText) + "</p>");
                            }
                        }


                        data.Body = htmlCode.ToString();

                        data.Title = title;




                        // The video check searches the URL as posted, not the prefixed copy. For
                        // ".../watch?v=abc?t=5" the id after "?v=" is cut at the next '?' to
                        // "abc". The thumbnail then comes from img.youtube.com, and the embed
                        // address replaces "watch?v=" with "embed/".
                        var index = url.IndexOf("?v=");

                        if (index != -1)
                        {
                            var videoId = url.Substring(index + 3);
                            var queryStart = videoId.IndexOf("?");
                            videoId = videoId.Substring(0, queryStart == -1 ? videoId.Length : queryStart);
                            data.ImageUrl = "https://img.youtube.com/vi/" + videoId + "/default.jpg";
                            data.Embed = url.Replace("watch?v=", "embed/");
                        }

                        ViewBag.Body = htmlCode.ToString();
                    }
                }
                else
                {
                    // When no document is parsed, or the load throws (the catch below does the
                    // same), the fallback is a placeholder anchor whose text is the encoded URL.
                    htmlCode.Append("<a href='#'>");
                    htmlCode.Append(HttpUtility.HtmlEncode(URL) + "</a>");
                }
            }
            catch (Exception)
            {
                htmlCode.Append("<a href='#'>");
                htmlCode.Append(HttpUtility.HtmlEncode(URL) + "</a>");
            }

            // Url is always set; the title is also put in ViewBag only for URLs longer than 50
            // characters.
            if (URL.Length > 50)
            {
                ViewBag.Url = URL;
                ViewBag.Title = title;
            }
            else
            {
                ViewBag.Url = URL;
            }

            // ViewBag values set above are seen by the partial, because ViewBag and ViewData share
            // one dictionary. The JSON carries the rendered markup together with the raw fields,
            // so the page can use either.
            string result = RenderPartialViewToString("_partialStreamData", data);
            return Json(new
            {
                StreamData = result,
                data.Body,
                Title = data.Title,
                ImageUrl = data.ImageUrl,
                ShareThis = share_this,
                Embed = data.Embed

            });
        }

        /// <summary>
        /// A fetched page's text, which keeps the page's entities, encoded for the HTML of a share.
        /// </summary>
        private static string EncodePageText(string text)
        {
            // Decoding first keeps entities already present in the page from being encoded twice.
            // For example, "&amp;" decodes to "&" and encodes back to "&amp;" rather than
            // "&amp;amp;".
            return HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(text));
        }

        /// <summary>
        /// Renders a partial view into a string using this controller's context. An empty view name
        /// falls back to the current action's name. The model is placed in ViewData before
        /// rendering because the partial reads it from there. The Json edit actions and StreamData
        /// return its output inside their JSON.
        /// </summary>
        public string RenderPartialViewToString(string viewName, object model)
        {
            if (string.IsNullOrEmpty(viewName))
                viewName = ControllerContext.RouteData.GetRequiredString("action");

            ViewData.Model = model;

            using (var sw = new StringWriter())
            {
                var viewResult = ViewEngines.Engines.FindPartialView(ControllerContext, viewName);
                var viewContext = new ViewContext(ControllerContext, viewResult.View, ViewData, TempData, sw);
                viewResult.View.Render(viewContext, sw);
                return sw.GetStringBuilder().ToString();
            }
        }

        /// <summary>
        /// Shows posts from the categories the member subscribed to through FeedandUserMapping
        /// rows. A member with no subscriptions is redirected to AccountSetting to choose some.
        /// </summary>
        public ActionResult Feed()
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("FeedPost");
            var feeds = new List<FeedPost>();

            RepositoryBaseMongo feedandUserMapping = new RepositoryBaseMongo("FeedandUserMapping");

            var category = feedandUserMapping.GetAll<FeedandUserMapping>().Where(x => x.UserID == userId)
                .Select(x => x.CategoryId).ToList();

            if (category.Any())
            {
                var posts = repository.GetAll<FeedPost>().Where(x=>category.Contains(x.CategoryId)).ToList();
                return View(posts);
            }

            return RedirectToAction("AccountSetting");

            
        }

        /// <summary>
        /// Same stream and chat setup as Index, with post type "2". A stale chat cookie is removed
        /// and the request redirects back to FriendPost. A new ChatUser, named with the user name
        /// rather than the full name, is created only when there is no cookie and the hub does not
        /// know the email. A cookie that names a registered user leaves registration untouched.
        /// </summary>
        public ActionResult FriendPost()
        {
           
            var chatUser = ChatHelper.GetChatUserFromCookie(Request);

            
            if (chatUser != null)
            {
                if (!ChatHub.IsUserRegistered(chatUser))
                {
                    ChatHelper.RemoveCookie(Response);
                    return RedirectToAction("FriendPost");
                }
            }


            RepositoryBaseMongo repository = new RepositoryBaseMongo("Status");
            var status = repository.GetAll<Status>().Where(x => !x.IsDeleted).OrderByDescending(x => x.CreatedDate);
            ProfileIndexViewModel model = new ProfileIndexViewModel();
            model.Statuses = status;
            model.ChatModel = null;
            model.PostType = "1";


            // No user there - so let us create a new one.
            if (chatUser == null && !ChatHub.IsEmailInChatUser(WebSecurity.CurrentUserName))
            {
                // Random.Next(100000) gives an id from 0 to 99999, as in Index.
                var user = new ChatUser
                {
                    Name = WebSecurity.CurrentUserName,
                    Email = WebSecurity.CurrentUserName,
                    ProfilePictureUrl = "/content/UserProfile/User/" + UtilityService.GetCurrentUserImage(WebSecurity.CurrentUserId),
                    Id = new Random().Next(100000),
                    Status = ChatUser.StatusType.Online,
                    RoomId = "chatjs-room"
                };

                // sync with SignalR hub
                ChatHub.RegisterNewUser(user);

                // Join default room.
                ChatServer.SetupRoomIfNonexisting("chatjs-room");
                ChatServer.Rooms["chatjs-room"].RegisterNewUser(user);

                // Add cookie for next request when we renew.
                ChatHelper.CreateNewUserCookie(Response, user);
            }
            model.ChatModel = new ChatViewModel
            {
                IsUserAuthenticated = true,
                UserId = userId,
                UserName = WebSecurity.CurrentUserName,
                UserProfilePictureUrl = "/content/UserProfile/User/" + UtilityService.GetUserImageByUserName(WebSecurity.CurrentUserName)


            };
            model.PostType = "2";
            return View(model);
        }

        /// <summary>
        /// Lists the member's active posts of type "submit"; MyStories below reuses this view for
        /// type "submitUrl".
        /// </summary>
        public ActionResult MyUrl()
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("FeedPost");
            var model = repository.GetAll<FeedPost>().Where(x => x.IsActive && x.PostByUserId == userId && x.PostType == "submit");
            return View(model);
        }
        public ActionResult MyStories()
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("FeedPost");
            var model = repository.GetAll<FeedPost>().Where(x => x.IsActive && x.PostByUserId == userId && x.PostType == "submitUrl");
            return View("MyUrl",model);
        }

        /// <summary>
        /// Reports whether the requested BhUsername is held by another member. Keeping one's own
        /// current name skips the lookup and reports not taken. The answer is a JSON string: "true"
        /// when taken and the other literal otherwise, so a caller must compare against "true".
        /// </summary>
        public JsonResult CheckBhUserName(string BhUsername)
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("Users");
            var existsUserName = repository.Find<Users>(userId).BhUsername;
            bool anyUser = false;
            if (BhUsername != existsUserName)
            { 
             anyUser = repository.GetAll<Users>().Any(x => x.BhUsername == BhUsername);
            }

            return anyUser ? Json("true", JsonRequestBehavior.AllowGet) : Json("fasle", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Lists every category and marks those the member already maps to. The selected ids are
        /// turned into strings to match the SelectList option values, and they are also exposed
        /// separately as ViewBag.Selected.
        /// </summary>
        public ActionResult AccountSetting()
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("Category");
            var category = repository.GetAll<Category>().ToList();

          
            var selectedItem = new List<string>();
            RepositoryBaseMongo feedandUserMapping = new RepositoryBaseMongo("FeedandUserMapping");
            var filteredCategory = feedandUserMapping.GetAll<FeedandUserMapping>().ToList();


            if (filteredCategory.Any())
            {
                selectedItem = filteredCategory.Where(x => x.UserID == userId)
                    .Select(x => x.CategoryId.ToString()).ToList();
            }

            ViewBag.Selected = selectedItem;
            //Category List
            ViewBag.CategoryList = new SelectList(category, "CategoryId", "ShortDescription", selectedItem);
            return View();
        }

        /// <summary>
        /// Replaces the member's category subscriptions. Every existing mapping for the user is
        /// deleted, then one mapping is inserted per posted id, so a null or empty list leaves the
        /// member with none and Feed will redirect here. The mappings are then read back to rebuild
        /// the selected list for the view.
        /// </summary>
        [HttpPost]
        public ActionResult AccountSetting(List<int> category)
        {
            RepositoryBaseMongo repository = new RepositoryBaseMongo("Category");
            var categories = repository.GetAll<Category>().ToList();

           

            RepositoryBaseMongo feedandUserMapping = new RepositoryBaseMongo("FeedandUserMapping");
            // ToList fixes the set of rows to delete before any deletion starts.
            foreach (var oldMapping in feedandUserMapping.GetAll<FeedandUserMapping>().Where(x => x.UserID == userId).ToList())
                feedandUserMapping.Delete(oldMapping);

            if (category != null && category.Any())
            {
                foreach (var relationId in category)
                {
                    FeedandUserMapping model = new FeedandUserMapping();
                    model.UserID = userId;
                    model.CategoryId = relationId;
                    feedandUserMapping.InsertOrUpdate(model);
                }


            }

            var selectedItem = new List<string>();

            var filteredCategory = feedandUserMapping.GetAll<FeedandUserMapping>().ToList();


            if (filteredCategory.Any())
            {
                selectedItem = filteredCategory.Where(x => x.UserID == userId)
                    .Select(x => x.CategoryId.ToString()).ToList();
            }

            ViewBag.Selected = selectedItem;
            //Category List
            ViewBag.CategoryList = new SelectList(categories, "CategoryId", "ShortDescription");

            return View();
        }
    }
}
