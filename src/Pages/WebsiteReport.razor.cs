/*
 * Shows, for one website, a list of page URLs with their HTTP status codes, loaded once from
 * websites/{id}/report when the page initializes. The fetched report is stored in Report, and its
 * page entries are then copied into pageReportsList, which is what the render reads. If the fetch
 * returns nothing, or the report has no page entries, the list stays empty and a localized
 * no-report message appears instead.
 */
using Analyses.Contract.Api.WebsiteReport;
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
    [Route("/Websites/{WebsiteId:guid}/report")]
    public class WebsiteReport : ComponentBase
    {
        [Inject] private NavigationManager _navigation { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private ILocalStorageService _localStorageService { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        [Inject] private BackendApiService _backendApiService { get; set; }
        [Inject] private IStringLocalizer<App> _localizer { get; set; }
        [Inject] private IJSRuntime _js { get; set; }
        [Inject] private HttpClient _httpClient { get; set; }

        WebsiteReportApiModel Report { get; set; }

        /// <summary>
        /// Bound from the route. The :guid constraint means a segment that is not a GUID never
        /// reaches this page.
        /// </summary>
        [Parameter]
        public Guid? WebsiteId { get; set; }

        List<PageReportApiModel> pageReportsList = new List<PageReportApiModel>();

        protected async override Task OnInitializedAsync()
        {
            var report = await _backendApiService.GetAsync<WebsiteReportApiModel>($"websites/{WebsiteId}/report");
            if (report != null)
                UpdateReport(report);

            // This runs even when the fetch returned null. In that case Report is still unset and
            // the list is left empty.
            ReportDetails();
        }

        void UpdateReport(WebsiteReportApiModel websiteReport)
        {
            Report = websiteReport;
        }

        void ReportDetails()
        {
            if ((Report != null) && (Report.PageReports != null))
            {
                // The list is cleared before copying so that repeated calls do not duplicate
                // entries.
                pageReportsList.Clear();
                foreach (PageReportApiModel pageReport in Report.PageReports)
                {
                    pageReportsList.Add(pageReport);
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, _localizer["WebsiteReport.Title"].Value)));
            builder.CloseComponent();

            builder.OpenElement(3, "h1");
            builder.AddContent(4, _localizer["WebsiteReport.ReportPageTitle"].Value);
            builder.CloseElement();

            // Any entry leads to the list and an early return, so the no-report text is drawn only
            // when the list is empty.
            if (pageReportsList.Count > 0)
            {
                builder.OpenElement(5, "ul");
                builder.AddAttribute(6, "class", "list-group mt-5");
                foreach (var pageReport in pageReportsList)
                {
                    builder.OpenElement(7, "li");
                    builder.AddAttribute(8, "class", "list-group-item d-flex justify-content-between align-items-center");
                    builder.AddContent(9, pageReport.Url);
                    builder.OpenElement(10, "span");
                    // Every status code gets the red danger badge, whatever its value.
                    builder.AddAttribute(11, "class", "badge badge-primary badge-pill bg-danger");
                    builder.AddContent(12, pageReport.StatusCode);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                return;
            }

            builder.OpenElement(13, "p");
            builder.AddContent(14, _localizer["WebsiteReport.NoReport"].Value);
            builder.CloseElement();
        }
    }
}
