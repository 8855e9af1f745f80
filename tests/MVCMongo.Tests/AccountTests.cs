/*
 * Drives the account pages of the running site through Browser. The tests check that the home page
 * lists the seeded posts and that an anonymous visit to a protected page is redirected to login
 * with the path kept as ReturnUrl. A registered user can log off and log back in with the password
 * Register used ("secret1"), a wrong password is refused, and an email registers only once.
 */
using Xunit;

namespace MVCMongo.Tests;

public class AccountTests
{
    [Fact]
    public void HomePageListsTheSeededFeedPosts()
    {
        var page = new Browser().Get("/");
        Assert.Contains("Harbour city opens new bridge", page);
        Assert.Contains("/Feed/1/Harbour-city-opens-new-bridge", page);
    }

    [Fact]
    public void AnAuthorizePageSendsAnAnonymousVisitorToTheLoginPage()
    {
        // GetAsync follows redirects, so RequestMessage holds the last URL requested, which is
        // where the site finally sent the visitor.
        var response = new Browser().Client.GetAsync("/Profile/Index").Result;
        Assert.Equal("/Account/Login", response.RequestMessage.RequestUri.AbsolutePath);
        // The asked-for path comes back URL-encoded with lower-case hex, so /Profile/Index reads
        // %2fProfile%2fIndex.
        Assert.Contains("ReturnUrl=%2fProfile%2fIndex", response.RequestMessage.RequestUri.Query);
    }

    [Fact]
    public void ARegisteredUserLogsOffAndLogsInAgain()
    {
        var browser = new Browser();
        var email = browser.Register("Ada", "Lovelace");
        Assert.Contains("Hello, Ada Lovelace!", browser.Get("/"));

        Assert.Contains("Log in", browser.Get("/Account/LogOff"));
        Assert.DoesNotContain("Ada Lovelace", browser.Get("/"));

        var page = browser.PostPage("/Account/Login", ("UserName", email), ("Password", "secret1"));
        Assert.Contains("Hello, Ada Lovelace!", page);
    }

    [Fact]
    public void AWrongPasswordIsRefused()
    {
        var browser = new Browser();
        var email = browser.Register();
        browser.Get("/Account/LogOff");

        var page = browser.PostPage("/Account/Login", ("UserName", email), ("Password", "wrong"));
        Assert.Contains("The email or password provided is incorrect.", page);
        Assert.DoesNotContain("Log off", page);
    }

    [Fact]
    public void AnEmailIsRegisteredOnlyOnce()
    {
        var browser = new Browser();
        var email = browser.Register();
        // A fresh Browser with no login cookie posts the already registered email, so only the
        // email repeats.
        var page = new Browser().PostPage("/Account/Register", ("UserName", email), ("Password", "other1"),
            ("FirstName", "Other"), ("LastName", "Person"));
        Assert.Contains("This email is already registered.", page);
    }
}
