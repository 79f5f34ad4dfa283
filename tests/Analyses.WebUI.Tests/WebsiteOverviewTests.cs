/*
 * Checks the website overview page. Only admins load and see partners. A partner search filters
 * the list after the typing pause and is stored in local storage. Selecting a partner loads its
 * websites and stores the choice. A website search read back from local storage is sent
 * URL-escaped. Websites wraps overview models in a Data list, the shape of the page's website
 * answer; Partners reads the partner names shown.
 */
using Analyses.Contract.Api.Websites;
using Analyses.WebUI.Pages;

namespace Analyses.WebUI.Tests;

public class WebsiteOverviewTests : AppTestContext
{
    private static readonly PartnerApiModel Nordic = new() { Id = Guid.NewGuid(), Name = "Nordic Web Partners", WebsiteCount = 1 };
    /// <summary>
    /// Used as the wait timeout after typing, so the filter has time to apply.
    /// </summary>
    private static readonly TimeSpan TypingPause = TimeSpan.FromSeconds(3);

    private static object Websites(params string[] brandNames) => new
    {
        Data = brandNames.Select(brandName => new WebsiteOverviewApiModel { Id = Guid.NewGuid(), BrandName = brandName, PartnerId = Nordic.Id }).ToList()
    };

    private static IEnumerable<string> Partners(IRenderedComponent<WebsiteOverview> page) => page.FindAll(".list-group-item strong").Select(name => name.TextContent);

    [Fact]
    public void Only_admins_get_the_partners_and_a_partner_without_a_name_matches_no_search()
    {
        SignIn("auth0|frederik", "analysis:keyphraseanalysis:filtering");
        Render<WebsiteOverview>();
        Assert.DoesNotContain(Backend.Sent, request => request.Call == "GET Websites/partners");

        SignIn("auth0|maria", "rogcore:admin");
        Backend.Answer("GET Websites/partners", new[] { Nordic, new PartnerApiModel { Id = Guid.NewGuid(), WebsiteCount = 2 } });
        var page = Render<WebsiteOverview>();
        // A partner without a name is listed as 'Unknown partner' and must drop out of the search.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Nordic Web Partners", "Unknown partner" }, Partners(page)));

        page.Find("input[placeholder='Search partners']").Input("Nordic");

        page.WaitForAssertion(() => Assert.Equal(new[] { "Nordic Web Partners" }, Partners(page)), TypingPause);
        // Only the search term is stored; the first argument of the single setItem call is the
        // storage key.
        Assert.Equal("WebsiteOverviewSearchedPartnerTerm", JSInterop.Invocations["localStorage.setItem"].Single().Arguments[0]);
    }

    [Fact]
    public void Selecting_a_partner_loads_its_websites_and_stores_the_choice()
    {
        SignIn("auth0|maria", "rogcore:admin");
        Backend.Answer("GET Websites/partners", new[] { Nordic });
        // The website request for a partner carries its id and a page size of 200.
        Backend.Answer($"GET websites?partnerId={Nordic.Id}&pageSize=200", Websites("Hansen Cykler"));
        var page = Render<WebsiteOverview>();

        page.WaitForElement(".list-group-item").Click();

        page.WaitForAssertion(() => Assert.Equal("Hansen Cykler", page.Find("h5.mb-1").TextContent));
        Assert.Contains("active", page.Find(".list-group-item").ClassName);
        var stored = JSInterop.Invocations["localStorage.setItem"].Single();
        // The partner id is stored JSON-encoded, so the stored value includes the quotes.
        Assert.Equal(new object[] { "WebsiteOverviewSelectedPartner", $"\"{Nordic.Id}\"" }, stored.Arguments);
    }

    [Fact]
    public void A_stored_website_search_is_restored_and_sent_escaped()
    {
        SignIn("auth0|frederik", "analysis:keyphraseanalysis:filtering");
        JSInterop.Setup<string>("localStorage.getItem", "WebsiteOverviewSearchedWebsiteTerm").SetResult("Berg & Søn");
        // The term is percent-encoded as UTF-8: spaces become %20, & becomes %26 and ø becomes
        // %C3%B8.
        Backend.Answer("GET websites?pageSize=200&search=Berg%20%26%20S%C3%B8n", Websites("Berg & Søn"));

        var page = Render<WebsiteOverview>();

        page.WaitForAssertion(() => Assert.Equal("Berg & Søn", page.Find("h5.mb-1").TextContent));
        // The second input, the website search box, shows the restored term.
        Assert.Equal("Berg & Søn", page.FindAll("input")[1].GetAttribute("value"));
    }
}
