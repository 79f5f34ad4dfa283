/*
 * Loads a key-phrase analysis and then its website, and shows the top bar and comment box to users
 * who hold one of three roles. The page owns the analysis, the view and the read-only flag, and
 * passes them down as parameters. Both children return changed analyses through
 * UpdateKeyPhraseAnalysis, and the top bar also reports read-only changes. Each callback
 * re-renders the page, so the new values flow back down.
 */
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.Contract.Api.Websites;
using Analyses.WebUI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Net.Http.Json;

namespace Analyses.WebUI.Pages;

/// <summary>
/// The key-phrasing, approval and finished views of an analysis. The top bar's view and title
/// follow the analysis's state, also when the top bar hands back a changed analysis.
/// </summary>
[Route("/Analysis/{analysisId:guid}/keyPhrases")]
public class AnalysisKeyPhrases : ComponentBase
{
    #region Injects
    [Inject] private IStringLocalizer<App> _localizer { get; set; } = null!;
    [Inject] private HttpClient _httpClient { get; set; } = null!;
    #endregion
    #region Parameters
    [Parameter] public Guid AnalysisId { get; set; }
    #endregion
    #region Private properties
    KeyPhraseAnalysisApiModel? KeyPhraseAnalysis { get; set; }
    WebsiteDetailApiModel? Website { get; set; }
    private TopBarView View { get; set; }
    private bool IsReadOnly { get; set; }
    #endregion
    #region Lifecycle methods
    /// <summary>
    /// Runs on first load and again whenever AnalysisId changes. The website request needs the
    /// analysis first, because that is where the website id comes from. GetFromJsonAsync throws on
    /// an error status. A JSON null leaves both models unset, so the loader keeps showing.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var analysisResult = await _httpClient.GetFromJsonAsync<KeyPhraseAnalysisApiModel>("KeyPhraseAnalyses/" + AnalysisId.ToString());
        if (analysisResult is not null)
        {
            UpdateKeyPhraseAnalysis(analysisResult);

            // UpdateKeyPhraseAnalysis has just set KeyPhraseAnalysis, hence the null-forgiving
            // operator.
            var websiteResult = await _httpClient.GetFromJsonAsync<WebsiteDetailApiModel>("Websites/" + KeyPhraseAnalysis!.Website.Id.ToString());
            if (websiteResult is not null)
            {
                Website = websiteResult;
            }
        }

        await base.OnParametersSetAsync();
    }
    #endregion
    #region Helper methods
    /// <summary>
    /// Waiting for approval gives the approval view, read-only until the reviewer enables
    /// editing; finished gives the read-only finished view; any other state the key-phrasing view.
    /// </summary>
    private void UpdateKeyPhraseAnalysis(KeyPhraseAnalysisApiModel analysis)
    {
        var view = analysis.State.Index switch
        {
            (int)KeyPhraseAnalysisState.WaitingForApproval => TopBarView.Approval,
            (int)KeyPhraseAnalysisState.Finished => TopBarView.Finished,
            _ => TopBarView.KeyPhrasing
        };
        // View's default value may already equal the new view, so the null check forces read-only
        // to be set on the first load. After that, IsReadOnly is reset only when the view changes.
        // For example, a reviewer who enabled editing in the approval view stays editable after
        // saving a comment, because the state is still WaitingForApproval. Approving moves to
        // Finished, which changes the view and makes the page read-only again.
        if (KeyPhraseAnalysis is null || view != View)
        {
            IsReadOnly = view != TopBarView.KeyPhrasing;
        }

        View = view;
        KeyPhraseAnalysis = analysis;
    }

    /// <summary>
    /// Picks the localizer key for the top bar's title from the current view.
    /// </summary>
    private string TitleLabel() => View switch
    {
        TopBarView.Approval => "AnalysisApproval.Title",
        TopBarView.Finished => "AnalysisFinish.Title",
        _ => "AnalysisKeyPhrasing.Title"
    };
    #endregion
    #region Render tree
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, _localizer["Titles.KeyPhrases"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<AuthorizeView>(3);
        // AuthorizeView takes a comma-separated list and admits a user who has any one of these
        // roles.
        builder.AddAttribute(4, "Roles", "analysis:keyphraseanalysis:filtering, analysis:keyphraseanalysis:keyphrases, analysis:keyphraseanalysis:review");
        builder.AddAttribute(5, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content => content.AddContent(6, _localizer["Global.NoAccess"].Value)));
        // The authentication state is ignored. The method group reads the fields at render time,
        // so the content follows later changes.
        builder.AddAttribute(7, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
        builder.CloseComponent();
    }

    private void BuildAuthorizedContent(RenderTreeBuilder builder)
    {
        // Both requests must have finished before the top bar can render, because it needs both
        // models.
        if (KeyPhraseAnalysis is null || Website is null)
        {
            builder.OpenComponent<Loader>(10);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<AnalysisTopBar>(11);
        builder.AddAttribute(12, "TitleLabel", TitleLabel());
        builder.AddAttribute(13, "TopBarView", View);
        builder.AddAttribute(14, "KeyPhraseAnalysis", KeyPhraseAnalysis);
        builder.AddAttribute(15, "Website", Website);
        // Creating the callback with this as the receiver re-renders this page after the update,
        // which hands the top bar its new view, title and read-only flag.
        builder.AddAttribute(16, "OnAnalysisUpdated", EventCallback.Factory.Create<KeyPhraseAnalysisApiModel>(this, UpdateKeyPhraseAnalysis));
        builder.AddAttribute(17, "IsReadOnly", IsReadOnly);
        // Only the top bar changes the flag here; UpdateKeyPhraseAnalysis keeps that value for as
        // long as the view stays the same.
        builder.AddAttribute(18, "OnReadOnlyUpdated", EventCallback.Factory.Create<bool>(this, value => IsReadOnly = value));
        builder.CloseComponent();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "container-fluid");
        builder.OpenComponent<AnalysisComment>(21);
        builder.AddAttribute(22, "KeyPhraseAnalysis", KeyPhraseAnalysis);
        builder.AddAttribute(23, "OnKeyPhraseAnalysisUpdated", EventCallback.Factory.Create<KeyPhraseAnalysisApiModel>(this, UpdateKeyPhraseAnalysis));
        builder.CloseComponent();
        builder.CloseElement();
    }
    #endregion
}
