/*
 * Renders the root page, which only sets the browser tab title from the localized Titles.Index
 * resource and draws no visible markup.
 */
using Analyses.WebUI.Services;
using Blazored.LocalStorage;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Analyses.WebUI.Pages
{
    [Route("/")]
    public class Index : ComponentBase
    {
        [Inject] private NavigationManager _navigation { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private ILocalStorageService _localStorageService { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        [Inject] private BackendApiService _backendApiService { get; set; }
        [Inject] private IStringLocalizer<App> _localizer { get; set; }
        [Inject] private IJSRuntime _js { get; set; }
        [Inject] private HttpClient _httpClient { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The lambda writes the text as PageTitle's child content. .Value is the resolved
            // string, and IStringLocalizer falls back to the key name itself when the resource has
            // no entry for it.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, _localizer["Titles.Index"].Value)));
            builder.CloseComponent();
        }
    }
}
