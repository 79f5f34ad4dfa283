// Replacement of the Blazored.Modal library, which the registry here does not serve: a modal
// service that shows a component with its parameters and title in the container below, and a
// Result that completes when the modal is closed with data or cancelled.
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazored.Modal
{
    public class ModalParameters : Dictionary<string, object?>
    {
    }

    public class ModalResult
    {
        public bool Cancelled { get; private init; }
        public object? Data { get; private init; }

        public static ModalResult Ok(object? data = null) => new() { Data = data };
        public static ModalResult Cancel() => new() { Cancelled = true };
    }

    /// <summary>
    /// One open modal. The container cascades it to the shown component, which closes it with
    /// CloseAsync or CancelAsync.
    /// </summary>
    public class BlazoredModalInstance : IModalReference
    {
        private readonly TaskCompletionSource<ModalResult> _result = new();

        internal BlazoredModalInstance(string title, Type componentType, ModalParameters parameters)
        {
            Title = title;
            ComponentType = componentType;
            Parameters = parameters;
        }

        internal string Title { get; }
        internal Type ComponentType { get; }
        internal ModalParameters Parameters { get; }
        internal event Action<BlazoredModalInstance>? Closed;

        public Task<ModalResult> Result => _result.Task;

        public Task CloseAsync(object? data = null) => Close(ModalResult.Ok(data));

        public Task CancelAsync() => Close(ModalResult.Cancel());

        private Task Close(ModalResult result)
        {
            Closed?.Invoke(this);
            _result.TrySetResult(result);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Cascades the modal service to its child content and renders every open modal above it.
    /// </summary>
    public class CascadingBlazoredModal : ComponentBase, IDisposable
    {
        [Inject] private IModalService _modalService { get; set; } = default!;
        [Parameter] public RenderFragment? ChildContent { get; set; }

        private readonly List<BlazoredModalInstance> _openModals = new();

        protected override void OnInitialized() => ((ModalService)_modalService).ModalRequested += Open;

        private void Open(BlazoredModalInstance modal)
        {
            modal.Closed += closed => InvokeAsync(() =>
            {
                _openModals.Remove(closed);
                StateHasChanged();
            });
            InvokeAsync(() =>
            {
                _openModals.Add(modal);
                StateHasChanged();
            });
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<IModalService>>(0);
            builder.AddAttribute(1, "Value", _modalService);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", ChildContent);
            builder.CloseComponent();

            foreach (var modal in _openModals)
            {
                // Each modal is an overlay, a dialog box and a title, with no close button and
                // nothing bound to clicks on the overlay; Blazored.Modal by default shows a close
                // button and cancels on a background click, so here only the shown component's
                // CloseAsync or CancelAsync closes it.
                builder.OpenElement(4, "div");
                builder.SetKey(modal);
                builder.AddAttribute(5, "class", "blazored-modal-overlay");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "blazored-modal");
                builder.AddAttribute(8, "role", "dialog");
                builder.OpenElement(9, "h5");
                builder.AddAttribute(10, "class", "blazored-modal-title");
                builder.AddContent(11, modal.Title);
                builder.CloseElement();
                builder.OpenComponent<CascadingValue<BlazoredModalInstance>>(12);
                builder.AddAttribute(13, "Value", modal);
                builder.AddAttribute(14, "IsFixed", true);
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent(16, modal.ComponentType);
                    foreach (var parameter in modal.Parameters)
                    {
                        content.AddAttribute(17, parameter.Key, parameter.Value);
                    }
                    content.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        public void Dispose() => ((ModalService)_modalService).ModalRequested -= Open;
    }
}

namespace Blazored.Modal.Services
{
    public interface IModalReference
    {
        Task<ModalResult> Result { get; }
    }

    public interface IModalService
    {
        IModalReference Show<TComponent>(string title) where TComponent : IComponent;
        IModalReference Show<TComponent>(string title, ModalParameters parameters) where TComponent : IComponent;
    }

    public class ModalService : IModalService
    {
        internal event Action<BlazoredModalInstance>? ModalRequested;

        public IModalReference Show<TComponent>(string title) where TComponent : IComponent
            => Show<TComponent>(title, new ModalParameters());

        public IModalReference Show<TComponent>(string title, ModalParameters parameters) where TComponent : IComponent
        {
            var modal = new BlazoredModalInstance(title, typeof(TComponent), parameters);
            ModalRequested?.Invoke(modal);
            return modal;
        }
    }
}
