/*
 * Handles group pages for signed-in users: viewing a group with its chat panel, listing members,
 * creating and editing groups and memberships, leaving a group and deleting it. Groups and
 * memberships live in the Group and GroupMember collections, linked by the numeric GroupId. Each
 * action builds its own repositories and reads whole collections before filtering in memory. The
 * current user's id, read when the controller is constructed, marks the creator as admin and
 * decides which membership a leave or an edit touches. Viewing a group also registers the user
 * with the in-memory chat hub and its default room when needed.
 */
using ChatJs.Net;
using DataMongo;
using DataMongo.Entities;
using MVCMongo.Code;
using MVCMongo.Code.LongPolling.Chat;
using MVCMongo.Code.SignalR;
using MVCMongo.Services;
using MVCMongo.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using WebMatrix.WebData;

namespace MVCMongo.Controllers
{
    [Authorize]
    public class GroupController : Controller
    {
        /// <summary>
        /// Computed when the controller is constructed, before any action runs; every action that
        /// filters by the current user reads this value.
        /// </summary>
        int userId = WebSecurity.GetUserId(WebSecurity.CurrentUserName);
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Builds the group page from the group's details, the friends who are not yet members, and
        /// a chat model, registering the user with the chat server first when needed.
        /// </summary>
        public ActionResult Group(int groupId)
        {
            RepositoryBaseMongo groupCollection = new RepositoryBaseMongo("Group");
            RepositoryBaseMongo groupMemberCollection = new RepositoryBaseMongo("GroupMember");

            //get all the grup memeber list
            var list = groupMemberCollection.GetAll<GroupMember>().Where(x => x.GroupId == groupId).Select(x => x.MemberID);

            //get the particular group detail
            var group = groupCollection.GetAll<Group>().FirstOrDefault(x => x.GroupId == groupId);

            //get the mutual grou of user for adding new member
            var friendList = UtilityService.GetFriendList();

            // Friend ids already among the member ids are dropped: friends 2, 5 and 8 with members
            // 5 and 9 leave 2 and 8.
            var friends = friendList.Where(x => !list.Contains(x)).ToList();


            ViewBag.FriendList = friends;

            var user = ChatHelper.GetChatUserFromCookie(Request);

            // check to make sure that the user exists on the server.  
            // Because they get stored as an in-memory object it's possible the user might not exist after an application pool restart
            if (user != null)
            {
                // A cookie can name a chat user lost from memory; the cookie is cleared and the
                // page reloaded, so the next request reaches the registration branch below.
                if (!ChatHub.IsUserRegistered(user))
                {
                    ChatHelper.RemoveCookie(Response);
                    return RedirectToAction("Group", new { groupId });
                }
            }

            ProfileIndexViewModel model = new ProfileIndexViewModel();
            model.Group = group;
            model.ChatModel = null;
            model.PostType = "1";

            // Registers a chat user only when there is no cookie and no in-memory chat user with
            // this email, so a reload does not add a second one.
            if (user == null && !ChatHub.IsEmailInChatUser(WebSecurity.CurrentUserName))
            {
                // The chat Id is a random number from 0 to 99999, separate from the site's user
                // id.
                var chatUser = new ChatUser()
                {
                    Email = WebSecurity.CurrentUserName,
                    Name = WebSecurity.CurrentUserName,
                    ProfilePictureUrl = "/content/UserProfile/User/" + UtilityService.GetCurrentUserImage(WebSecurity.CurrentUserId),
                    Id = new Random().Next(100000),
                    Status = ChatUser.StatusType.Online,
                    RoomId = "chatjs-room"
                };
                ChatHub.RegisterNewUser(chatUser);

                // set up the default chat room if it doesn't  exist
                ChatServer.SetupRoomIfNonexisting("chatjs-room");

                // register the new user with the default chat room
                ChatServer.Rooms["chatjs-room"].RegisterNewUser(chatUser);

                // The cookie lets later requests find this chat user through
                // GetChatUserFromCookie.
                ChatHelper.CreateNewUserCookie(Response, chatUser);
            }

            // The chat model is always filled here, replacing the null set above.
            model.ChatModel = new ChatViewModel()
            {
                IsUserAuthenticated = true,
                UserId = userId,
                UserName = WebSecurity.CurrentUserName,
                UserProfilePictureUrl = "/content/UserProfile/User/" + UtilityService.GetUserImageByUserName(WebSecurity.CurrentUserName)
            };

            return View(model);
        }


        /// <summary>
        /// Returns a partial with every membership row of the group, admin rows included.
        /// </summary>
        public ActionResult MemberList(int groupId)
        {
            RepositoryBaseMongo groupMemberCollection = new RepositoryBaseMongo("GroupMember");
            List<GroupMember> groupMembers = groupMemberCollection.GetAll<GroupMember>().Where(x => x.GroupId == groupId).ToList();
            return PartialView(groupMembers);
        }

        public ActionResult CreateGroup()
        {
            RepositoryBaseMongo friendListCollection = new RepositoryBaseMongo("FriendList");
            // Friend rows match in either direction, since the user can be on either side of the
            // pair.
            var friendList = friendListCollection.GetAll<FriendList>().Where(x => x.MyId == userId || x.FriendId == userId).ToList();
            var model = new Group { Type = "close" };
            // Each option's value is MyId and its displayed text is FriendId.
            ViewBag.FriendList = new SelectList(friendList, "MyId", "FriendId");
            return View(model);
        }

        [HttpPost]
        public ActionResult CreateGroup(Group group, List<int> member)
        {
            if (ModelState.IsValid)
            {
                RepositoryBaseMongo groupCollection = new RepositoryBaseMongo("Group");
                // The new GroupId is the highest stored id plus one: stored ids 1, 2 and 6 give 7,
                // and an empty collection gives 1.
                int newGroupId = 0;
                List<Group> grouplist = groupCollection.GetAll<Group>().ToList();
                if (grouplist.Any())
                {
                    newGroupId = grouplist.Max(x => x.GroupId);
                }
                newGroupId = newGroupId + 1;
                group.GroupId = newGroupId;
                groupCollection.InsertOrUpdate<Group>(group);

                //save in groupmemebre
                RepositoryBaseMongo groupMemberCollection = new RepositoryBaseMongo("GroupMember");
                // The creator's row is the one that sets IsAdmin; rows for the selected friends
                // leave it unset.
                var adminMember = new GroupMember { GroupId = newGroupId, IsAdmin = true, MemberID = userId, JoinDate = DateTime.UtcNow };
                groupMemberCollection.InsertOrUpdate<GroupMember>(adminMember);
                if (member != null && member.Any())
                {
                    foreach (var item in member)
                    {
                        GroupMember groupMember = new GroupMember { MemberID = item, JoinDate = DateTime.UtcNow, GroupId = newGroupId };
                        groupMemberCollection.InsertOrUpdate<GroupMember>(groupMember);
                    }
                }

                return RedirectToAction("Index", "Profile");
            }
            else
            {
                // An invalid post re-runs the GET action, which renders a fresh Group with Type
                // close rather than the posted values.
                return CreateGroup();
            }
        }
        public ActionResult EditGroup(int id)
        {
            RepositoryBaseMongo friendListCollection = new RepositoryBaseMongo("FriendList");
            RepositoryBaseMongo groupCollection = new RepositoryBaseMongo("Group");
            RepositoryBaseMongo groupMemberCollection = new RepositoryBaseMongo("GroupMember");
            var friendList = friendListCollection.GetAll<FriendList>().Where(x => x.MyId == userId || x.FriendId == userId).ToList();
            var model = groupCollection.GetAll<Group>().FirstOrDefault(x => x.GroupId == id);

            // Member ids become strings to match the string option values a SelectList produces.
            var list = groupMemberCollection.GetAll<GroupMember>().Where(x => x.GroupId == id).Select(x => x.MemberID.ToString()).ToList();
            ViewBag.Selected = list;
            ViewBag.FriendList = new SelectList(friendList, "MyId", "FriendId");
            return View(model);
        }

        [HttpPost]
        public ActionResult AddGroupMember(int GroupId, int? member)
        {
            // Without a member id nothing is saved and null is returned, which MVC renders as an
            // empty response.
            if (member != null)
            {

                RepositoryBaseMongo groupMemberCollection = new RepositoryBaseMongo("GroupMember");
                GroupMember groupMember = new GroupMember { GroupId = GroupId, MemberID = member.Value, JoinDate = DateTime.UtcNow };
                groupMemberCollection.InsertOrUpdate<GroupMember>(groupMember);
                return RedirectToAction("Group", new { groupId = GroupId });

            }
            else
                return null;


        }

        public ActionResult RemoveGroup(int groupId)
        {
            RepositoryBaseMongo groupMemberCollection = new RepositoryBaseMongo("GroupMember");
            // Only the current user's membership row is removed, so this leaves the group; the
            // group document itself stays.
            GroupMember groupMember = groupMemberCollection.GetAll<GroupMember>().FirstOrDefault(x => x.GroupId == groupId && x.MemberID == userId);
            if (groupMember != null)
                groupMemberCollection.Delete<GroupMember>(groupMember);
            return RedirectToAction("Index", "Profile");
        }

        [HttpPost]
        public ActionResult EditGroup(Group group, List<int> member)
        {
            if (ModelState.IsValid)
            {
                //update group info 
                RepositoryBaseMongo groupCollection = new RepositoryBaseMongo("Group");
                var savedGroup = groupCollection.GetAll<Group>().FirstOrDefault(x => x.GroupId == group.GroupId);
                if (savedGroup == null)
                    return HttpNotFound();
                // The admin check runs after the group is confirmed to exist; a non-admin gets 403
                // before anything is written.
                if (!UtilityService.IsGroupAdmin(group.GroupId))
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                // Only Type and GroupName are copied onto the stored document, so its other stored
                // fields are kept.
                savedGroup.Type = group.Type;
                savedGroup.GroupName = group.GroupName;
                groupCollection.InsertOrUpdate<Group>(savedGroup);

                //update group member
                RepositoryBaseMongo groupMemberCollection = new RepositoryBaseMongo("GroupMember");
                // Every membership except the current user's is deleted and the posted selection
                // is inserted in its place, so the current user's admin row is the only row
                // carried over.
                var groupMembers = groupMemberCollection.GetAll<GroupMember>().Where(x => x.GroupId == group.GroupId && x.MemberID != userId).ToList();
                //delete all except admin
                if (groupMembers.Any())
                {
                    foreach (var item in groupMembers)
                    {
                        groupMemberCollection.Delete(item);
                    }
                }

                //add current seleted member
                if (member != null && member.Any())
                {
                    foreach (var item in member)
                    {
                        GroupMember groupMember = new GroupMember { MemberID = item, JoinDate = DateTime.UtcNow, GroupId = group.GroupId };
                        groupMemberCollection.InsertOrUpdate<GroupMember>(groupMember);
                    }
                }

                return RedirectToAction("Group", new { groupId = group.GroupId });
            }
            else
            {
                // Invalid input re-renders the edit form from the stored group.
                return EditGroup(group.GroupId);
            }
        }

        public ActionResult GroupDelete(int Id)
        {
            if (!UtilityService.IsGroupAdmin(Id))
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            RepositoryBaseMongo groupCollection = new RepositoryBaseMongo("Group");
            var groupList = groupCollection.GetAll<Group>().Where(f => f.GroupId == Id).ToList();
            var group = new Group();
            // When no group matches, group stays a new Group instance and its _id is what Delete
            // receives.
            if (groupList.Count > 0)
                group = groupList[0];

            groupCollection.Delete<Group>(group._id);

            //delete its members
            RepositoryBaseMongo groupMemberCollection = new RepositoryBaseMongo("GroupMember");
            // Membership rows are deleted one by one after the group document.
            var groupMembers = groupMemberCollection.GetAll<GroupMember>().Where(x => x.GroupId == Id).ToList();
            foreach (var item in groupMembers)
            {
                groupMemberCollection.Delete(item);
            }

            // Redirects to this controller's Index, while the other actions return to the profile
            // page or the group page.
            return RedirectToAction("Index");

        }
    }
}
