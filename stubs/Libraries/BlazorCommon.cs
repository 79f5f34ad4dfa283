// Replacement of the Blazor.Common library, which is not fetched: the confirmation modal.
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazor.Common.Modals
{
    /// <summary>
    /// Confirm closes the modal as OK, cancel cancels it. The texts may be any object, such as a
    /// localized string.
    /// </summary>
    public class AreYouSureModal : ComponentBase
    {
        [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; } = default!;
        [Parameter] public object? ConfirmButtonText { get; set; }
        [Parameter] public object? CancelButtonText { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-primary");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create(this, () => ModalInstance.CloseAsync()));
            builder.AddContent(3, ConfirmButtonText?.ToString());
            builder.CloseElement();
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "btn btn-secondary");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, ModalInstance.CancelAsync));
            builder.AddContent(7, CancelButtonText?.ToString());
            builder.CloseElement();
        }
    }
}
