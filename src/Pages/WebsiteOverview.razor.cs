/*
 * Shows signed-in users a partner list on the left and a website list on the right. The selected
 * partner id and both search terms are kept in local storage and read back in OnInitializedAsync,
 * so the page reopens in the state the user left it in. Choosing a partner loads up to 200 of that
 * partner's websites. A website search loads up to 200 matches across all partners and drops the
 * partner choice when the results span other partners. Partner search only filters the already
 * loaded partner list in memory, and that list is fetched only for users in the rogcore:admin
 * role.
 */
using Analyses.Contract.Api.Websites;
using Analyses.WebUI.Services;
using Blazored.LocalStorage;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ROGCore.Blazor.Common;
using ROGCore.Blazor.Common.Components;
using ROGCore.Common;
using System.Security.Claims;

namespace Analyses.WebUI.Pages
{
    [Route("/Websites/")]
    public class WebsiteOverview : ComponentBase
    {
        /// <summary>
        /// These are the local storage keys, and each holds one piece of page state between visits.
        /// </summary>
        const string SelectedPartnerKey = "WebsiteOverviewSelectedPartner";
        const string SearchedPartnerTermKey = "WebsiteOverviewSearchedPartnerTerm";
        const string SearchedWebsiteTermKey = "WebsiteOverviewSearchedWebsiteTerm";

        [Inject] private NavigationManager _navigation { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private ILocalStorageService _localStorageService { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        [Inject] private BackendApiService _backendApiService { get; set; }
        [Inject] private IStringLocalizer<App> _localizer { get; set; }
        [Inject] private IJSRuntime _js { get; set; }
        [Inject] private HttpClient _httpClient { get; set; }

        List<PartnerApiModel> Partners { get; set; }
        /// <summary>
        /// The filter is recomputed on every read, so each render rebuilds the partner column from
        /// Partners and PartnerSearch. A null or empty term returns the Partners list itself.
        /// string.Contains compares ordinally and is case-sensitive, so the term "shop" does not
        /// match the name "Shop".
        /// </summary>
        List<PartnerApiModel> PartnersFiltered
        {
            get
            {
                if (string.IsNullOrEmpty(PartnerSearch))
                    return Partners;

                // A partner without a name does not match any search term.
                return Partners?.Where(x => x.Name != null && x.Name.Contains(PartnerSearch)).ToList();
            }
        }

        /// <summary>
        /// This holds whichever list was loaded last, either by partner selection or by website
        /// search, so each of the two replaces the other.
        /// </summary>
        ApiPageModel<List<WebsiteOverviewApiModel>> WebsitesPage { get; set; }
        /// <summary>
        /// Null means no partner is chosen, and the website column then shows each website's
        /// partner name.
        /// </summary>
        public Guid? SelectedPartnerId { get; set; }
        public string PartnerSearch { get; set; }
        public string WebsiteSearch { get; set; }

        /// <summary>
        /// Supplied by an authentication state provider higher in the component tree. It is awaited
        /// once during initialization to decide whether partners are loaded.
        /// </summary>
        [CascadingParameter] private Task<AuthenticationState> authenticationStateTask { get; set; }

        protected async override Task OnInitializedAsync()
        {
            // The value is read as a non-nullable Guid, and Blazored returns default for a missing
            // key, so a missing key gives Guid.Empty, which is treated below as no saved partner.
            var selectedPartnerId = await _localStorageService.GetItemAsync<Guid>(SelectedPartnerKey);
            PartnerSearch = await _localStorageService.GetItemAsync<string>(SearchedPartnerTermKey);
            var websiteSearchTerm = await _localStorageService.GetItemAsync<string>(SearchedWebsiteTermKey);
            // The saved search runs before the partner is restored. The search itself may remove
            // the saved partner key from storage, but selectedPartnerId was already read above, so
            // the partner is still restored afterwards and its list replaces the search results.
            if (!string.IsNullOrEmpty(websiteSearchTerm))
                await WebsiteSearchUpdated(websiteSearchTerm);


            var authState = await authenticationStateTask;
            var user = authState.User;
            // Only admins get the partner list. For anyone else Partners stays null, so the
            // partner column renders no entries and no saved partner is restored.
            if (user.Identity?.IsAuthenticated == true && user.IsInRole("rogcore:admin"))
            {
                Partners = await _backendApiService.GetAsync<List<PartnerApiModel>>($"Websites/partners");

                // SelectedPartnerId is still null at this point, so the equality check in
                // SelectPartner lets this call through.
                if (selectedPartnerId != Guid.Empty)
                    await SelectPartner(selectedPartnerId);
            }
        }

        /// <summary>
        /// A click on the partner that is already selected returns at once, with no fetch and no
        /// storage write. Otherwise the method replaces the website list with the first 200
        /// websites of that partner and saves the id. The current WebsiteSearch text is not sent
        /// with this request and stays in the input unchanged.
        /// </summary>
        async Task SelectPartner(Guid? partnerId)
        {
            if (SelectedPartnerId == partnerId)
                return;

            SelectedPartnerId = partnerId;
            // A null partnerId is formatted as an empty string, which gives "partnerId=" with no
            // value.
            WebsitesPage = await _backendApiService.GetAsync<ApiPageModel<List<WebsiteOverviewApiModel>>>($"websites?partnerId={SelectedPartnerId}&pageSize=200");
            await _localStorageService.SetItemAsync(SelectedPartnerKey, partnerId);
        }

        /// <summary>
        /// This only records and saves the term. The filtering happens in PartnersFiltered on the
        /// next render, which the EventCallback triggers after this task completes.
        /// </summary>
        async Task PartnerSearchUpdated(string searchTerm)
        {
            if (PartnerSearch == searchTerm)
                return;

            PartnerSearch = searchTerm;
            await _localStorageService.SetItemAsStringAsync(SearchedPartnerTermKey, searchTerm);
        }

        /// <summary>
        /// The search runs across all partners, not within the selected one. A term changed to
        /// empty still sends a request, with an empty search value.
        /// </summary>
        async Task WebsiteSearchUpdated(string searchTerm)
        {
            if (WebsiteSearch == searchTerm)
                return;

            WebsiteSearch = searchTerm;

            await _localStorageService.SetItemAsStringAsync(SearchedWebsiteTermKey, searchTerm);
            // The term is escaped, so characters such as & or # stay part of it.
            WebsitesPage = await _backendApiService.GetAsync<ApiPageModel<List<WebsiteOverviewApiModel>>>($"websites?pageSize=200&search={Uri.EscapeDataString(searchTerm)}");

            // If any result belongs to a partner other than the selected one, the selection is
            // dropped so the highlighted partner matches the list shown. For example, with partner
            // A selected, results holding one website of A and one of B clear the selection. With
            // no partner selected, any result that has a partner id also takes this branch.
            if (WebsitesPage != null && WebsitesPage.Data.Any(x => x.PartnerId != SelectedPartnerId))
            {
                SelectedPartnerId = null;

                // Removing the key keeps a reload from restoring a partner that no longer matches
                // the results.
                await _localStorageService.RemoveItemAsync(SelectedPartnerKey);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, _localizer["Titles.Websites"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<AuthorizeView>(3);
            // This content renders only for authorized users, and its User decides which
            // developer-only parts appear.
            builder.AddAttribute(4, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                var user = context.User;

                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "d-flex flex-row");

                // partner column
                content.OpenElement(7, "div");
                content.AddAttribute(8, "style", "width: 380px; cursor: pointer");
                content.AddAttribute(9, "class", "d-flex flex-column");

                content.OpenComponent<DelayedAutoSubmitInput>(10);
                content.AddAttribute(11, "Placeholder", _localizer["WebsiteOverview.SearchPartnerPlaceholder"].Value);
                // PrefilledValue puts the term restored from storage back into the input after a
                // reload.
                content.AddAttribute(12, "PrefilledValue", PartnerSearch);
                content.AddAttribute(13, "ValueChangedTo", EventCallback.Factory.Create<string>(this, PartnerSearchUpdated));
                content.CloseComponent();

                content.OpenElement(14, "div");
                content.AddAttribute(15, "class", "list-group list-group-flush border-bottom scrollarea");
                // PartnersFiltered is null until partners load, and stays null for users who are
                // not admins.
                if (PartnersFiltered != null)
                {
                    foreach (var partner in PartnersFiltered)
                    {
                        // The id is copied into a local so that each click handler captures the id
                        // of its own partner.
                        var partnerId = partner.Id;

                        content.OpenElement(16, "div");
                        content.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPartner(partnerId)));
                        // The selected partner gets Bootstrap's active class, which highlights it.
                        content.AddAttribute(18, "class", "list-group-item list-group-item-action py-3  " + (SelectedPartnerId == partnerId ? "active" : ""));

                        // Developers also see the raw partner id above the name.
                        if (user.IsInRole("rogcore:developer"))
                        {
                            content.OpenElement(19, "small");
                            content.AddAttribute(20, "class", "developer-only");
                            content.AddContent(21, partner.Id);
                            content.CloseElement();
                        }

                        content.OpenElement(22, "div");
                        content.AddAttribute(23, "class", "d-flex w-100 align-items-center justify-content-between");

                        content.OpenElement(24, "strong");
                        // A partner with a null or empty name is shown under a localized
                        // placeholder instead.
                        content.AddContent(25, string.IsNullOrEmpty(partner.Name) ? _localizer["WebsiteOverview.UnknownPartner"].Value : partner.Name);
                        content.CloseElement();

                        content.OpenElement(26, "small");
                        content.AddContent(27, _localizer["WebsiteOverview.WebsiteCount"].Value);
                        content.AddContent(28, " ");
                        content.AddContent(29, partner.WebsiteCount);
                        content.CloseElement();

                        content.CloseElement();
                        content.CloseElement();
                    }
                }
                content.CloseElement();
                content.CloseElement();

                // website column
                content.OpenElement(30, "div");
                content.AddAttribute(31, "class", "d-flex flex-column w-75 mh-100");

                content.OpenComponent<DelayedAutoSubmitInput>(32);
                content.AddAttribute(33, "PrefilledValue", WebsiteSearch);
                content.AddAttribute(34, "ValueChangedTo", EventCallback.Factory.Create<string>(this, WebsiteSearchUpdated));
                content.AddAttribute(35, "Placeholder", _localizer["WebsiteOverview.SearchForWebsitePlaceholder"].Value);
                content.CloseComponent();

                // The website column stays empty until a partner has been chosen or a search has
                // returned.
                if (WebsitesPage != null)
                {
                    content.OpenElement(36, "div");
                    content.AddAttribute(37, "class", "list-group list-group-flush border-bottom scrollarea");

                    foreach (var website in WebsitesPage.Data)
                    {
                        content.OpenElement(38, "div");
                        content.AddAttribute(39, "class", "list-group-item list-group-item-action");

                        content.OpenElement(40, "div");
                        content.AddAttribute(41, "class", "d-flex w-100 justify-content-between");
                        content.OpenElement(42, "div");
                        content.AddAttribute(43, "role", "group");
                        content.OpenElement(44, "h5");
                        content.AddAttribute(45, "class", "mb-1");
                        content.AddContent(46, website.BrandName);
                        content.CloseElement();
                        content.CloseElement();
                        content.OpenElement(47, "span");
                        content.AddAttribute(48, "class", "badge bg-secondary");
                        content.AddContent(49, website.KeyPhraseAnalysisState.Name);
                        content.CloseElement();
                        content.CloseElement();

                        content.OpenElement(50, "div");
                        content.AddAttribute(51, "class", "d-flex w-100 justify-content-between");
                        content.OpenElement(52, "a");
                        content.AddAttribute(53, "href", website.Url);
                        content.AddAttribute(54, "target", "_blank");
                        content.AddContent(55, website.Url);
                        content.CloseElement();
                        content.CloseElement();

                        content.OpenElement(56, "div");
                        content.AddAttribute(57, "class", "d-flex w-100 justify-content-start");
                        content.OpenElement(58, "small");
                        content.AddContent(59, website.Country.Name);
                        content.AddContent(60, " - ");
                        content.AddContent(61, website.Language.Name);
                        content.CloseElement();
                        content.CloseElement();

                        content.OpenElement(62, "div");
                        content.AddAttribute(63, "class", "d-flex w-100 justify-content-between");
                        // The partner name appears only when no partner is selected, because only
                        // then can results come from several partners.
                        if (SelectedPartnerId == null)
                        {
                            content.OpenElement(64, "p");
                            content.AddContent(65, _localizer["WebsiteOverview.Partner"].Value);
                            content.AddContent(66, " ");
                            content.AddContent(67, website.PartnerName);
                            content.CloseElement();
                        }
                        content.OpenElement(68, "small");
                        // "d" is the short date pattern of the current culture.
                        content.AddContent(69, website.Created.ToString("d"));
                        content.CloseElement();
                        content.CloseElement();

                        content.OpenElement(70, "div");
                        content.AddAttribute(71, "class", "d-flex w-100 justify-content-end");

                        content.OpenElement(72, "a");
                        // The report button is disabled when the latest report has no errors, so
                        // it is clickable only when it has errors to show.
                        content.AddAttribute(73, "class", "btn btn-info  " + (!website.LatestReportHasErrors ? "disabled" : ""));
                        content.AddAttribute(74, "href", "websites/" + website.Id + "/report");
                        content.AddContent(75, _localizer["WebsiteOverview.SeeReport"].Value);
                        content.CloseElement();

                        content.OpenElement(76, "a");
                        content.AddAttribute(77, "class", "btn btn-primary");
                        content.AddAttribute(78, "href", "analysis/" + website.KeyPhraseAnalysisId);
                        content.AddContent(79, _localizer["WebsiteOverview.KeyPhraseAnalysis"].Value);
                        content.CloseElement();

                        if (user.IsInRole("rogcore:developer"))
                        {
                            content.OpenElement(80, "a");
                            // Disabled when the website has no optimization id. The link points to
                            // the website id, not to the optimization id.
                            content.AddAttribute(81, "class", "btn btn-primary developer-only " + (website.WebsiteOptimizationId == null ? "disabled" : ""));
                            content.AddAttribute(82, "href", "optimizations/" + website.Id);
                            content.AddContent(83, _localizer["WebsiteOverview.Optimization"].Value);
                            content.CloseElement();
                        }

                        content.CloseElement();
                        content.CloseElement();
                    }

                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
