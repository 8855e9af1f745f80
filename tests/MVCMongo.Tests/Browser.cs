using System.Net;
using System.Net.Sockets;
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

    /// <summary>Two new users, Ada A{tag} and Bob B{tag}.</summary>
    public static (Browser A, Browser B, string Tag) Pair()
    {
        var tag = Guid.NewGuid().ToString("N")[..10];
        var a = new Browser();
        a.Register("Ada", "A" + tag);
        var b = new Browser();
        b.Register("Bob", "B" + tag);
        return (a, b, tag);
    }

    /// <summary>a asks b to be friends; b answers the request with type; returns b's id.</summary>
    public static int Befriend(Browser a, Browser b, string tag, string type)
    {
        var bId = a.FindUserId("B" + tag);
        a.Get("/Profile/FriendRequest/" + bId);
        var page = b.Get("/Profile/Index");
        Assert.Contains("Ada A" + tag, Browser.Text(page[page.IndexOf("Friend requests (1)")..page.IndexOf("<h3>Friends</h3>")]));
        var requestId = Regex.Match(page, @"NotificationOff\?friendRId=(\d+)&amp;type=" + type).Groups[1].Value;
        b.Get($"/Profile/NotificationOff?friendRId={requestId}&type={type}");
        Assert.Contains("Friend requests (0)", b.Get("/Profile/Index"));
        return bId;
    }

    /// <summary>Serves the answer of respond, given each request's path, on a free port of the page host; returns its root URL.</summary>
    public static string Serve(Func<string, byte[]> respond)
    {
        var free = new TcpListener(IPAddress.Parse(PageHost), 0);
        free.Start();
        var site = $"http://{PageHost}:{((IPEndPoint)free.LocalEndpoint).Port}/";
        free.Stop();
        var http = new HttpListener();
        http.Prefixes.Add(site);
        http.Start();
        Task.Run(() =>
        {
            while (true)
            {
                var c = http.GetContext();
                c.Response.OutputStream.Write(respond(c.Request.Url.AbsolutePath));
                c.Response.Close();
            }
        });
        return site;
    }

    /// <summary>The text of a page, without its tags.</summary>
    public static string Text(string html) => WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " "));
}
