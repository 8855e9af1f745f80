/*
 * Drives the submit flow end to end: each test registers a user, serves a throwaway page with a
 * unique title from a local host, has the site read that page, then posts the resulting form back
 * as a browser would. Submit takes the form action and hidden inputs from the returned page, so
 * the server's prefilled values go back with the test's fields and two fixed tags. Saved items are
 * then checked on the result page, in the FeedsComment API and as files under Content/FeedImages.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace MVCMongo.Tests;

public class SubmitTests
{
    /// <summary>
    /// These bytes are served for every .jpg path; the story test compares the saved feed image
    /// with them byte for byte.
    /// </summary>
    static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };

    /// <summary>Serves a page with a title, a description and an image at a relative address on a free port of the page host;
    /// returns its root URL.</summary>
    static string Serve(string title)
    {
        var html = Encoding.UTF8.GetBytes($"<html><head><title>{title}</title><meta name=\"description\" content=\"About {title}\">" +
            "</head><body><img src=\"/images/photo.jpg\" alt=\"\"></body></html>");
        // The page's relative /images/photo.jpg resolves against this same host, where any path
        // ending in .jpg gets the image and every other path gets the page.
        return Browser.Serve(path => path.EndsWith(".jpg") ? Jpeg : html);
    }

    /// <summary>Posts a page's form as a browser would: its hidden fields, the given fields, and the tags.</summary>
    static string Submit(Browser browser, string page, params (string, string)[] fields)
    {
        // Its action decides which endpoint receives the post, so the test follows whatever the
        // page asks for.
        var action = Regex.Match(page, "<form action=\"([^\"]+)\" method=\"post\"").Groups[1].Value;
        // Hidden values are HTML-decoded because they sit in attributes; sending them undecoded
        // would post entities such as &amp;.
        var hidden = Regex.Matches(page, "name=\"(\\w+)\" type=\"hidden\" value=\"([^\"]*)\"")
            .Select(m => (m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value)));
        // "Tag" is sent twice so the server gets two values, which the result page is expected to
        // show as "Tags: local, science".
        return browser.PostPage(action, hidden.Concat(fields).Concat(new[] { ("Tag", "local"), ("Tag", "science") }).ToArray());
    }

    /// <summary>A fresh logged-in user, a unique page title and the root URL of the page serving it.</summary>
    static (Browser, string, string) Begin(string kind)
    {
        var browser = new Browser();
        browser.Register();
        // The title contains a space, and the saved image name replaces it with a hyphen.
        var title = kind + " " + Guid.NewGuid().ToString("N")[..8];
        return (browser, title, Serve(title));
    }

    static string Feeds(Browser browser, int feedtype, int category = 0) =>
        browser.Get($"/api/FeedsComment?feedtype={feedtype}&CategoryId={category}");

    [Fact]
    public void AStoryFromAPageIsSavedWithItsImageCategoryAndTags()
    {
        var (browser, title, site) = Begin("Story");
        Assert.Contains("action=\"/Submit/GetUrlDetail\"", browser.Get("/Submit"));

        var page = browser.Get("/Submit/GetUrlDetail?url=" + Uri.EscapeDataString(site + "news"));
        Assert.Contains("About " + title, page);
        Assert.Contains($"src=\"{site}images/photo.jpg\"", page);
        Assert.Contains("<option value=\"3\">Sports</option>", page);
        page = Submit(browser, page, ("CategoryId", "3"));
        Assert.Contains(title, page);
        Assert.Contains("Category: sports", page);
        Assert.Contains("Tags: local, science", page);

        var image = browser.Client.GetAsync("/Content/FeedImages/" + title.Replace(' ', '-') + ".jpg").Result;
        Assert.Equal(Jpeg, image.Content.ReadAsByteArrayAsync().Result);
        // Stories are expected under feed type 6 and under type 5 with category 3, but not under
        // type 7, which lists websites.
        Assert.Contains(title, Feeds(browser, 6));
        Assert.Contains(title, Feeds(browser, 5, 3));
        Assert.DoesNotContain(title, Feeds(browser, 7));
    }

    [Fact]
    public void StoriesSubmittedTogetherGetIdsOfTheirOwn()
    {
        var (browser, title, site) = Begin("Twin");
        var other = new Browser();
        other.Register();
        // Two users post at the same time on separate tasks, and each Browser's hash code keeps
        // the two titles apart; the ids read from the /Feed/{id}/ links must differ.
        var posts = new[] { browser, other }.Select(b => Task.Run(() => b.PostPage("/Submit/SubmitUrlPost",
            ("Title", title + b.GetHashCode()), ("CategoryId", "1"), ("ImageURl", site + "images/photo.jpg")))).ToArray();
        var ids = posts.Select(p => Regex.Match(p.Result, @"/Feed/(\d+)/").Groups[1].Value).ToArray();
        Assert.NotEqual(ids[0], ids[1]);
    }

    [Fact]
    public void AWebsiteIsSavedOnceAndOnlyByItsHostName()
    {
        var (browser, title, site) = Begin("Site");
        var page = browser.Get("/Submit/GetSubmitUrlDetail?url=" + Uri.EscapeDataString(site));
        // The website form has no category select.
        Assert.DoesNotContain("<select id=\"CategoryId\"", page);
        page = Submit(browser, page);
        Assert.Contains(title, page);
        Assert.Contains("Tags: local, science", page);
        Assert.Contains(title, Feeds(browser, 7));
        Assert.DoesNotContain(title, Feeds(browser, 6));

        page = browser.Get("/Submit/GetSubmitUrlDetail?url=" + Uri.EscapeDataString(site[7..]));
        Assert.Contains("Already Exist", page);
        Assert.Contains("action=\"/Submit/GetSubmitUrlDetail\"", page);
        // A URL with a path is refused, since only a host name is accepted.
        Assert.Contains("Needed only Valid HostName", browser.Get("/Submit/GetSubmitUrlDetail?url=" + Uri.EscapeDataString(site + "a/b")));
    }

    [Fact]
    public void AnEmptyWebsiteUrlIsMarkedOnTheClient()
    {
        var browser = new Browser();
        browser.Register();
        var page = browser.Get("/Submit/SubmitUrl");
        // The Url field is expected to carry the unobtrusive-validation attributes, and each of
        // the three scripts must be both referenced by the page and served from /node_modules.
        Assert.Contains("data-val-required=\"*\"", page);
        Assert.Contains("data-valmsg-for=\"Url\"", page);
        foreach (var script in new[] { "jquery/dist/jquery", "jquery-validation/dist/jquery.validate",
            "jquery-validation-unobtrusive/dist/jquery.validate.unobtrusive" })
        {
            Assert.Contains($"<script src=\"/node_modules/{script}.min.js\"", page);
            Assert.Equal(HttpStatusCode.OK, browser.Client.GetAsync($"/node_modules/{script}.min.js").Result.StatusCode);
        }
    }
}
