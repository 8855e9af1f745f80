/*
 * Exercises albums, photo uploads, groups, companies and project pages of the running site through
 * Browser. Upload sends a file to the temporary upload endpoint and reads the temporary name back
 * out of the returned HTML; album posts then send those names back. Friends builds two befriended
 * users with Browser.Pair and Befriend, and CreateGroup posts a group and finds its id on the
 * group list by name. Names carry random Tag() suffixes so that lookups by name find this test's
 * item, and each owner action is checked against a 403 for another user.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace MVCMongo.Tests;

public class AlbumGroupTests
{
    /// <summary>
    /// Eight hex characters of a new GUID, so names a test creates differ from those of other tests
    /// and runs.
    /// </summary>
    static string Tag() => Guid.NewGuid().ToString("N")[..8];

    /// <summary>Uploads one file (its content is its name) as the album page does; the temp file name, or null if skipped.</summary>
    static string Upload(Browser b, string file)
    {
        // The file's bytes are its own name in ASCII, so a later GET of the stored file can be
        // compared with the name: a.jpg reads back as "a.jpg".
        var form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.ASCII.GetBytes(file)), "attachments", file } };
        var reply = JsonDocument.Parse(b.Client.PostAsync("/Album/UploadImages", form).Result.Content.ReadAsStringAsync().Result).RootElement;
        // An empty FileName in the JSON reply means the file was not taken, as with c.txt below,
        // and gives null. Otherwise the temporary name is the value of the hidden picture input in
        // FileHtml, which the album form posts back.
        return reply.GetProperty("FileName").GetString() == "" ? null
            : Regex.Match(reply.GetProperty("FileHtml").GetString(), "name=\"picture\" value=\"([^\"]+)\"").Groups[1].Value;
    }

    static HttpStatusCode Status(Browser b, string path) => b.Client.GetAsync(path).Result.StatusCode;

    static HttpResponseMessage GroupPost(Browser b, int groupId, string message) =>
        b.Client.PostAsJsonAsync("/api/GroupWallPost", new { Post = new { GroupId = groupId, Message = message } }).Result;

    /// <summary>Two users who are friends: A asked, B accepted.</summary>
    static (Browser A, string AName, Browser B, string BId, string BName) Friends()
    {
        var (a, b, tag) = Browser.Pair();
        var bId = Browser.Befriend(a, b, tag, "c");
        // Befriend answers the request through the link of type "c"; the display names follow
        // Pair's pattern, Ada A{tag} and Bob B{tag}.
        return (a, "Ada A" + tag, b, bId.ToString(), "Bob B" + tag);
    }

    static string CreateGroup(Browser a, string name, params (string, string)[] members)
    {
        // The collection expression spreads members after the name and type, so each ("member",
        // id) pair becomes one more form field of the same name.
        a.Post("/Group/CreateGroup", [("GroupName", name), ("Type", "open"), .. members]);
        // The id is read from the link whose text is exactly the group name, which is why callers
        // pass a name made unique with Tag().
        return Regex.Match(a.Get("/Group"), $"groupId=(\\d+)\">{name}<").Groups[1].Value;
    }

    /// <summary>The group page's member count and member list, as text.</summary>
    static string Members(Browser a, string groupId)
    {
        var page = a.Get("/Group/Group?groupId=" + groupId);
        var i = page.IndexOf("Members: ");
        // Slices from "Members: " to the first </ul> after it and strips the tags, leaving the
        // count and names as text; a page without "Members: " makes the slice throw.
        return Browser.Text(page[i..page.IndexOf("</ul>", i)]);
    }

    [Fact]
    public void AnAlbumSavedWithUploadedPhotosShowsThemAndLosesADeletedOne()
    {
        var b = new Browser();
        b.Register();
        // Files are uploaded before the album exists; they wait in the temporary folder until
        // AlbumAdd saves them.
        string jpg = Upload(b, "a.jpg"), png = Upload(b, "b.png"), name = "Album " + Tag();
        Assert.Null(Upload(b, "c.txt"));

        // Both temporary names go as repeated picture fields. With AlbumId 0 the reply lists a new
        // album, whose id is read from its link.
        var page = b.PostPage("/Album/AlbumAdd", ("AlbumId", "0"), ("Name", name), ("picture", jpg), ("picture", png));
        var id = Regex.Match(page, $"AlbumDetails/(\\d+)\">{name}<").Groups[1].Value;
        var dir = $"/Content/UserProfile/UserUploadedPic/Albums/{id}/";
        Assert.Contains($"src=\"{dir}{png}\"", page);
        Assert.Equal("a.jpg", b.Get(dir + jpg));
        Assert.Equal("b.png", b.Get(dir + png));
        // After the save the temporary copy is no longer served, while the album folder serves
        // both files.
        Assert.Equal(HttpStatusCode.NotFound, Status(b, "/Content/AlbumImageTemp/" + jpg));
        Assert.Contains($"/Album/AlbumDetails/{id}\">added a new Photo</a>", b.Get("/Profile/Index"));

        page = b.Get(Regex.Match(page, "/Album/AlbumDetails/\\d+").Value);
        Assert.Contains(name, page);
        Assert.Contains(dir + jpg, page);
        Assert.Contains(dir + png, page);
        // HtmlDecode turns &amp; in the link's query into &, so the path can be requested as it
        // stands.
        var delete = WebUtility.HtmlDecode(Regex.Match(page, "/Album/PhotoDelete[^\"]+").Value);
        // Only the album's owner deletes its photos.
        var other = new Browser();
        other.Register();
        // Another user's delete gets 403, and the next line checks that the photo is still there.
        Assert.Equal(HttpStatusCode.Forbidden, Status(other, delete));
        Assert.Contains(dir + jpg, b.Get("/Album/AlbumDetails/" + id));
        page = b.Get(delete);
        Assert.Contains(name, page);
        Assert.DoesNotContain(jpg, page);
        Assert.Contains(dir + png, page);
    }

    [Fact]
    public void DeleteImageTempRemovesAnUploadButRefusesAFileNameWithAPath()
    {
        var b = new Browser();
        b.Register();
        var jpg = Upload(b, "d.jpg");
        // A name holding a path back into the same folder is refused, with a backslash or a slash
        // (%5C, %2F), and the reply is the JSON string "false"; the file is still served
        // afterwards.
        Assert.Equal("\"false\"", b.Get("/Album/DeleteImageTemp?image=..%5CAlbumImageTemp%5C" + jpg));
        Assert.Equal("\"false\"", b.Get("/Album/DeleteImageTemp?image=..%2FAlbumImageTemp%2F" + jpg));
        Assert.Equal(HttpStatusCode.OK, Status(b, "/Content/AlbumImageTemp/" + jpg));
        Assert.Equal("\"true\"", b.Get("/Album/DeleteImageTemp?image=" + jpg));
        Assert.Equal(HttpStatusCode.NotFound, Status(b, "/Content/AlbumImageTemp/" + jpg));
    }

    [Fact]
    public void AnAlbumSavedWithNoPhotoIsRenamedByItsOwnersAlbumEditOnly()
    {
        var b = new Browser();
        b.Register();
        string name = "Album " + Tag(), renamed = "Renamed " + Tag();
        var page = b.PostPage("/Album/AlbumAdd", ("AlbumId", "0"), ("Name", name));
        var id = Regex.Match(page, $"AlbumDetails/(\\d+)\">{name}<").Groups[1].Value;
        Assert.Contains($"value=\"{name}\"", b.Get("/Album/AlbumEdit/" + id));
        var other = new Browser();
        other.Register();
        // Another user's rename gets 403, and the album list still shows the old name.
        Assert.Equal(HttpStatusCode.Forbidden, other.Post("/Album/AlbumEdit/" + id, ("AlbumId", id), ("Name", renamed)).StatusCode);
        Assert.Contains($"AlbumDetails/{id}\">{name}<", b.Get("/Album/Album"));

        page = b.PostPage("/Album/AlbumEdit/" + id, ("AlbumId", id), ("Name", renamed));
        Assert.Contains($"AlbumDetails/{id}\">{renamed}<", page);
        Assert.DoesNotContain(name, page);
    }

    [Fact]
    public void AGroupCreatedWithAFriendListsBothAndShowsItsPosts()
    {
        var (a, aName, b, bId, bName) = Friends();
        var name = "Group " + Tag();
        var id = CreateGroup(a, name, ("member", bId));
        Assert.Contains(name, b.Get("/Group"));
        var members = Members(a, id);
        Assert.Contains(aName, members);
        Assert.Contains(bName, members);

        var message = "Hello " + Tag();
        Assert.Equal(HttpStatusCode.Created, GroupPost(b, int.Parse(id), message).StatusCode);
        Assert.Contains($"{bName}: {message}", Browser.Text(a.Get("/Group/Group?groupId=" + id)));

        // A chat cookie the server no longer knows sends the browser back to the same group.
        var email = new Browser().Register();
        // This client neither follows redirects nor keeps cookies, so the Location of the first
        // response can be read and the cookies set by hand.
        var raw = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { BaseAddress = new Uri(Browser.Site) };
        var login = raw.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string> { ["UserName"] = email, ["Password"] = "secret1" })).Result;
        var request = new HttpRequestMessage(HttpMethod.Get, "/Group/Group?groupId=" + id);
        // Only the name=value part before the first ';' of each Set-Cookie from the login is
        // replayed, because a Cookie header carries no attributes.
        request.Headers.Add("Cookie", string.Join("; ", login.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0])) + "; chatjs-user=100000");
        // Location is null when the answer is not a redirect, and then the comparison fails.
        Assert.Equal("/Group/Group?groupId=" + id, raw.SendAsync(request).Result.Headers.Location?.OriginalString);
    }

    [Fact]
    public void GroupMembersAreAddedLeaveAndAreEditedAndADeleteEndsOnTheGroupList()
    {
        var (a, _, b, bId, bName) = Friends();
        var id = CreateGroup(a, "Group " + Tag());
        // A friend who is not yet a member is offered as an option on the group page.
        Assert.Contains($"<option value=\"{bId}\">{bName}</option>", a.Get("/Group/Group?groupId=" + id));
        a.Post("/Group/AddGroupMember", ("GroupId", id), ("member", bId));
        Assert.Contains(bName, Members(a, id));

        // B leaves the group through the member's own RemoveGroup link.
        b.Get("/Group/RemoveGroup?groupId=" + id);
        Assert.DoesNotContain(bName, Members(a, id));

        var renamed = "Renamed " + Tag();
        // Only the admin edits or deletes the group.
        Assert.Equal(HttpStatusCode.Forbidden, b.Post("/Group/EditGroup/" + id, ("GroupId", id), ("GroupName", renamed), ("Type", "close")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, Status(b, "/Group/GroupDelete/" + id));
        // The edit form lists B as an unchecked box after B left; after the edit below posts B
        // again, the box is checked.
        Assert.Contains($"value=\"{bId}\" />", a.Get("/Group/EditGroup/" + id));
        var page = a.PostPage("/Group/EditGroup/" + id, ("GroupId", id), ("GroupName", renamed), ("Type", "close"), ("member", bId));
        Assert.Contains($"<h1>{renamed}</h1>", page);
        // Two members here are the admin A and B, added back by the edit.
        Assert.Contains("Type: close. Members: 2", page);
        Assert.Contains(bName, Members(a, id));
        Assert.Contains($"value=\"{bId}\" checked=\"checked\"", a.Get("/Group/EditGroup/" + id));

        var deleted = a.Client.GetAsync("/Group/GroupDelete/" + id).Result;
        // The delete redirects, and the request ends on the group list.
        Assert.Equal("/Group", deleted.RequestMessage.RequestUri.AbsolutePath);
        Assert.DoesNotContain(renamed, deleted.Content.ReadAsStringAsync().Result);
        // The deleted group's members go with it: the next group, which takes its id, has only its admin.
        Assert.DoesNotContain(bName, Members(a, CreateGroup(a, "Group " + Tag())));
    }

    [Fact]
    public void ACompanyAddedShowsInTheListAndInTheNextChoices()
    {
        var b = new Browser();
        var name = "Company " + Tag();
        // An empty category fails validation: the form comes back with the name kept and the
        // required-field message.
        var form = b.PostPage("/Company/CompanyAdd", ("CompanyName", name), ("ProductServiceCategoryId", ""));
        Assert.Contains($"value=\"{name}\"", form);
        Assert.Contains("<li>The ProductServiceCategoryId field is required.</li>", form);
        // With category "0" the company is accepted and listed, and it then appears among the
        // choices of the next CompanyAdd form.
        Assert.Contains($"<li>{name}</li>", b.PostPage("/Company/CompanyAdd", ("CompanyName", name), ("ProductServiceCategoryId", "0")));
        Assert.Matches($"<option value=\"\\d+\">{name}</option>", b.Get("/Company/CompanyAdd"));
    }

    [Fact]
    public void TheProjectPagesLinkToEachOther()
    {
        var b = new Browser();
        Assert.Contains("href=\"/Project/AddProject\"", b.Get("/Project"));
        Assert.Contains("href=\"/Project\"", b.Get("/Project/AddProject"));
    }
}
