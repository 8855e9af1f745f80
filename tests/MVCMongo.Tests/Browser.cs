using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MVCMongo.Tests;

/// <summary>
/// A browser on the running site (./start): keeps its cookies and follows redirects.
/// </summary>
public class Browser
{
    public const string Site = "http://127.0.0.1:8080";

    /// <summary>The address on which tests serve the pages that the site fetches: the site fetches none from an internal
    /// address, so ./test puts this documentation address on the loopback device.</summary>
    public const string PageHost = "198.51.100.1";

    public HttpClient Client { get; }

    public Browser()
    {
        Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Site) };
    }

    public string Get(string path) => Client.GetAsync(path).Result.Content.ReadAsStringAsync().Result;

    public HttpResponseMessage Post(string path, params (string Name, string Value)[] fields) =>
        Client.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)))).Result;

    public string PostPage(string path, params (string Name, string Value)[] fields) =>
        Post(path, fields).Content.ReadAsStringAsync().Result;

    /// <summary>Registers a new account with a unique email; the browser is then logged in as that user.</summary>
    public string Register(string firstName = "Test", string lastName = null)
    {
        var email = "u" + Guid.NewGuid().ToString("N")[..12] + "@example.com";
        var page = PostPage("/Account/Register", ("UserName", email), ("Password", "secret1"),
            ("FirstName", firstName), ("LastName", lastName ?? "User" + email[1..9]));
        Assert.Contains("Log off", page);
        return email;
    }

    /// <summary>The id of the first user that the profile search for the given name lists.</summary>
    public int FindUserId(string name) =>
        int.Parse(Regex.Match(Get("/Profile/Search?search=" + name), @"FriendRequest/(\d+)").Groups[1].Value);

    /// <summary>The text of a page, without its tags.</summary>
    public static string Text(string html) => WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " "));
}
