/*
 * Renders one button that asks the backend to recompute optimizations for the website whose id
 * comes from the route. The button is shown only to an authorized user who is also in the
 * "rogcore:admin" role. Clicking it posts to websiteOptimizations/{WebsiteId}. A non-null response
 * raises a localized success toast.
 */
using Analyses.Contract.Api.Optimizations;
using Analyses.WebUI.Components.Forms;
using Analyses.WebUI.Services;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ROGCore.Blazor.Common;
using ROGCore.Common;
using Blazored.LocalStorage;
using System.Net.Http;

namespace Analyses.WebUI.Pages
{
    [Route("/Optimizations/{websiteId:guid}")]
    public class Optimizations : ComponentBase
    {
        /// <summary>
        /// Filled from the {websiteId:guid} route segment, so it always holds a parsed Guid when
        /// the page renders.
        /// </summary>
        [Parameter]
        public Guid WebsiteId { get; set; }

        [Inject]
        private NavigationManager _navigation { get; set; } = default!;

        [Inject]
        private IToastService _toastService { get; set; } = default!;

        [Inject]
        private ILocalStorageService _localStorageService { get; set; } = default!;

        [Inject]
        private IModalService _modalService { get; set; } = default!;

        [Inject]
        private BackendApiService _backendApiService { get; set; } = default!;

        [Inject]
        private IStringLocalizer<App> _localizer { get; set; } = default!;

        [Inject]
        private IJSRuntime _js { get; set; } = default!;

        [Inject]
        private HttpClient _httpClient { get; set; } = default!;


        /// <summary>
        /// The POST sends no body, so WebsiteId alone identifies the target. A null result ends the
        /// method with no toast and no error message.
        /// </summary>
        private async Task ReRunOptimizationsForWebsite()
        {
            var operation = await _backendApiService.PostAsync<WebsiteOptimizationApiModel>($"websiteOptimizations/{WebsiteId}");

            if (operation is not null)
            {
                _toastService.ShowSuccess(_localizer["Toast.Success"]);
            }
         
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            // AuthorizeView calls this fragment only for authenticated users. The role check
            // inside returns before adding anything, so other users see an empty area, not a
            // message.
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                if (!context.User.IsInRole("rogcore:admin"))
                {
                    return;
                }

                content.OpenElement(2, "button");
                // Passing this as the receiver makes the component re-render after the handler's
                // task completes.
                content.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReRunOptimizationsForWebsite));
                content.AddAttribute(4, "class", "btn btn-primary");
                content.AddContent(5, _localizer["Optimizations.ReCalculateOptimizations"].Value);
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
