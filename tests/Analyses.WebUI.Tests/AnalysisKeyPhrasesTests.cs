/*
 * Checks that the key-phrase analysis page takes the top bar's view, read-only flag and heading
 * from the analysis state. It also checks that approving through the modal switches the page to
 * the finished view. RenderPage signs in a reviewer and registers canned backend answers for the
 * analysis, its website and the user list. It then renders the page inside the app shell and waits
 * for the heading, so each test starts after the first load has produced it.
 */
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.Contract.Api.Websites;
using Analyses.WebUI.Components;
using Analyses.WebUI.Pages;
using Blazored.Modal;
using static Analyses.Contract.Api.KeyPhraseAnalyses.KeyPhraseAnalysisState;

namespace Analyses.WebUI.Tests;

public class AnalysisKeyPhrasesTests : AppTestContext
{
    private IRenderedComponent<CascadingBlazoredModal> RenderPage(KeyPhraseAnalysisApiModel analysis)
    {
        SignIn(Sample.Rikke.AuthId, "analysis:keyphraseanalysis:review");
        Backend.Answer($"GET KeyPhraseAnalyses/{analysis.Id}", analysis);
        Backend.Answer($"GET Websites/{analysis.Website.Id}", new WebsiteDetailApiModel { Id = analysis.Website.Id });
        Backend.Answer("GET Users", Array.Empty<object>());
        var page = RenderInApp<AnalysisKeyPhrases>(parameters => parameters.Add(keyPhrases => keyPhrases.AnalysisId, analysis.Id));
        // The tests read this heading, so rendering must not return before the loaded analysis has
        // filled it in.
        page.WaitForElement(".sticky-box h2");
        return page;
    }

    [Theory]
    [InlineData(New, TopBarView.KeyPhrasing, "Key phrasing")]
    [InlineData(ReadyForSpecialist, TopBarView.KeyPhrasing, "Key phrasing")]
    [InlineData(WaitingForApproval, TopBarView.Approval, "Approval")]
    [InlineData(Finished, TopBarView.Finished, "Finished analysis")]
    public void The_top_bar_shows_the_view_of_the_analysis_state(KeyPhraseAnalysisState state, TopBarView view, string title)
    {
        var page = RenderPage(Sample.Analysis(state));

        var topBar = page.FindComponent<AnalysisTopBar>().Instance;
        Assert.Equal(view, topBar.TopBarView);
        // Only the approval and finished views are expected to be read-only. The New and
        // ReadyForSpecialist states both map to the key-phrasing view and stay editable.
        Assert.Equal(view is TopBarView.Approval or TopBarView.Finished, topBar.IsReadOnly);
        Assert.Equal(title, page.Find(".sticky-box h2").TextContent);
    }

    [Fact]
    public void The_reviewer_may_enable_editing_and_after_an_approval_through_the_modal_the_page_shows_the_finished_view()
    {
        var analysis = Sample.Analysis(WaitingForApproval);
        // The approve answer is registered before rendering. It returns a copy in the finished
        // state, which the page must show once the modal is confirmed.
        Backend.Answer($"PUT KeyPhraseAnalyses/{analysis.Id}/approve", analysis.With(Finished));
        var page = RenderPage(analysis);

        page.FindAll("button").Single(button => button.TextContent == "Enable editing").Click();
        Assert.False(page.FindComponent<AnalysisTopBar>().Instance.IsReadOnly);
        Assert.Contains("Lock editing", page.Find(".sticky-box").TextContent);
        page.FindAll("button").Single(button => button.TextContent == "Approve").Click();
        // The Approve button only opens the modal; the primary button inside it is what sends the
        // request.
        page.Find(".blazored-modal button.btn-primary").Click();

        page.WaitForAssertion(() => Assert.Equal("Finished analysis", page.Find(".sticky-box h2").TextContent));
        Assert.Contains("Restart", page.Find(".sticky-box").TextContent);
    }
}
