using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Analyses.WebUI.Components.Modals;

/// <summary>
/// Edits the analysis comment; OK closes with the edited comment as a string.
/// </summary>
public class EditCommentModal : ModalBase
{
    [Parameter] public string? CurrentComment { get; set; }

    private string? Comment { get; set; }

    protected override void OnInitialized() => Comment = CurrentComment;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        AddTextArea(builder, 0, null, "Modals.EditComment.CommentPlaceholder", Comment, value => Comment = value);
        AddButtons(builder, 1, "Modals.EditComment.Ok", () => ModalInstance.CloseAsync(Comment), "Modals.EditComment.Cancel");
    }
}
