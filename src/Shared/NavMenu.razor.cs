/*
 * Code-behind for the navigation menu: a collapse flag, flipped by ToggleNavMenu, becomes the
 * menu's CSS class, and sign-in and sign-out are started by navigating to the authentication
 * routes. Sign-out must first store sign-out state before it navigates.
 */
using Analyses.WebUI.Services;
using Analyses.WebUI.Services.BackendApiClient;
using Blazored.LocalStorage;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ROGCore.Common;
using System.Net.Http.Json;
using System.Text.Json;

namespace Analyses.WebUI.Shared
{
    public partial class NavMenu
    {
        [Inject] protected SignOutSessionStateManager _signOutManager { get; set; }
        [Inject] protected NavigationManager _navigationManager { get; set; }
        [Inject] protected NavigationManager _navigation { get; set; }
        [Inject] protected IToastService _toastService { get; set; }
        [Inject] protected ILocalStorageService _localStorageService { get; set; }
        [Inject] protected IModalService _modalService { get; set; }
        [Inject] protected BackendApiService _backendApiService { get; set; }
        [Inject] protected IStringLocalizer<App> _localizer { get; set; }
        [Inject] protected IJSRuntime _js { get; set; }
        [Inject] protected HttpClient _httpClient { get; set; }

        /// <summary>
        /// Starts true, so the menu first renders collapsed.
        /// </summary>
        private bool collapseNavMenu = true;

        /// <summary>
        /// While collapsed this yields "collapse"; otherwise null, which adds no class.
        /// </summary>
        private string NavMenuCssClass => collapseNavMenu ? "collapse" : null;

        private void ToggleNavMenu()
        {
            collapseNavMenu = !collapseNavMenu;
        }

        async Task BeginSignOut(MouseEventArgs args)
        {
            // Awaited before navigating, because the logout route checks this stored state to
            // accept the sign-out.
            await _signOutManager.SetSignOutState();

             // forceLoad false keeps routing inside the app, and replace false adds a history
             // entry.
             _navigationManager.NavigateTo("authentication/logout", false, false);
        }

        async Task BeginLogin()
        {
            // Login needs no stored state, so it only navigates, with the same flags as logout.
            _navigationManager.NavigateTo("authentication/login", false, false);
        }
    }
}
