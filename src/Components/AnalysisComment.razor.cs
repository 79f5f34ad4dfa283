/*
 * Renders a key phrase analysis's comment as a Blazor card with an edit button, or a Loader while
 * no analysis is set. The button opens EditCommentModal seeded with the current comment. A
 * confirmed result is sent as a PUT to the analysis's comment endpoint. The model the backend
 * returns is handed to the parent through OnKeyPhraseAnalysisUpdated. The component never assigns
 * KeyPhraseAnalysis itself, so the card shows the new text only after the parent passes the
 * updated model back in.
 */
using System.Net.Http.Json;
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.WebUI.Components.Modals;
using Blazored.LocalStorage;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Analyses.WebUI.Services;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Analyses.WebUI.Components;
/// <summary>
/// Builds its markup by hand in BuildRenderTree rather than from a Razor template.
/// </summary>
public class AnalysisComment: ComponentBase
{
    [Parameter]
    public KeyPhraseAnalysisApiModel? KeyPhraseAnalysis { get; set; }
    /// <summary>
    /// The only way a saved comment leaves this component; it receives the model returned by the
    /// backend, not the locally edited text.
    /// </summary>
    [Parameter]
    public EventCallback<KeyPhraseAnalysisApiModel> OnKeyPhraseAnalysisUpdated { get; set; }
    
    #region Inject
    [Inject]
    NavigationManager _navigation { get; set; } = null!;

    [Inject]
    IToastService _toastService { get; set; } = null!;

    [Inject]
    ILocalStorageService _localStorageService { get; set; } = null!;

    [Inject]
    IModalService _modalService { get; set; }  = null!;
    
    [Inject]
    BackendApiService _backendApiService { get; set; }  = null!;
    
    [Inject]
    IStringLocalizer<App> _localizer { get; set; }  = null!;
    
    [Inject]
    IJSRuntime _js { get; set; } = default!;
    
    [Inject]
    HttpClient _httpClient { get; set; } = default!;

    #endregion
    
    /// <summary>
    /// Runs on the edit button click and returns early on a missing analysis, a cancelled modal or
    /// a failed save.
    /// </summary>
    private async Task OpenEditCommentModal()
    {
        if (KeyPhraseAnalysis is null)
        {
            return;
        }
        
        ModalParameters parameters = new ModalParameters();
        // Blazored.Modal matches this key by name to a parameter of the modal component.
        parameters.Add("CurrentComment", KeyPhraseAnalysis.Comment);
        ModalResult result = await _modalService.Show<EditCommentModal>(_localizer["Modals.EditComment.Title"], parameters).Result;
        
        if (result.Cancelled) return;
        
        // Null or non-string result data becomes an empty string, so the backend receives ""
        // rather than null.
        string comment = result.Data as string ?? "";
        
        UpdateKeyPhraseAnalysisCommentApiModel updateKeyPhraseAnalysisCommentModel = new UpdateKeyPhraseAnalysisCommentApiModel
        {
            Comment = comment
        };

        KeyPhraseAnalysisApiModel? updatedKeyPhraseAnalysis =
            await _backendApiService.PutAsync<UpdateKeyPhraseAnalysisCommentApiModel, KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/comment", updateKeyPhraseAnalysisCommentModel);

        // On a null response the method stops here, so the parent is not notified and no message
        // is shown.
        if (updatedKeyPhraseAnalysis is null)
        {
            //fail
            return;
        }

        await UpdateKeyPhraseAnalysis(updatedKeyPhraseAnalysis);
    }

    private async Task UpdateKeyPhraseAnalysis(KeyPhraseAnalysisApiModel keyPhraseAnalysis)
    {
        await OnKeyPhraseAnalysisUpdated.InvokeAsync(keyPhraseAnalysis);
    }

    /// <summary>
    /// Sequence numbers are tied to source positions, so the optional comment block (14 to 22)
    /// keeps the same numbers whether or not it is present.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (KeyPhraseAnalysis is null)
        {
            builder.OpenComponent<Loader>(0);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "card");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body comment-card");

        builder.OpenElement(5, "h5");
        builder.AddAttribute(6, "class", "card-title");
        builder.AddContent(7, _localizer["AnalysisFiltering.CommentTitle"].Value);
        builder.AddMarkupContent(8, "\n                ");
        builder.OpenElement(9, "button");
        // Creating the callback with this as receiver makes the component re-render after the
        // async handler finishes.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenEditCommentModal));
        builder.AddAttribute(11, "class", "btn btn-primary edit-comment");
        builder.AddAttribute(12, "type", "button");
        builder.AddMarkupContent(13, "<span class=\"oi oi-pencil\" aria-hidden=\"true\"></span>");
        builder.CloseElement();
        builder.CloseElement();

        // Only a null comment skips the block; an empty string still renders an empty paragraph.
        if (KeyPhraseAnalysis.Comment != null)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "row");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col");
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "comment-output");
            builder.AddContent(20, KeyPhraseAnalysis.Comment);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
