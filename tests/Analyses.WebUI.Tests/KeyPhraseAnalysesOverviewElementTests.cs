/*
 * Renders the analysis card from the overview list under different roles and states. It checks
 * which counts, progress and controls each role sees, when the card is highlighted as declined,
 * and that its crawl and restart buttons reach the backend. Plain Render is enough for the markup
 * checks. The crawl and restart tests use RenderInApp, whose modal host and toasts they rely on.
 */
using Analyses.WebUI.Components;
using static Analyses.Contract.Api.KeyPhraseAnalyses.KeyPhraseAnalysisState;

namespace Analyses.WebUI.Tests;

public class KeyPhraseAnalysesOverviewElementTests : AppTestContext
{
    [Fact]
    public void A_key_phrase_user_sees_only_the_page_count_and_the_key_phrases_link()
    {
        SignIn("auth0|kasper", "analysis:keyphraseanalysis:keyphrases");

        var card = Render<KeyPhraseAnalysesOverviewElement>(parameters => parameters.Add(element => element.Model, Sample.Analysis(ReadyForSpecialist)));

        // The sample analysis includes 2 of its 5 pages; a key-phrase user sees only the 2.
        Assert.Contains("2 pages", card.Markup);
        Assert.DoesNotContain("crawled", card.Markup);
        Assert.Equal(new[] { "Key phrases" }, card.FindAll("a.btn, button").Select(control => control.TextContent));
    }

    [Fact]
    public void A_filtering_user_sees_the_crawl_progress_and_may_filter_a_new_analysis_but_not_yet_its_key_phrases()
    {
        SignIn("auth0|frederik", "analysis:keyphraseanalysis:filtering");

        var card = Render<KeyPhraseAnalysesOverviewElement>(parameters => parameters.Add(element => element.Model, Sample.Analysis(New)));

        // The sample's crawler progress of 0.25 is shown as a percentage with one decimal: 25.0%.
        Assert.Contains("25.0% crawled", card.Markup);
        Assert.Contains("2 / 5 pages included", card.Markup);
        Assert.Equal(new[] { "Filter pages", "Crawl website" }, card.FindAll("a.btn, button").Select(control => control.TextContent));
    }

    [Fact]
    public void A_declined_analysis_stands_out_until_it_waits_for_approval_again()
    {
        SignIn("auth0|rikke", "analysis:keyphraseanalysis:review");
        var declined = Sample.Analysis(ReadyForSpecialist);
        // The decline reason alone marks the card, while the state stays ReadyForSpecialist.
        declined.ReasonForDecline = "Too few key phrases";
        // With copies through JSON, so the resubmitted analysis keeps the decline reason and
        // differs only in state, yet its warning must disappear.
        var resubmitted = declined.With(WaitingForApproval);

        Assert.Contains("bg-warning", Render<KeyPhraseAnalysesOverviewElement>(parameters => parameters.Add(element => element.Model, declined)).Find(".card-body").ClassName);
        Assert.DoesNotContain("bg-warning", Render<KeyPhraseAnalysesOverviewElement>(parameters => parameters.Add(element => element.Model, resubmitted)).Find(".card-body").ClassName);
    }

    [Fact]
    public void The_crawl_button_opens_the_crawl_modal_which_asks_the_backend_to_crawl_the_website()
    {
        SignIn("auth0|frederik", "analysis:keyphraseanalysis:filtering");
        var analysis = Sample.Analysis(New);
        Backend.Answer($"POST Websites/{analysis.Website.Id}/crawl", new { analysis.Website.Id });

        var app = RenderInApp<KeyPhraseAnalysesOverviewElement>(parameters => parameters.Add(element => element.Model, analysis));
        // On a filtering user's card for a new analysis, the secondary button is the crawl button.
        app.Find("button.btn-secondary").Click();
        Assert.Equal("Crawl the website again?", app.Find(".blazored-modal-title").TextContent);
        app.Find(".blazored-modal button.btn-primary").Click();

        // Waiting until the modal has closed lets the request log be checked after the
        // confirmation was handled.
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".blazored-modal")));
        Assert.Contains(Backend.Sent, request => request.Call == $"POST Websites/{analysis.Website.Id}/crawl");
    }

    [Fact]
    public void Restarting_a_finished_analysis_shows_the_restarted_analysis()
    {
        SignIn("auth0|rikke", "analysis:keyphraseanalysis:review");
        var analysis = Sample.Analysis(Finished);
        Backend.Answer($"PUT KeyPhraseAnalyses/{analysis.Id}/Restart", analysis.With(New));

        var app = RenderInApp<KeyPhraseAnalysesOverviewElement>(parameters => parameters.Add(element => element.Model, analysis));
        app.FindAll("button").Single(button => button.TextContent == "Restart").Click();

        // The badge must show New, the state in the restart answer, so the card takes the returned
        // analysis as its model.
        app.WaitForAssertion(() => Assert.Equal("New", app.Find(".badge.bg-info").TextContent));
        Toasts.WaitForAssertion(() => Assert.Contains("Done.", Toasts.Markup));
    }
}
