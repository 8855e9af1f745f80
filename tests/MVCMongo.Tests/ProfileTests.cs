/*
 * Exercises the profile area of the running site over HTTP, with each test driving one or more
 * Browser sessions that register fresh users, post forms, JSON or multipart bodies, and then read
 * pages back. Random tags from Tag keep each test's messages, names and usernames apart from data
 * other tests leave in the same store, so assertions look for the tag rather than counting whole
 * pages. The helpers block on .Result, so each request finishes before the next step runs. The
 * friend and search tests rely on Browser.Pair users whose names the assertions expect to be "Ada
 * A" and "Bob B" followed by the tag.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace MVCMongo.Tests;

public class ProfileTests
{
    /// <summary>
    /// Ten hex characters of a fresh GUID, e.g. "3f2a9c01b7", which is short enough to put inside
    /// names and still unlikely to repeat.
    /// </summary>
    static string Tag() => Guid.NewGuid().ToString("N")[..10];

    /// <summary>The text of a profile page after its side panel.</summary>
    static string Main(string page) => Browser.Text(page[page.IndexOf("</div>")..]);

    static HttpResponseMessage PostJson(Browser b, string path, object body) => b.Client.PostAsync(path, JsonContent.Create(body)).Result;

    /// <summary>
    /// Source becomes "share this" only when a shared-page detail is passed, so a plain post and a
    /// share differ in just these two fields; callers read "postId" from the parsed response.
    /// </summary>
    static JsonNode WallPost(Browser b, string message, object detail = null) =>
        JsonNode.Parse(PostJson(b, "/api/WallPost", new { Post = new { Message = message }, Source = detail == null ? "" : "share this", FeedSourceDetail = detail })
            .Content.ReadAsStringAsync().Result);

    static HttpResponseMessage PostMultipart(Browser b, string path, byte[] file, string fileName, params (string Name, string Value)[] fields)
    {
        // Text fields are added before the part named "file". An empty byte array still sends a
        // file part, which lets profile edits run without real picture data.
        var content = new MultipartFormDataContent();
        foreach (var f in fields)
            content.Add(new StringContent(f.Value), f.Name);
        content.Add(new ByteArrayContent(file), "file", fileName);
        return b.Client.PostAsync(path, content).Result;
    }

    [Fact]
    public void AStatusAndAWallPostShowOnTheWall()
    {
        var b = new Browser();
        b.Register();
        var tag = Tag();
        b.Post("/Profile/StatusPost", ("post", "status " + tag));
        // The wall post API is expected to answer 201 Created, not 200.
        Assert.Equal(HttpStatusCode.Created, PostJson(b, "/api/WallPost", new { Post = new { Message = "wall " + tag } }).StatusCode);
        var page = Browser.Text(b.Get("/Profile/Index"));
        Assert.Contains("status " + tag, page);
        Assert.Contains("wall " + tag, page);
    }

    [Fact]
    public void AWallPostSharingALocalPageCarriesItsTitleAndBody()
    {
        // The handler ignores the path and returns the same HTML, so any URL under site yields
        // this title and body.
        var site = Browser.Serve(_ => Encoding.UTF8.GetBytes("<html><head><title>Shared page title</title></head><body><p>Shared page body.</p></body></html>"));
        var b = new Browser();
        b.Register();
        // The apostrophe in the URL checks escaping: the Body link is expected to carry it as
        // &#39; inside the href.
        var data = JsonNode.Parse(b.PostPage("/Profile/StreamData", ("url", site + "wiki/Ender's_Game")));
        Assert.Equal("Shared page title", (string)data["Title"]);
        Assert.Contains($"<a href='{site}wiki/Ender&#39;s_Game' target='blank'>", (string)data["Body"]);
        Assert.Contains("Shared page body.", (string)data["StreamData"]);

        var tag = Tag();
        WallPost(b, "look " + tag, new { Title = (string)data["Title"], Body = (string)data["Body"] });
        var page = Browser.Text(b.Get("/Profile/Index"));
        // The \s+ gaps allow any whitespace between message, shared title and shared body, but the
        // three must appear in that order.
        Assert.Matches($"look {tag}\\s+Shared page title\\s+Shared page body.", page);
    }

    [Fact]
    public void ACommentComesBack201AndShowsUnderItsPost()
    {
        var b = new Browser();
        // A known first and last name makes the author name on the comment predictable.
        b.Register("Carla", "Commenter");
        var tag = Tag();
        var post = WallPost(b, "post " + tag);
        var response = PostJson(b, "/api/Comment", new { PostId = (int)post["postId"], Message = "comment " + tag });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.Equal("Carla Commenter", (string)JsonNode.Parse(response.Content.ReadAsStringAsync().Result)["name"]);
        // The comment must follow its own post on the wall, shown as "name: message".
        Assert.Matches($"post {tag}\\s+Carla Commenter: comment {tag}", Browser.Text(b.Get("/Profile/Index")));
    }

    [Fact]
    public void AnAcceptedFriendRequestMakesBothFriends()
    {
        var (a, b, tag) = Browser.Pair();
        WallPost(a, "from a " + tag);
        WallPost(b, "from b " + tag);
        // B's about text is set now so it can be found later on B's profile as A sees it.
        b.Post("/Profile/UserProfileAboutUs", ("UserDetails.AboutYout", "about b " + tag));

        // The "c" answer is the one this accepted-request test uses; the returned id is B's user
        // id and is used by the profile and search checks below.
        var bId = Browser.Befriend(a, b, tag, "c");
        var wall = Browser.Text(a.Get("/Profile/Index"));
        // Only the text after the "Friends in the chat room" heading is searched, so B must be in
        // that list and not just anywhere on the wall; a missing heading gives IndexOf -1, and the
        // range then throws.
        Assert.Contains("Bob B" + tag, wall[wall.IndexOf("Friends in the chat room")..]);
        Assert.Contains("Bob B" + tag, Main(a.Get("/Profile/FriendListAll")));
        Assert.Contains("Ada A" + tag, Main(b.Get("/Profile/FriendListAll")));
        // FriendPost is kept as HTML first to check that post images point under the user picture
        // folder, and is then turned into text for the message checks.
        var friendPosts = b.Get("/Profile/FriendPost");
        Assert.Contains("<img src=\"/content/UserProfile/User/", friendPosts);
        wall = Browser.Text(a.Get("/Profile/Index"));
        Assert.Contains("Bob B" + tag, wall[wall.IndexOf("Friends in the chat room")..]);
        friendPosts = Browser.Text(friendPosts);
        Assert.Contains("from a " + tag, friendPosts);
        // B's friend-post page shows A's post but leaves out B's own post.
        Assert.DoesNotContain("from b " + tag, friendPosts);
        var profile = Main(a.Get("/Profile/UserFriendProfile?friendId=" + bId));
        Assert.Contains("about b " + tag, profile);
        Assert.Contains("Ada A" + tag, profile);

        // Friends are left out of each other's search, not out of everyone's.
        Assert.DoesNotContain("FriendRequest/" + bId, a.Get("/Profile/Search?search=B" + tag));
        // C is a third user who is not B's friend, so C must still get a request link for B in
        // search and invites while A does not.
        var c = new Browser();
        c.Register();
        Assert.Equal(bId, c.FindUserId("B" + tag));
        Assert.Contains("FriendRequest/" + bId, c.Get("/Profile/FriendInvite"));
        Assert.DoesNotContain("FriendRequest/" + bId, a.Get("/Profile/FriendInvite"));
    }

    [Fact]
    public void ADeclinedFriendRequestMakesNoFriends()
    {
        var (a, b, tag) = Browser.Pair();
        // The "n" answer is the one this declined-request test uses.
        Browser.Befriend(a, b, tag, "n");
        Assert.DoesNotContain("Bob B" + tag, a.Get("/Profile/FriendListAll"));
        Assert.DoesNotContain("Ada A" + tag, b.Get("/Profile/FriendListAll"));
    }

    [Fact]
    public void OnlyItsReceiverAnswersAFriendRequest()
    {
        var (a, b, tag) = Browser.Pair();
        // Visiting FriendRequest with B's id sends A's request to B.
        a.Get("/Profile/FriendRequest/" + a.FindUserId("B" + tag));
        // The request id is read from the NotificationOff link that the request puts on B's wall.
        var requestId = Regex.Match(b.Get("/Profile/Index"), @"NotificationOff\?friendRId=(\d+)").Groups[1].Value;
        var c = new Browser();
        c.Register();
        // C tries to accept a request that was addressed to B. Afterwards C must have no new
        // friend, and B must still see the one pending request.
        c.Get($"/Profile/NotificationOff?friendRId={requestId}&type=c");
        Assert.DoesNotContain("Ada A" + tag, c.Get("/Profile/FriendListAll"));
        Assert.Contains("Friend requests (1)", b.Get("/Profile/Index"));
    }

    [Fact]
    public void SearchFindsAUserByPartOfANameAndLeavesOutOneself()
    {
        var (a, b, tag) = Browser.Pair();
        // Dropping the first tag character searches by part of a name. Both users' names contain
        // it, so a single FriendRequest link proves A is left out of A's own results.
        var page = a.Get("/Profile/Search?search=" + tag[1..]);
        Assert.Single(Regex.Matches(page, @"FriendRequest/\d+"));
        Assert.Contains("Bob B" + tag, page);
        // A search with no term still lists B.
        Assert.Contains("Bob B" + tag, a.Get("/Profile/Search"));
    }

    [Fact]
    public void EachProfileEditFormSavesWhatTheEditPageShows()
    {
        var b = new Browser();
        b.Register();
        var tag = Tag();
        // Birth date goes in as three separate fields. The page is expected to echo the month and
        // day as input values and the year as a selected option.
        PostMultipart(b, "/Profile/UserProfileEdit", [], "pic.png", ("Users.FirstName", "First" + tag), ("Users.LastName", "Last" + tag),
            ("Users.BhUsername", "bh" + tag), ("Users.Gender", "female"), ("dob_month", "5"), ("dob_day", "17"), ("dob_year", "1990"));
        b.Post("/Profile/UserProfileContact", ("UserDetails.MobileNo", "555" + tag), ("UserDetails.Country", "Norway"),
            ("UserDetails.City", "Bergen"), ("UserDetails.Religion", "none"));
        b.Post("/Profile/UserProfileAboutUs", ("UserDetails.AboutYout", "about " + tag));
        b.Post("/Profile/UserProfileFav", ("UserDetails.FavQuotation", "quote " + tag));
        // The lookup ids 2, 4 and 3 are expected to come back selected as Blue, pets and Daily on
        // the edit page.
        b.Post("/Profile/UserProfilePersonalDetail", ("UserDetails.EyeColorId", "2"), ("UserDetails.LivingId", "4"),
            ("UserDetails.SmokingHabitId", "3"), ("UserDetails.Language", "lang " + tag));
        b.Post("/Profile/UserProfileAcademyInfo", ("ScName", "school " + tag), ("ScDegreeId", "3"), ("ScStartDate", "2001"), ("ScEndDate", "2005"));
        b.Post("/Profile/UserProfileSkillInfo", ("Title", "skill " + tag), ("Description", "skill text"));
        // The three-byte ".png" portfolio file is stored under a new [\w-]+ name that keeps its
        // extension, and it is fetched back below.
        PostMultipart(b, "/Profile/UserProfilePortfolioInfo", [1, 2, 3], "pic.png", ("Title", "work " + tag), ("Description", "work text"));
        b.Post("/Profile/UserProfileCompanyInfo", ("CompanyName", "company " + tag), ("CompanyStartDate", "2006"), ("CompanyEndDate", "2010"));

        var page = b.Get("/Profile/UserProfileEdit");
        foreach (var value in new[] { "First" + tag, "Last" + tag, "bh" + tag, "female", "555" + tag, "Bergen", "lang " + tag })
            Assert.Contains($"value=\"{value}\"", page);
        Assert.Contains("name=\"dob_month\" value=\"5\"", page);
        Assert.Contains("name=\"dob_day\" value=\"17\"", page);
        Assert.Contains("<option selected=\"selected\">1990</option>", page);
        Assert.Contains("<option selected=\"selected\" value=\"2\">Blue</option>", page);
        Assert.Contains("<option selected=\"selected\" value=\"4\">pets</option>", page);
        Assert.Contains("<option selected=\"selected\" value=\"3\">Daily</option>", page);
        var text = Browser.Text(page);
        foreach (var value in new[] { "about " + tag, "quote " + tag, $"school {tag}, , 2001-2005", "skill " + tag + ": skill text",
            "work " + tag + ": work text", $"company {tag}, , 2006-2010" })
            Assert.Contains(value, text);
        var image = Regex.Match(page, @"/Content/UserProfile/UserPortfolio/[\w-]+\.png").Value;
        Assert.Equal(HttpStatusCode.OK, b.Client.GetAsync(image).Result.StatusCode);

        // UserAcademyEdit returns a JSON string holding HTML, so GetValue<string> unwraps it
        // before the markup is searched.
        var academy = JsonNode.Parse(b.Get(Regex.Match(page, @"/Profile/UserAcademyEdit/\d+").Value)).GetValue<string>();
        Assert.Contains($"value=\"school {tag}\"", academy);
        Assert.Contains("<option selected=\"selected\" value=\"3\">Master</option>", academy);
        var skillId = Regex.Match(page, @"/Profile/UserSkillEdit/(\d+)").Groups[1].Value;
        // Sending UserSkillId with the form updates that skill in place; the old title must then
        // be gone from the edit page.
        b.Post("/Profile/UserProfileSkillInfo", ("UserSkillId", skillId), ("Title", "better " + tag), ("Description", "skill text"));
        Assert.Contains($"value=\"better {tag}\"", JsonNode.Parse(b.Get("/Profile/UserSkillEdit/" + skillId)).GetValue<string>());
        Assert.DoesNotContain("skill " + tag, b.Get("/Profile/UserProfileEdit"));
    }

    [Fact]
    public void EachUploadedPictureKeepsANameOfItsOwnAndOnlyImagesAreKept()
    {
        var (a, b, tag) = Browser.Pair();
        // Both users upload the same file name with different one-byte contents.
        foreach (var (user, picture) in new[] { (a, new byte[] { 1 }), (b, new byte[] { 2 }) })
            PostMultipart(user, "/Profile/UserProfileEdit", picture, "pic.png", ("Users.FirstName", "F"), ("Users.LastName", "L" + tag),
                ("dob_month", "1"), ("dob_day", "2"), ("dob_year", "1980"));
        var image = Regex.Match(a.Get("/Profile/UserProfileEdit"), @"/Content/UserProfile/User/[\w.-]+").Value;
        // A's picture must still hold A's byte, so B's upload under the same name kept a file of
        // its own.
        Assert.Equal([1], a.Client.GetByteArrayAsync(image).Result);
        PostMultipart(a, "/Profile/UserProfilePortfolioInfo", [1], "work.txt", ("Title", "work " + tag), ("Description", "text"));
        // A ".txt" upload must not turn up as a portfolio file.
        Assert.DoesNotMatch(@"UserPortfolio/[\w-]+\.txt", a.Get("/Profile/UserProfileEdit"));
    }

    [Fact]
    public void CheckBhUserNameTellsATakenNameFromAFreeOne()
    {
        var (a, b, tag) = Browser.Pair();
        PostMultipart(a, "/Profile/UserProfileEdit", [], "pic.png", ("Users.FirstName", "A"), ("Users.LastName", "B"), ("Users.BhUsername", "bh" + tag),
            ("dob_month", "1"), ("dob_day", "2"), ("dob_year", "1980"));
        // The answer is the JSON string "true" only when another user holds the name; a free name,
        // or one's own name, gives something else.
        Assert.Equal("\"true\"", b.Get("/Profile/CheckBhUserName?BhUsername=bh" + tag));
        Assert.NotEqual("\"true\"", b.Get("/Profile/CheckBhUserName?BhUsername=free" + tag));
        Assert.NotEqual("\"true\"", a.Get("/Profile/CheckBhUserName?BhUsername=bh" + tag));
    }

    [Fact]
    public void FeedWithoutCategoriesRedirectsToAccountSettingAndWithThemListsOnlyTheirPosts()
    {
        var b = new Browser();
        b.Register();
        // RequestUri of the final response shows where redirects ended, so a user with no chosen
        // categories lands on AccountSetting.
        Assert.Equal("/Profile/AccountSetting", b.Client.GetAsync("/Profile/Feed").Result.RequestMessage.RequestUri.AbsolutePath);
        // With category 4 chosen, Feed is expected to show the comet headline and not the bridge
        // one.
        Assert.Contains("value=\"4\" checked=\"checked\"", b.PostPage("/Profile/AccountSetting", ("category", "4")));
        var feed = b.Get("/Profile/Feed");
        Assert.Contains("Comet seen without a telescope", feed);
        Assert.DoesNotContain("Harbour city opens new bridge", feed);

        // Posting only category 1 replaces the earlier choice, so 4 is no longer checked and the
        // comet headline leaves the feed.
        Assert.DoesNotContain("value=\"4\" checked=\"checked\"", b.PostPage("/Profile/AccountSetting", ("category", "1")));
        Assert.DoesNotContain("Comet seen without a telescope", b.Get("/Profile/Feed"));
    }

    [Fact]
    public void MyUrlAndMyStoriesListTheUsersOwnSubmissions()
    {
        var (a, b, tag) = Browser.Pair();
        // SubmitUrlPost items must show on MyUrl and GetSubmitUrlPost items on MyStories, each
        // page listing only the current user's own items.
        a.Post("/Submit/SubmitUrlPost", ("Title", "story " + tag), ("CategoryId", "1"));
        a.Post("/Submit/GetSubmitUrlPost", ("Title", "site " + tag), ("CategoryId", "2"));
        b.Post("/Submit/SubmitUrlPost", ("Title", "other " + tag), ("CategoryId", "1"));
        var myUrl = a.Get("/Profile/MyUrl");
        var myStories = a.Get("/Profile/MyStories");
        Assert.Contains("story " + tag, myUrl);
        Assert.DoesNotContain("site " + tag, myUrl);
        Assert.DoesNotContain("other " + tag, myUrl);
        Assert.Contains("site " + tag, myStories);
        Assert.DoesNotContain("story " + tag, myStories);
    }
}
