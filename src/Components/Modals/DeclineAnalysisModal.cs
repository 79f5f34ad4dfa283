using Microsoft.AspNetCore.Components.Rendering;

namespace Analyses.WebUI.Components.Modals;

/// <summary>
/// Asks for the reason of a decline; OK closes with the reason, which stays null until something
/// is typed.
/// </summary>
public class DeclineAnalysisModal : ModalBase
{
    private string? Reason { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        AddTextArea(builder, 0, "Modals.DeclineAnalysis.Form.Reason", null, Reason, value => Reason = value);
        AddButtons(builder, 1, "Modals.DeclineAnalysis.Ok", () => ModalInstance.CloseAsync(Reason), "Modals.DeclineAnalysis.Cancel");
    }
}
