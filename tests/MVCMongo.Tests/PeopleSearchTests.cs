/*
 * Checks people search by age range, gender, country and city, plus the list of all users and the
 * Hotmail invite link. Person registers a user under a unique last name and sets the birthday,
 * gender and contact details through the profile forms. Search posts the filters from a new
 * anonymous Browser, and the tests look for the last names in the result page. The shared random
 * Country keeps these users apart from any others on the site.
 */
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Xunit;

namespace MVCMongo.Tests;

public class PeopleSearchTests
{
    /// <summary>
    /// Static, so every test in this class uses one country that no other data carries.
    /// </summary>
    private static readonly string Country = "Land" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>Registers a user and gives them a birthday, gender and, where given, a country and city through the profile pages.</summary>
    private static string Person(int years, string gender, string country = null, string city = null)
    {
        var browser = new Browser();
        var last = "P" + Guid.NewGuid().ToString("N")[..10];
        browser.Register("Pat", last);
        // Three months are taken off as well so the birthday has already passed: years 25 gives
        // age 25, three months past the birthday and clear of the boundary.
        var birthDay = DateTime.UtcNow.AddYears(-years).AddMonths(-3);
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in new[] { ("Users.FirstName", "Pat"), ("Users.LastName", last), ("Users.Gender", gender),
            ("dob_month", birthDay.Month.ToString()), ("dob_day", birthDay.Day.ToString()), ("dob_year", birthDay.Year.ToString()) })
            form.Add(new StringContent(value), name);
        var noPicture = new ByteArrayContent(Array.Empty<byte>());
        // An empty file part with an empty filename makes the edit post look like a form with no
        // picture chosen.
        noPicture.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"file\"", FileName = "\"\"" };
        form.Add(noPicture);
        browser.Client.PostAsync("/Profile/UserProfileEdit", form).Wait();
        if (country != null || city != null)
            browser.Post("/Profile/UserProfileContact", ("UserDetails.Country", country ?? ""), ("UserDetails.City", city ?? ""));
        return last;
    }

    private static string Search(string ages, string gender, string country = "", string city = "") =>
        new Browser().PostPage("/PeopleSearch/SearchParameters", ("AgeFrom", ages), ("Gender", gender),
            ("CountryName", country), ("CityName", city));

    [Fact]
    public void AnAgeRangeKeepsItsUpperBoundAndGenderFilters()
    {
        var twentyFive = Person(25, "Female", Country);
        var twentySix = Person(26, "Female", Country);
        var man = Person(25, "Male", Country);

        // The whole range "20-25" goes in the one AgeFrom field. The 25-year-old is found and the
        // 26-year-old is not, so the upper bound is included.
        var found = Search("20-25", "Female", Country);
        Assert.Contains(twentyFive, found);
        Assert.DoesNotContain(twentySix, found);
        Assert.DoesNotContain(man, found);
        Assert.Contains(man, Search("20-25", "Male", Country));
    }

    [Fact]
    public void CountryAndCityFilterThroughTheUserDetails()
    {
        var city = "Town" + Guid.NewGuid().ToString("N")[..8];
        // The country is stored in upper case and the city is searched in lower case, so both
        // matches ignore case.
        var inCity = Person(30, "Male", Country.ToUpper(), city);
        var elsewhere = Person(30, "Male", Country, "Elsewhere");
        var noDetails = Person(30, "Male");

        var byCountry = Search("30-30", "Male", Country);
        Assert.Contains(inCity, byCountry);
        Assert.Contains(elsewhere, byCountry);
        // A user who never saved contact details has no country, so a country filter leaves them
        // out.
        Assert.DoesNotContain(noDetails, byCountry);

        var byCity = Search("30-30", "Male", city: city.ToLower());
        Assert.Contains(inCity, byCity);
        Assert.DoesNotContain(elsewhere, byCity);

        // The right city with a wrong country finds nothing, because the filters combine.
        var byBoth = Search("30-30", "Male", "Other" + Country, city);
        Assert.DoesNotContain(inCity, byBoth);
        Assert.Contains(inCity, Search("30-30", "Male", Country, city));

        // With no place filter, the user without contact details is found by age and gender alone.
        Assert.Contains(noDetails, Search("30-30", "Male"));
    }

    [Fact]
    public void SearchResultListsEveryUser()
    {
        var browser = new Browser();
        browser.Register("Zed", "Everyone");
        var page = new Browser().Get("/PeopleSearch/Search");
        Assert.Contains("Zed Everyone", page);
        Assert.Contains("id=\"search-form\"", page);
    }

    [Fact]
    public void TheFriendInvitePageLinksTheHotmailConsentAddressWithItsOffer()
    {
        var browser = new Browser();
        browser.Register();
        var link = Regex.Match(browser.Get("/Profile/FriendInvite"), "class=\"contacts\" href=\"([^\"]+)\">Hotmail").Groups[1].Value;
        // The link is fetched, and its answer must carry the offer as the ps parameter that
        // WindowsLiveLogin.GetConsentUrl puts on the consent address.
        Assert.Contains("ps=Contacts.View", browser.Get(link));
    }
}
