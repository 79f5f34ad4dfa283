/*
 * Hosts each step of the remote sign-in flow under /authentication/{action} and is open to users
 * who are not signed in. The route value goes straight to RemoteAuthenticatorView, which runs the
 * step it names. The app's base address is captured during initialization, so the logout content
 * built later during rendering can send the browser to the Auth0 logout endpoint with a return
 * address back to this app.
 */
using Analyses.WebUI.Services;
using Blazored.LocalStorage;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Analyses.WebUI.Pages;

[AllowAnonymous]
[Route("/authentication/{action}")]
public class Authentication : ComponentBase
{
    [Inject] private IConfiguration _configuration { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private NavigationManager _navigation { get; set; }
    [Inject] private IToastService _toastService { get; set; }
    [Inject] private ILocalStorageService _localStorageService { get; set; }
    [Inject] private IModalService _modalService { get; set; }
    [Inject] private BackendApiService _backendApiService { get; set; }
    [Inject] private IStringLocalizer<App> _localizer { get; set; }
    [Inject] private IJSRuntime _js { get; set; }
    [Inject] private HttpClient _httpClient { get; set; }

    [Parameter] public string? Action { get; set; }

    string Url { get; set; }

    protected override Task OnInitializedAsync()
    {
        // The base address is read once here. Initialization finishes synchronously before the
        // first render, so Url is already set when the LogOut fragment runs.
        Url = _navigation.BaseUri;
        return base.OnInitializedAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RemoteAuthenticatorView>(0);
        builder.AddAttribute(1, "Action", Action);
        // This replaces the view's default logout content. Rendering it draws nothing and
        // navigates to {authority}/v2/logout with the configured client id and Url as returnTo.
        builder.AddAttribute(2, "LogOut", (RenderFragment)(_ =>
        {
            var authority = _configuration["Auth0:Authority"];
            var clientId = _configuration["Auth0:ClientId"];
            _navigationManager.NavigateTo($"{authority}/v2/logout?client_id={clientId}&returnTo={Url}");
        }));
        builder.CloseComponent();
    }
}
