/*
 * Checks where the overview page puts analyses for three sets of permissions. Each test signs a
 * sample user in with its roles and answers GET KeyPhraseAnalyses with the same four analyses. It
 * renders the page and waits until Assigned to you is filled, then drives the state select and
 * search input and reads the card titles in each section.
 */
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.WebUI.Pages;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using static Analyses.Contract.Api.KeyPhraseAnalyses.KeyPhraseAnalysisState;

namespace Analyses.WebUI.Tests;

public class AnalysesOverviewTests : AppTestContext
{
    /// <summary>
    /// Single fails the test when the heading is missing or repeated; titles come from the element
    /// right after the heading, so a section without cards gives an empty list.
    /// </summary>
    private static IEnumerable<string> Section<TPage>(IRenderedComponent<TPage> page, string heading) where TPage : IComponent =>
        page.FindAll("h5").Single(element => element.TextContent == heading).NextElementSibling!
            .QuerySelectorAll("h5.card-title").Select(title => title.TextContent);

    /// <summary>
    /// The third argument decides Assigned to you: Mine shows there for Frederik, Taken for Rikke.
    /// </summary>
    private void AnswerAnalyses() => Backend.Answer("GET KeyPhraseAnalyses", new[]
    {
        Sample.Analysis(New, "Mine", Sample.Frederik),
        Sample.Analysis(New, "Open"),
        Sample.Analysis(ReadyForSpecialist, "Taken", Sample.Rikke),
        Sample.Analysis(WaitingForApproval, "Open Review")
    });

    [Fact]
    public void A_filtering_user_sees_their_own_analyses_apart_and_filters_the_others_by_state_and_search_text()
    {
        SignIn(Sample.Frederik.AuthId, "analysis:keyphraseanalysis:filtering");
        AnswerAnalyses();

        var page = Render<AnalysesOverview>();
        page.WaitForAssertion(() => Assert.Equal(new[] { "Mine" }, Section(page, "Assigned to you")));

        Assert.Equal(new[] { "Open" }, Section(page, "Unassigned"));
        // The select starts on New, so Unassigned holds only Open: Mine is New too but is
        // Frederik's own.
        Assert.Equal(New.ToString(), page.Find("select").GetAttribute("value"));
        Assert.Equal(new[] { "New", "Ready for specialist" }, page.FindAll("option").Select(option => option.TextContent));
        page.Find("select").Change(ReadyForSpecialist.ToString());
        // Taken belongs to Rikke yet shows under Unassigned, so for this role that section also
        // lists analyses assigned to others.
        Assert.Equal(new[] { "Taken" }, Section(page, "Unassigned"));
        page.Find("select").Change(New.ToString());
        page.Find("input.searchTextInput").Input("OPEN");
        // The search matches case: OPEN finds nothing, while Open finds Open but not Open Review,
        // whose state is not New.
        Assert.Empty(Section(page, "Unassigned"));
        page.Find("input.searchTextInput").Input("Open");
        Assert.Equal(new[] { "Open" }, Section(page, "Unassigned"));
    }

    [Fact]
    public void A_key_phrase_user_has_no_state_select_and_does_not_see_analyses_taken_by_others()
    {
        SignIn(Sample.Frederik.AuthId, "analysis:keyphraseanalysis:keyphrases");
        AnswerAnalyses();
        Services.GetRequiredService<NavigationManager>().NavigateTo("/Analyses/2");

        var page = Render<App>();
        // Without the filtering role both unassigned analyses show whatever their state, and
        // Rikke's Taken does not.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Open", "Open Review" }, Section(page, "Unassigned")));

        Assert.Empty(page.FindAll("select"));
        Assert.Equal(new[] { "Mine" }, Section(page, "Assigned to you"));
    }

    [Fact]
    public void A_reviewer_with_filtering_gets_every_state_to_choose_from()
    {
        SignIn(Sample.Rikke.AuthId, "analysis:keyphraseanalysis:filtering", "analysis:keyphraseanalysis:review");
        AnswerAnalyses();

        var page = Render<AnalysesOverview>();
        page.WaitForAssertion(() => Assert.Equal(new[] { "Taken" }, Section(page, "Assigned to you")));

        Assert.Equal(new[] { "All states", "New", "Ready for specialist", "Waiting for approval" }, page.FindAll("option").Select(option => option.TextContent));
        page.Find("select").Change(WaitingForApproval.ToString());
        Assert.Equal(new[] { "Open Review" }, Section(page, "Unassigned"));
    }
}
