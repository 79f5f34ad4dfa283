/*
 * Tests the page-filtering page for one New analysis that includes /a, on a website of four pages.
 * The constructor signs in with the filtering role and registers the answers every test needs.
 * Each test renders the page in the modal container, waits for the sticky top bar and reads the
 * listed pages as paths.
 */
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.Contract.Api.Websites;
using Analyses.WebUI.Pages;
using Blazored.Modal;
using static Analyses.Contract.Api.KeyPhraseAnalyses.KeyPhraseAnalysisState;

namespace Analyses.WebUI.Tests;

public class AnalysisFilteringTests : AppTestContext
{
    private readonly KeyPhraseAnalysisApiModel _analysis = Sample.Analysis(New);
    private readonly PageOverviewApiModel _included = Sample.Page("/a", 200);
    private readonly PageOverviewApiModel _excluded = Sample.Page("/b", 200);
    private readonly WebsiteDetailApiModel _website;

    public AnalysisFilteringTests()
    {
        SignIn("auth0|frederik", "analysis:keyphraseanalysis:filtering");
        _analysis.WebsitePages.Add(_included);
        // The site lists /nyheder (no status code), /gammel (404), /b and /a, an order unlike the
        // one the first test expects, so that check depends on the page's own sorting.
        _website = new WebsiteDetailApiModel { Id = _analysis.Website.Id, Pages = { Sample.Page("/nyheder", null), Sample.Page("/gammel", 404), _excluded, _included } };
        Backend.Answer($"GET KeyPhraseAnalyses/{_analysis.Id}", _analysis);
        Backend.Answer($"GET Websites/{_website.Id}", _website);
        Backend.Answer("GET Users", Array.Empty<object>());
    }

    private IRenderedComponent<CascadingBlazoredModal> RenderPage()
    {
        var page = RenderInApp<AnalysisFiltering>(parameters => parameters.Add(filtering => filtering.AnalysisId, _analysis.Id));
        page.WaitForElement(".sticky-box");
        return page;
    }

    /// <summary>
    /// Link texts are full URLs; the host is cut off so that assertions compare paths.
    /// </summary>
    private static IEnumerable<string> ListedPages(IRenderedComponent<CascadingBlazoredModal> page) =>
        page.FindAll(".card.mt-1 a").Select(link => link.TextContent.Replace("https://hansen-cykler.dk", ""));

    private AngleSharp.Dom.IElement Button(IRenderedComponent<CascadingBlazoredModal> page, string path) =>
        page.FindAll(".card.mt-1").Single(card => card.QuerySelector("a")!.TextContent.EndsWith(path)).QuerySelector("button")!;

    [Fact]
    public void Pages_are_listed_by_status_code_with_included_first_and_found_by_a_search_that_ignores_case()
    {
        var page = RenderPage();

        // /a comes first as the only included page, then /b (200), /gammel (404) and /nyheder,
        // whose missing status code puts it last.
        Assert.Equal(new[] { "/a", "/b", "/gammel", "/nyheder" }, ListedPages(page));

        // Unlike the overview's search, GAMMEL finds /gammel here.
        page.Find("input[placeholder='Search pages by URL']").Change("GAMMEL");
        Assert.Equal(new[] { "/gammel" }, ListedPages(page));
    }

    [Fact]
    public void The_pages_of_a_finished_analysis_are_read_only()
    {
        var finished = _analysis.With(Finished);
        Backend.Answer($"GET KeyPhraseAnalyses/{_analysis.Id}", finished);

        var page = RenderPage();

        Assert.All(page.FindAll(".card.mt-1 button"), button => Assert.True(button.HasAttribute("disabled")));
    }

    [Fact]
    public void Exclude_texts_are_restored_stored_and_removed_under_the_analysis_key()
    {
        var key = $"Excludes-{_analysis.Id}";
        // The stored exclude list ["gammel"] hides /gammel from the first listing.
        JSInterop.Setup<string>("localStorage.getItem", key).SetResult("[\"gammel\"]");

        var page = RenderPage();
        page.WaitForAssertion(() => Assert.Equal(new[] { "/a", "/b", "/nyheder" }, ListedPages(page)));
        page.Find("input[placeholder='Hide pages whose URL contains…']").Change("NYHEDER");
        page.Find("input[placeholder='Hide pages whose URL contains…']").ParentElement!.Submit();
        // Submitting NYHEDER twice leads to one write, as the two stored values below show;
        // NYHEDER also hides /nyheder despite its case.
        page.Find("input[placeholder='Hide pages whose URL contains…']").ParentElement!.Submit();
        Assert.Equal(new[] { "/a", "/b" }, ListedPages(page));
        // Clicking the gammel chip drops that exclude and lists /gammel again.
        page.FindAll("button.btn-outline-primary").Single(chip => chip.TextContent == "gammel").Click();

        Assert.Equal(new[] { "/a", "/b", "/gammel" }, ListedPages(page));
        var stored = JSInterop.Invocations["localStorage.setItem"].Select(call => $"{call.Arguments[0]} {call.Arguments[1]}");
        Assert.Equal(new[] { $"{key} [\"gammel\",\"NYHEDER\"]", $"{key} [\"NYHEDER\"]" }, stored);
    }

    [Fact]
    public void Include_and_exclude_send_their_calls_and_show_the_returned_analysis()
    {
        var withBoth = _analysis.With(New);
        withBoth.WebsitePages.Add(_excluded);
        Backend.Answer($"POST KeyPhraseAnalyses/{_analysis.Id}/pages/", withBoth);
        withBoth.WebsitePages.RemoveAt(0);
        Backend.Answer($"DELETE KeyPhraseAnalyses/{_analysis.Id}/pages/{_included.Id}", withBoth);
        var page = RenderPage();

        // Each button's text follows the analysis returned by its call: /b turns to Exclude once
        // the POST answer lists it, and /a turns to Include after the DELETE.
        Button(page, "/b").Click();
        page.WaitForAssertion(() => Assert.Equal("Exclude", Button(page, "/b").TextContent));
        // The POST goes to the pages path with a trailing slash and carries the page id in its
        // body.
        Assert.Contains(_excluded.Id.ToString(), Backend.BodyOf($"POST KeyPhraseAnalyses/{_analysis.Id}/pages/"));

        Button(page, "/a").Click();
        page.WaitForAssertion(() => Assert.Equal("Include", Button(page, "/a").TextContent));
    }

    [Fact]
    public void A_url_added_in_the_top_bar_is_listed_at_once()
    {
        Backend.Answer($"POST Websites/{_website.Id}/pages", Sample.Page("/kontakt", null));
        var page = RenderPage();

        // The full URL goes into the POST body, and the page from the answer, /kontakt, is listed.
        page.Find(".sticky-box input.form-control").Change("https://hansen-cykler.dk/kontakt");
        page.Find(".sticky-box input.form-control").ParentElement!.Submit();

        page.WaitForAssertion(() => Assert.Contains("/kontakt", ListedPages(page)));
        Assert.Contains("https://hansen-cykler.dk/kontakt", Backend.BodyOf($"POST Websites/{_website.Id}/pages"));
    }
}
