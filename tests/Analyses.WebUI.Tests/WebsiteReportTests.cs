/*
 * Tests that the WebsiteReport page shows the report the backend returns: one list item per
 * failing page with its status, or a no-failures message and heading in the user's language. Each
 * test stubs the backend's report request for one website id, then renders the page with that id.
 */
using System.Globalization;
using Analyses.Contract.Api.WebsiteReport;
using Analyses.WebUI.Pages;

namespace Analyses.WebUI.Tests;

public class WebsiteReportTests : AppTestContext
{
    private readonly Guid _websiteId = Guid.NewGuid();

    [Fact]
    public void The_failing_pages_are_listed_with_their_status()
    {
        Backend.Answer($"GET websites/{_websiteId}/report", new WebsiteReportApiModel
        {
            PageReports = { new() { Url = "https://hansen-cykler.dk/gammel", StatusCode = 404 }, new() { Url = "https://hansen-cykler.dk/kurv", StatusCode = 500 } }
        });

        var page = Render<WebsiteReport>(parameters => parameters.Add(report => report.WebsiteId, _websiteId));

        // Each item's text joins the URL and status code with no separator, so a 404 page is
        // expected as its URL followed directly by 404.
        page.WaitForAssertion(() => Assert.Equal(new[] { "https://hansen-cykler.dk/gammel404", "https://hansen-cykler.dk/kurv500" }, page.FindAll("li").Select(item => item.TextContent)));
        Assert.DoesNotContain("no failing pages", page.Markup);
    }

    [Theory]
    [InlineData("en", "Website report", "The latest report found no failing pages.")]
    [InlineData("da", "Websiterapport", "Den seneste rapport fandt ingen fejlende sider.")]
    public void Without_failing_pages_the_page_says_so_in_the_users_language(string culture, string heading, string noReport)
    {
        // The culture is set before rendering, so the page's text is produced in that language.
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        Backend.Answer($"GET websites/{_websiteId}/report", new WebsiteReportApiModel());

        var page = Render<WebsiteReport>(parameters => parameters.Add(report => report.WebsiteId, _websiteId));

        // Only this check waits for the report to load; the heading check runs after it succeeds.
        page.WaitForAssertion(() => Assert.Equal(noReport, page.Find("p").TextContent));
        Assert.Equal(heading, page.Find("h1").TextContent);
    }
}
