/*
 * A base for Blazored modals that supplies shared markup through helpers instead of a render tree
 * of its own. A derived modal calls AddButtons or AddTextArea inside its BuildRenderTree, passing
 * one sequence number per call. Each helper opens a region, so its inner sequence numbers start at
 * 0 without clashing with the caller's numbers.
 */
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Analyses.WebUI.Components.Modals;

/// <summary>
/// What the app's modals share: the modal they are shown in, the localizer, and the confirm and
/// cancel buttons. Cancel cancels the modal; the confirm action closes it itself.
/// </summary>
public abstract class ModalBase : ComponentBase
{
    [Inject] protected IStringLocalizer<App> _localizer { get; set; } = default!;

    /// <summary>
    /// Blazored.Modal cascades this instance to content shown in a modal. AddButtons reads it while
    /// rendering, so a derived modal must be opened through the modal service.
    /// </summary>
    [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; } = default!;

    protected void AddButtons(RenderTreeBuilder builder, int sequence, string confirmKey, Func<Task> confirm, string cancelKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "btn-group mt-2");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "btn btn-primary");
        // Wrapping confirm with this as the receiver re-renders the modal after the action
        // completes.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, confirm));
        builder.AddContent(6, _localizer[confirmKey].Value);
        builder.CloseElement();
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "btn btn-secondary");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalInstance.CancelAsync));
        builder.AddContent(11, _localizer[cancelKey].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A labelled text area whose text is read on every keystroke.
    /// </summary>
    protected void AddTextArea(RenderTreeBuilder builder, int sequence, string? labelKey, string? placeholderKey, string? text, Action<string?> textChanged)
    {
        builder.OpenRegion(sequence);
        if (labelKey is not null)
        {
            builder.OpenElement(0, "label");
            builder.AddContent(1, _localizer[labelKey].Value);
            builder.CloseElement();
        }
        builder.OpenElement(2, "textarea");
        builder.AddAttribute(3, "class", "form-control");
        if (placeholderKey is not null)
        {
            builder.AddAttribute(4, "placeholder", _localizer[placeholderKey].Value);
        }
        builder.AddAttribute(5, "value", text);
        // Using oninput rather than onchange calls textChanged on each keystroke; the binder
        // converts the element's value to a string first.
        builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder(this, textChanged, text));
        // This is the same call that @bind produces. It tells the renderer that the handler keeps
        // value current, so diffing does not overwrite what the browser already shows.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseRegion();
    }
}
