// Replacement of the ROGCore.Common and ROGCore.Blazor.Common libraries, which are not fetched:
// the API gateway contract and its results, the delayed input and the paged API answer that the
// app uses.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ROGCore.Common
{
    public class ApiPageModel<T>
    {
        public T Data { get; set; } = default!;
    }
}

namespace ROGCore.Blazor.Common.Infrastructure
{
    public class ApiResult
    {
        public bool Succeeded { get; set; }
        public string? ErrorMessage { get; set; }
    }

    public class ApiResult<T> : ApiResult
    {
        public T? Result { get; set; }
    }

    public interface IApiGateway
    {
        Task<ApiResult<TResponse>> GetAsync<TResponse>(string path);
        Task<ApiResult<TResponse>> DeleteAsync<TResponse>(string path);
        Task<ApiResult> DeleteAsync(string path);
        Task<ApiResult<TResponse>> PutAsync<TRequest, TResponse>(string path, TRequest requestModel);
        Task<ApiResult> PutAsync<TRequest>(string path, TRequest requestModel);
        Task<ApiResult<TResponse>> PutAsync<TResponse>(string path);
        Task<ApiResult<TResponse>> PostAsync<TRequest, TResponse>(string path, TRequest requestModel);
        Task<ApiResult<TResponse>> PostAsync<TResponse>(string path);
        Task<ApiResult> PostAsync(string path);
        Task<ApiResult> PostAsync<TRequest>(string path, TRequest requestModel);
    }
}

namespace ROGCore.Blazor.Common.Components
{
    /// <summary>
    /// A text input that reports its value once typing has paused.
    /// </summary>
    public class DelayedAutoSubmitInput : ComponentBase, IDisposable
    {
        private static readonly TimeSpan Pause = TimeSpan.FromMilliseconds(500);
        private CancellationTokenSource? _typing;
        private string? _value;

        [Parameter] public string? Placeholder { get; set; }
        [Parameter] public string? PrefilledValue { get; set; }
        [Parameter] public EventCallback<string> ValueChangedTo { get; set; }

        protected override void OnParametersSet() => _value ??= PrefilledValue;

        private async Task Typed(ChangeEventArgs args)
        {
            _value = args.Value?.ToString() ?? "";
            _typing?.Cancel();
            _typing = new CancellationTokenSource();
            var typing = _typing.Token;
            try
            {
                await Task.Delay(Pause, typing);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            await ValueChangedTo.InvokeAsync(_value);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", "form-control");
            builder.AddAttribute(2, "placeholder", Placeholder);
            builder.AddAttribute(3, "value", _value);
            builder.AddAttribute(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Typed));
            builder.CloseElement();
        }

        public void Dispose() => _typing?.Cancel();
    }
}
