/*
 * Checks the news pages against the fixed posts of seed.json and the feed API. Feed reads the feed
 * type and category from the page's data attributes and fetches api/FeedsComment with them.
 * SeededIds keeps only seeded ids, in the API's order, so posts added by other tests leave the
 * expected orders unchanged. Other tests cover view counts, comments made through the form and
 * through the API, likes, and the post counts on the sources and tags pages.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace MVCMongo.Tests;

public class NewsTests
{
    /// <summary>The posts of seed.json; posts other tests submit get higher ids and are left out of the comparisons.</summary>
    private static readonly int[] Seeded = Enumerable.Range(1, 12).ToArray();

    /// <summary>What the page's script lists: api/FeedsComment with the feed type and category the page names.</summary>
    private static JsonElement[] Feed(Browser browser, string page)
    {
        var list = Regex.Match(browser.Get(page), "data-feedtype=\"(\\d+)\" data-category=\"(\\d+)\"");
        // The page path is the failure message, so a page without the data attributes is named in
        // the report.
        Assert.True(list.Success, page);
        return JsonSerializer.Deserialize<JsonElement[]>(browser.Get($"/api/FeedsComment?feedtype={list.Groups[1]}&CategoryId={list.Groups[2]}"));
    }

    private static JsonElement FeedPost(Browser browser, string page, int id) =>
        Feed(browser, page).First(p => p.GetProperty("FeedPostId").GetInt32() == id);

    private static int[] SeededIds(JsonElement[] posts) =>
        posts.Select(p => p.GetProperty("FeedPostId").GetInt32()).Where(Seeded.Contains).ToArray();

    private static int Views(Browser browser, int id) =>
        int.Parse(Regex.Match(browser.Get("/Home/FeedComment/" + id), @"Views: (\d+)").Groups[1].Value);

    /// <summary>Fills the page's comment form as shown, with this description, and posts it.</summary>
    private static string SubmitComment(Browser browser, string page, string description)
    {
        // Takes the first form holding a Description field; Singleline lets .*? span the form's
        // lines.
        var form = Regex.Matches(page, "<form action=\"([^\"]*)\" method=\"post\">(.*?)</form>", RegexOptions.Singleline)
            .First(f => f.Value.Contains("name=\"Description\""));
        // Collects inputs whose attributes come in the order name, type, value, decodes their
        // values, and posts them with the given Description appended.
        var fields = Regex.Matches(form.Groups[2].Value, "name=\"(\\w+)\" type=\"\\w+\" value=\"([^\"]*)\"")
            .Select(m => (m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value)));
        return browser.PostPage(WebUtility.HtmlDecode(form.Groups[1].Value), fields.Append(("Description", description)).ToArray());
    }

    [Theory]
    [InlineData("/Home/Latest", new[] { 8, 7, 6, 5, 4, 3, 2, 1 })]
    [InlineData("/Home/Upcoming", new[] { 6, 4, 3 })]
    [InlineData("/Home/Stories", new[] { 11, 9 })]
    [InlineData("/Home/Website", new[] { 12, 10 })]
    [InlineData("World", new[] { 11, 9, 5, 1 })]
    public void EachFeedPageListsThePostsItsRuleSelectsNewestFirst(string page, int[] expected)
    {
        var browser = new Browser();
        if (!page.StartsWith("/"))
            page = WebUtility.HtmlDecode(Regex.Match(browser.Get("/"), "<a href=\"([^\"]*)\">" + page + "</a>").Groups[1].Value);
        Assert.Equal(expected, SeededIds(Feed(browser, page)));
    }

    [Fact]
    public void HotListsThePostsMostViewedFirst()
    {
        var browser = new Browser();
        // Each seeded post is read once, adding one view to each, so the counts compared are those
        // the Hot list then sees.
        var views = Seeded.ToDictionary(id => id, id => Views(browser, id));
        Assert.Equal(Seeded.OrderByDescending(id => views[id]), SeededIds(Feed(browser, "/Home/Hot")));
    }

    [Fact]
    public void FeedCommentCountsAViewAndAnUnknownIdIsNotFound()
    {
        var browser = new Browser();
        var views = Views(browser, 5);
        // The second read of post 5 shows one more view than the first.
        Assert.Equal(views + 1, Views(browser, 5));

        var posts = Feed(browser, "/Home/Hot").Length;
        // An unknown id gives 404 and adds no post to the Hot list, as the length check after it
        // shows.
        Assert.Equal(HttpStatusCode.NotFound, browser.Client.GetAsync("/Home/FeedComment/999999").Result.StatusCode);
        Assert.Equal(posts, Feed(browser, "/Home/Hot").Length);
    }

    [Fact]
    public void ACommentWrittenOnFeedCommentShowsThereAndAReplyNestsUnderIt()
    {
        var browser = new Browser();
        browser.Register("Grace", "Hopper");
        var comment = "Comment " + Guid.NewGuid();
        var page = SubmitComment(browser, browser.Get("/Home/FeedComment/4"), comment);
        Assert.Contains("Grace Hopper: " + comment, page);

        // The Reply link is the first link after the comment text, with no tag between them.
        var reply = Regex.Match(page, Regex.Escape(comment) + "[^<]*<a href=\"([^\"]*)\">Reply</a>").Groups[1].Value;
        page = SubmitComment(browser, browser.Get(WebUtility.HtmlDecode(reply)), "Reply to " + comment);
        // The tempered pattern ((?!</li>).)* reaches a nested <ul> without leaving the comment's
        // list item, then finds the reply without closing that <ul>, so the reply must be nested
        // under the comment.
        Assert.Matches(new Regex(Regex.Escape(comment) + "((?!</li>).)*<ul>((?!</ul>).)*Grace Hopper: Reply to " + Regex.Escape(comment),
            RegexOptions.Singleline), page);
    }

    [Fact]
    public void ACommentPostedToTheApiComesBackCreatedWithItsLocationAndShowsInTheFeed()
    {
        var browser = new Browser();
        browser.Register("Alan", "Turing");
        var text = "Api comment " + Guid.NewGuid();
        var response = browser.Client.PostAsync("/api/FeedsComment",
            new StringContent($"{{\"FeedId\":2,\"Description\":\"{text}\"}}", Encoding.UTF8, "application/json")).Result;

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var comment = JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
        // The Location header must be the site address plus /api/FeedsComment/ and the returned
        // CommentId.
        Assert.Equal(Browser.Site + "/api/FeedsComment/" + comment.GetProperty("CommentId"), response.Headers.Location.ToString());
        Assert.Equal("Alan Turing", comment.GetProperty("CommentedBy").GetString());
        // The new comment is expected as the last element of the post's comments array.
        var latest = FeedPost(browser, "/Home/Latest", 2).GetProperty("comments").EnumerateArray().Last();
        Assert.Equal(text, latest.GetProperty("Description").GetString());
    }

    [Fact]
    public void LikeRaisesTheCountAndTurnsToUnlikeUnlikeLowersItAndAnAnonymousLikeAnswersFalse()
    {
        var browser = new Browser();
        browser.Register();
        // LikeCount is text such as "3 people liked this."; its first word is the count.
        var likes = int.Parse(FeedPost(browser, "/Home/Hot", 3).GetProperty("LikeCount").GetString().Split(' ')[0]);

        Assert.Equal($"{{\"data1\":\"{likes + 1} people liked this.\",\"data2\":\"Unlike\"}}", browser.Get("/Home/FeedLike?feedId=3"));
        // A second like of the same user counts once.
        Assert.Equal($"{{\"data1\":\"{likes + 1} people liked this.\",\"data2\":\"Unlike\"}}", browser.Get("/Home/FeedLike?feedId=3"));
        Assert.Equal("Unlike", FeedPost(browser, "/Home/Hot", 3).GetProperty("Like").GetString());
        Assert.Equal($"{{\"data1\":\"{likes} people liked this.\",\"data2\":\"Like\"}}", browser.Get("/Home/FeedUnlike?feedId=3"));
        Assert.Equal("Like", FeedPost(browser, "/Home/Hot", 3).GetProperty("Like").GetString());

        // A visitor who is not logged in gets data1 "false" and no count.
        Assert.Equal("{\"data1\":\"false\"}", new Browser().Get("/Home/FeedLike?feedId=3"));
    }

    [Fact]
    public void SourcesAndTagsShowHowManyPostsEachHas()
    {
        var browser = new Browser();
        var sources = browser.Get("/Home/Sources");
        // These counts come from the seed data and are not changed by other tests.
        Assert.Contains("Daily Courier</a> (3)", sources);
        Assert.Contains("Tech Wire</a> (2)", sources);
        // The world tag's count must equal the number of posts the category 1 page lists.
        Assert.Contains($">world</a> ({Feed(browser, "/Home/Category/1").Length})", browser.Get("/Home/Tags"));
    }
}
