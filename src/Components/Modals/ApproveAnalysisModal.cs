using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Analyses.WebUI.Components.Modals;

/// <summary>
/// Asks for the recommended budget, starting from the existing one; OK closes with the budget as
/// a boxed decimal.
/// </summary>
public class ApproveAnalysisModal : ModalBase
{
    [Parameter] public decimal ExistingRecommendedBudget { get; set; }

    private decimal RecommendedBudget { get; set; }

    protected override void OnInitialized() => RecommendedBudget = ExistingRecommendedBudget;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddContent(1, _localizer["Modals.ApproveAnalysis.Form.RecommendedBudget"].Value);
        builder.CloseElement();
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "number");
        builder.AddAttribute(4, "class", "form-control");
        // A number input always speaks the invariant culture, whatever the UI language.
        builder.AddAttribute(5, "value", BindConverter.FormatValue(RecommendedBudget, CultureInfo.InvariantCulture));
        builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => RecommendedBudget = value, RecommendedBudget, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        AddButtons(builder, 7, "Modals.ApproveAnalysis.Ok", () => ModalInstance.CloseAsync(RecommendedBudget), "Modals.ApproveAnalysis.Cancel");
    }
}
