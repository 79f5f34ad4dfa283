/*
 * A Blazor form, built by hand in BuildRenderTree, that collects an anchor template's text and
 * language code and passes them upward through OnFormSubmitted. EditForm takes Input as its model.
 * Each field reads from Input through Value and writes back to it through its ValueChanged
 * callback, so Input is the only state. Submit runs only after the parent's callback has
 * completed.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Analyses.WebUI.Components.Forms;

/// <summary>
/// A template and its language. Submitting hands the input to the parent and clears the form.
/// </summary>
public class AnchorTemplateForm : ComponentBase
{
    [Inject] private IStringLocalizer<App> _localizer { get; set; } = default!;

    [Parameter] public EventCallback<AnchorTemplateFormInput> OnFormSubmitted { get; set; }

    private AnchorTemplateFormInput Input { get; set; } = new();

    /// <summary>
    /// The parent receives the very instance that is then dropped, not a copy, so it may keep it:
    /// the form never writes to it again. Swapping in a new object also gives EditForm a new Model,
    /// which makes it build a fresh EditContext. If the parent's callback throws, the swap is
    /// skipped and the entered values stay.
    /// </summary>
    private async Task Submit()
    {
        await OnFormSubmitted.InvokeAsync(Input);
        Input = new AnchorTemplateFormInput();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddAttribute(1, "Model", Input);
        // There is no validator component inside the form, so validation finds no errors. Every
        // submit therefore reaches Submit, even one whose Template is null or empty.
        builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
        // The EditContext passed to the fragment is ignored; the fields bind straight to Input.
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(_ => form =>
        {
            form.OpenElement(4, "label");
            form.AddContent(5, _localizer["GenericAnchorTemplateForm.Template"].Value);
            form.CloseElement();
            form.OpenComponent<InputText>(6);
            form.AddAttribute(7, "class", "form-control");
            form.AddAttribute(8, "Value", Input.Template);
            form.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Template = value));
            // InputText needs ValueExpression to identify the field it edits, and throws without
            // one.
            form.AddAttribute(10, "ValueExpression", (Expression<Func<string?>>)(() => Input.Template));
            form.CloseComponent();

            form.OpenElement(11, "label");
            form.AddContent(12, _localizer["GenericAnchorTemplateForm.Language"].Value);
            form.CloseElement();
            form.OpenComponent<InputSelect<string>>(13);
            form.AddAttribute(14, "class", "form-select");
            // "da" is both the only option and the default in AnchorTemplateFormInput, so the
            // select starts with that option chosen.
            form.AddAttribute(15, "Value", Input.LanguageCode);
            form.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.LanguageCode = value));
            form.AddAttribute(17, "ValueExpression", (Expression<Func<string>>)(() => Input.LanguageCode));
            form.AddAttribute(18, "ChildContent", (RenderFragment)(options =>
            {
                options.OpenElement(19, "option");
                options.AddAttribute(20, "value", "da");
                options.AddContent(21, _localizer["GenericAnchorTemplateForm.LanguageSelect.Danish"].Value);
                options.CloseElement();
            }));
            form.CloseComponent();

            form.OpenElement(22, "button");
            form.AddAttribute(23, "type", "submit");
            form.AddAttribute(24, "class", "btn btn-primary mt-2");
            form.AddContent(25, _localizer["GenericAnchorTemplateForm.Submit"].Value);
            form.CloseElement();
        }));
        builder.CloseComponent();
    }

    public class AnchorTemplateFormInput
    {
        public string? Template { get; set; }
        public string LanguageCode { get; set; } = "da";
    }
}
