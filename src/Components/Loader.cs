/*
 * Renders a single empty spinner-border div with role status; it takes no parameters.
 * AnalysisKeyPhrases shows it until its data is loaded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Analyses.WebUI.Components;

/// <summary>
/// A spinner shown while data loads.
/// </summary>
public class Loader : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "spinner-border");
        builder.AddAttribute(2, "role", "status");
        builder.CloseElement();
    }
}
