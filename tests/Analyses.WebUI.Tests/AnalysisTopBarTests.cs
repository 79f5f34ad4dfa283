/*
 * Drives the analysis top bar on its own, inside the app shell. It checks which controls each view
 * and state pair offers, and what the assignment, ready-for-specialist, approve and decline
 * actions send to the backend. RenderTopBar signs in a sample user with the given roles and passes
 * the analysis, website, view and a callback that collects each analysis the bar hands back. It
 * then waits until the bar has asked for the user list. That collected list and the recorded
 * backend requests are what most assertions inspect.
 */
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.Contract.Api.Websites;
using Analyses.WebUI.Components;
using Blazored.Modal;
using static Analyses.Contract.Api.KeyPhraseAnalyses.KeyPhraseAnalysisState;

namespace Analyses.WebUI.Tests;

public class AnalysisTopBarTests : AppTestContext
{
    private const string AllAnalysisRoles = "analysis:keyphraseanalysis:filtering analysis:keyphraseanalysis:keyphrases analysis:keyphraseanalysis:review";
    /// <summary>
    /// Filled by the OnAnalysisUpdated callback with one entry per analysis the bar hands to its
    /// parent, so its count tells how many changes got through.
    /// </summary>
    private readonly List<KeyPhraseAnalysisApiModel> _handedToParent = new();

    public AnalysisTopBarTests()
    {
        // Registered in the constructor so every render, whatever the roles, can load the two
        // sample users offered for assignment.
        Backend.Answer("GET Users", new[] { Sample.Frederik, Sample.Rikke });
    }

    private IRenderedComponent<CascadingBlazoredModal> RenderTopBar(KeyPhraseAnalysisApiModel analysis, TopBarView view, string roles = AllAnalysisRoles)
    {
        // Roles arrive as one space-separated string and are split here into the separate roles
        // SignIn takes.
        SignIn(Sample.Frederik.AuthId, roles.Split(' '));
        var topBar = RenderInApp<AnalysisTopBar>(parameters => parameters
            .Add(bar => bar.KeyPhraseAnalysis, analysis)
            .Add(bar => bar.Website, new WebsiteDetailApiModel { Id = analysis.Website.Id })
            .Add(bar => bar.TitleLabel, "AnalysisFiltering.Title")
            .Add(bar => bar.TopBarView, view)
            .Add(bar => bar.IsReadOnly, view == TopBarView.Approval)
            .Add(bar => bar.OnAnalysisUpdated, (KeyPhraseAnalysisApiModel changed) => _handedToParent.Add(changed)));
        // Waiting for the user-list request makes sure the bar's first load has run before a test
        // reads its controls or the request log.
        topBar.WaitForAssertion(() => Assert.Contains(Backend.Sent, request => request.Call == "GET Users"));
        return topBar;
    }

    private static void Click(IRenderedComponent<CascadingBlazoredModal> app, string text) =>
        app.FindAll("button").Single(button => button.TextContent == text).Click();

    [Theory]
    [InlineData(TopBarView.Filtering, New, "Mark ready for specialist|Remove all pages|Crawl website")]
    [InlineData(TopBarView.Filtering, ReadyForSpecialist, "Key phrases|Crawl website")]
    [InlineData(TopBarView.KeyPhrasing, ReadyForSpecialist, "Page filtering|Send to approval|Remove key phrases without volume|Get search volumes|Remove all key phrases|Remove all suggestions")]
    [InlineData(TopBarView.Approval, WaitingForApproval, "Page filtering|Approve|Decline|Enable editing|Remove key phrases without volume|Get search volumes")]
    [InlineData(TopBarView.Finished, Finished, "Page filtering|Restart")]
    public void Each_view_and_state_offers_its_own_controls(TopBarView view, KeyPhraseAnalysisState state, string controls)
    {
        var topBar = RenderTopBar(Sample.Analysis(state, assignedUser: Sample.Rikke), view);

        // Link and button texts are joined with '|' in document order, so both which controls
        // appear and their order are checked. For example, the finished view must give exactly
        // 'Page filtering|Restart'.
        Assert.Equal(controls, string.Join("|", topBar.FindAll(".sticky-box a, .sticky-box button").Select(control => control.TextContent)));
        // In the finished state the assignee appears as a disabled input holding the user's name.
        // In the other states no disabled input may exist, so SingleOrDefault yields null.
        Assert.Equal(state == Finished ? "Rikke Lund" : null, topBar.FindAll(".sticky-box input[disabled]").SingleOrDefault()?.GetAttribute("value"));
    }

    [Fact]
    public void Choosing_a_user_assigns_them_and_choosing_none_removes_the_assignee()
    {
        var analysis = Sample.Analysis(New);
        // Both calls answer with the analysis unchanged; the test only checks which request goes
        // out and that each answer reaches the parent.
        Backend.Answer($"PUT KeyPhraseAnalyses/{analysis.Id}/user", analysis.With(New));
        Backend.Answer($"DELETE KeyPhraseAnalyses/{analysis.Id}/user", analysis.With(New));
        var topBar = RenderTopBar(analysis, TopBarView.Filtering);

        topBar.Find("select").Change(Sample.Rikke.AuthId);
        topBar.WaitForAssertion(() => Assert.Single(_handedToParent));
        // An empty selection means no user and must send the DELETE rather than a PUT.
        topBar.Find("select").Change("");
        topBar.WaitForAssertion(() => Assert.Equal(2, _handedToParent.Count));

        Assert.Equal("{\"userAuthId\":\"auth0|rikke\"}", Backend.BodyOf($"PUT KeyPhraseAnalyses/{analysis.Id}/user"));
        Assert.Contains(Backend.Sent, request => request.Call == $"DELETE KeyPhraseAnalyses/{analysis.Id}/user");
        Toasts.WaitForAssertion(() => Assert.Contains("Assignment updated.", Toasts.Markup));
    }

    [Fact]
    public void A_user_who_may_not_choose_assigns_the_analysis_to_themselves()
    {
        var analysis = Sample.Analysis(ReadyForSpecialist);
        Backend.Answer($"PUT KeyPhraseAnalyses/{analysis.Id}/user", analysis.With(ReadyForSpecialist));
        // Only the key-phrases role is given, so instead of choosing a user the bar offers an
        // 'Assign to me' button.
        var topBar = RenderTopBar(analysis, TopBarView.KeyPhrasing, "analysis:keyphraseanalysis:keyphrases");

        Click(topBar, "Assign to me");

        // The self-assignment sends a null userAuthId rather than the signed-in user's own id.
        topBar.WaitForAssertion(() => Assert.Equal("{\"userAuthId\":null}", Backend.BodyOf($"PUT KeyPhraseAnalyses/{analysis.Id}/user")));
        Toasts.WaitForAssertion(() => Assert.Contains("The analysis is now assigned to you.", Toasts.Markup));
    }

    [Fact]
    public void An_empty_url_sends_nothing_and_marking_ready_moves_the_analysis_on()
    {
        var analysis = Sample.Analysis(New);
        Backend.Answer($"PUT KeyPhraseAnalyses/{analysis.Id}/ReadyForSpecialist", analysis.With(ReadyForSpecialist));
        var topBar = RenderTopBar(analysis, TopBarView.Filtering);

        // The last form's url field is left empty; the later check that no POST was sent covers
        // this submit.
        topBar.Find(".sticky-box form:last-of-type").Submit();
        Click(topBar, "Mark ready for specialist");

        // Assert.Single checks that exactly one analysis reached the parent and returns it for the
        // state comparison.
        topBar.WaitForAssertion(() => Assert.Equal((int)ReadyForSpecialist, Assert.Single(_handedToParent).State.Index));
        Assert.DoesNotContain(Backend.Sent, request => request.Call.StartsWith("POST"));
        // After the change the filtering view offers the 'Key phrases' link, as in the
        // ReadyForSpecialist row of the control table.
        Assert.Contains("Key phrases", topBar.Markup);
        Toasts.WaitForAssertion(() => Assert.Contains("Done.", Toasts.Markup));
    }

    [Fact]
    public void Approving_sends_the_budget_given_in_the_modal()
    {
        var analysis = Sample.Analysis(WaitingForApproval);
        Backend.Answer($"PUT KeyPhraseAnalyses/{analysis.Id}/approve", analysis.With(Finished));
        var topBar = RenderTopBar(analysis, TopBarView.Approval);

        Click(topBar, "Approve");
        // The modal starts with the analysis's current recommended budget, 1500 in the sample.
        Assert.Equal("1500", topBar.Find(".blazored-modal input").GetAttribute("value"));
        topBar.Find(".blazored-modal input").Change("2750.5");
        topBar.Find(".blazored-modal button.btn-primary").Click();

        // The typed 2750.5 is sent as a JSON number, not as a string.
        topBar.WaitForAssertion(() => Assert.Equal("{\"recommendedBudget\":2750.5}", Backend.BodyOf($"PUT KeyPhraseAnalyses/{analysis.Id}/approve")));
        Assert.Equal((int)Finished, Assert.Single(_handedToParent).State.Index);
    }

    [Fact]
    public void A_decline_without_reason_and_a_cancelled_confirmation_send_nothing()
    {
        var topBar = RenderTopBar(Sample.Analysis(WaitingForApproval), TopBarView.Approval);
        Click(topBar, "Decline");
        // Confirming a decline with no reason typed must close the modal without sending a
        // request.
        topBar.Find(".blazored-modal button.btn-primary").Click();
        Click(topBar, "Get search volumes");
        // The secondary button cancels the confirmation that 'Get search volumes' asks for.
        topBar.Find(".blazored-modal button.btn-secondary").Click();

        topBar.WaitForAssertion(() => Assert.Empty(topBar.FindAll(".blazored-modal")));
        // The log must hold only the first user-list load, so neither the decline nor the
        // cancelled action sent anything.
        Assert.Equal(new[] { "GET Users" }, Backend.Sent.Select(request => request.Call));
        Assert.Empty(_handedToParent);
    }
}
