/*
 * Renders a page that lists key phrase analyses to users holding any of three roles. On
 * initialization it fetches the whole list from the "KeyPhraseAnalyses" endpoint, and a loader
 * shows until that list arrives. On each render, GetFilteredAnalyses splits the list into analyses
 * assigned to the signed-in user, matched by the "sub" claim, and the other analyses. The split
 * also applies the search text and, for filtering or review roles, the state picked in a select.
 * The select and the search box are bound to SelectedValue and SearchText, so each change
 * re-renders and filters again in memory without a new request.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.WebUI.Components;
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

namespace Analyses.WebUI.Pages
{
    [Route("/Analyses/")]
    [Route("/Analyses/{pageNumber}")]
    public class AnalysesOverview : ComponentBase
    {
        [Inject] private NavigationManager _navigation { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private ILocalStorageService _localStorageService { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        [Inject] private BackendApiService _backendApiService { get; set; }
        [Inject] private IStringLocalizer<App> _localizer { get; set; }
        [Inject] private IJSRuntime _js { get; set; }
        
        [Inject] private HttpClient _httpClient { get; set; }

        
        /// <summary>
        /// Stays null until OnInitializedAsync finishes; the render uses that null to show the
        /// loader instead of the lists.
        /// </summary>
        private List<KeyPhraseAnalysisApiModel> KeyPhraseAnalyses { get; set; }

        /// <summary>
        /// Starts at All; a user who holds only one of the filtering or review roles is moved off
        /// All during the first render.
        /// </summary>
        public SelectValues SelectedValue { get; set; } = SelectValues.All;
        /// <summary>
        /// Null means no search filter. After the box has been typed in, clearing it gives an empty
        /// string, which matches every analysis.
        /// </summary>
        private string SearchText { get; set; } = null;

        /// <summary>
        /// The numbers are compared directly with each analysis's State.Index; All (-1) means no
        /// state filter.
        /// </summary>
        public enum SelectValues
        {
            All = -1,
            New = 0,
            ReadyForSpecialist = 1,
            WaitingForApproval = 2,
        }

        /// <summary>
        /// Applies its filters in order: search text, then assignment, then role and selected
        /// state. The render calls it twice, with assignedToMe true for the first section and false
        /// for the second.
        /// </summary>
        private List<KeyPhraseAnalysisApiModel> GetFilteredAnalyses(AuthenticationState authenticationState, bool assignedToMe)
        {
            var results = KeyPhraseAnalyses;

            // filter by search text first
            if (SearchText != null)
            {
                // The ordinal, case-sensitive Contains means "Shop" does not match "shop"; a match
                // on either the URL or the brand name keeps the analysis.
                results = results.Where(x => x.Website.Url.Contains(SearchText) ||
                                             x.Website.BrandName.Contains(SearchText)).ToList();
            }
            
            // The "sub" claim holds the user's id, which is compared with AssignedUser.AuthId.
            var auth0Id = authenticationState.User.Claims.FirstOrDefault(x => x.Type == "sub");

            if (auth0Id == null)
            {
                // Without a "sub" claim, both sections receive this same search-filtered list.
                return results;
            }

            

            if (assignedToMe)
            {
                // only return the analyses that are assigned to the logged in user
                return results.Where(x => x.AssignedUser != null &&
                                          x.AssignedUser.AuthId == auth0Id.Value).ToList();
            
            }

            // filter out any analyses assigned to the logged in user
            results = results.Where(x => x.AssignedUser?.AuthId != auth0Id.Value).ToList();

            // if the logged in user may filter or review
            if (authenticationState.User.IsInRole("analysis:keyphraseanalysis:filtering") ||
                authenticationState.User.IsInRole("analysis:keyphraseanalysis:review"))
            {
                results = results.Where(x => (x.AssignedUser != null &&
                                              x.AssignedUser.AuthId != auth0Id.Value) ||
                                             (x.AssignedUser == null)).ToList();
            
                
                // filter by the select input box
                if (SelectedValue != SelectValues.All)
                {
                    // For example, with ReadyForSpecialist selected, only analyses whose
                    // State.Index is 1 remain.
                    results = results.Where(x => x.State.Index == (int)SelectedValue).ToList();
                }
            }

            else
            {

                // Users with only the key phrases role see no state filter here. Because of the
                // earlier step, this leaves only unassigned analyses.
                results = results.Where(x => (x.AssignedUser == null) ||
                                             (x.AssignedUser != null &&
                                              x.AssignedUser.AuthId == auth0Id.Value)).ToList();
            }
            return results;
        }

        [Parameter]
        // The route's segment arrives as text: a typed constraint here would clash with the
        // filtering page's /Analyses/{analysisId:guid}.
        public string? PageNumber {get; set;} = null;
        /// <summary>
        /// OnInitializedAsync runs once per component instance, so the list is fetched once and
        /// later filtering works on that copy.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Visiting /Analyses/ leaves the route value null, and it is then treated as page "1".
            if (PageNumber == null)
            {
                PageNumber = "1";
            }

            var result = await _httpClient.GetFromJsonAsync<List<KeyPhraseAnalysisApiModel>>("KeyPhraseAnalyses");
            // A null response body becomes an empty list, so the loader goes away and both
            // sections render empty.
            KeyPhraseAnalyses = result ?? new();
        }

        /// <summary>
        /// Sequence numbers are fixed constants so Blazor's diff can match elements between
        /// renders. They must stay unique and in source order when markup is added.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, _localizer["Titles.Analyses"].Value);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.OpenComponent<AuthorizeView>(4);
            // AuthorizeView shows the Authorized content if the user has any one of these
            // comma-separated roles; others see nothing below the title.
            builder.AddAttribute(5, "Roles", "analysis:keyphraseanalysis:filtering, analysis:keyphraseanalysis:keyphrases, analysis:keyphraseanalysis:review");
            // The AuthenticationState from AuthorizeView is passed on, so role checks and the
            // "sub" lookup use the same user.
            builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => contentBuilder => BuildAuthorizedContent(contentBuilder, context)));
            builder.CloseComponent();
        }

        private void BuildAuthorizedContent(RenderTreeBuilder builder, AuthenticationState context)
        {
            var canFilter = context.User.IsInRole("analysis:keyphraseanalysis:filtering");
            var canReview = context.User.IsInRole("analysis:keyphraseanalysis:review");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "container-fluid");

            if (canFilter || canReview)
            {
                // Users with one role start at the first state their select offers, as All is not there.
                if (!(canFilter && canReview) && SelectedValue == SelectValues.All)
                {
                    // A filter-only user starts at New (0), and a review-only user starts at
                    // ReadyForSpecialist (1). This matches the first option their select offers,
                    // so the shown option and the applied filter agree.
                    SelectedValue = canFilter ? SelectValues.New : SelectValues.ReadyForSpecialist;
                }

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "row");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "col");
                builder.OpenElement(13, "select");
                builder.AddAttribute(14, "class", "form-select");
                // Together with the onchange binder and SetUpdatesAttributeName, this is the
                // expansion of a two-way @bind. The enum is formatted into the value, and the
                // chosen option is parsed back into SelectedValue.
                builder.AddAttribute(15, "value", BindConverter.FormatValue(SelectedValue));
                builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (SelectValues value) => SelectedValue = value, SelectedValue));
                builder.SetUpdatesAttributeName("value");

                if (canFilter && canReview)
                {
                    builder.OpenElement(17, "option");
                    builder.AddAttribute(18, "value", SelectValues.All);
                    builder.AddContent(19, _localizer["AnalysesOverview.Select." + SelectValues.All].Value);
                    builder.CloseElement();
                }

                if (canFilter)
                {
                    builder.OpenElement(20, "option");
                    builder.AddAttribute(21, "value", SelectValues.New);
                    builder.AddContent(22, _localizer["AnalysesOverview.Select." + SelectValues.New].Value);
                    builder.CloseElement();
                }

                // ReadyForSpecialist is offered to every user who reaches this block, whether they
                // hold the filtering role, the review role or both.
                builder.OpenElement(23, "option");
                builder.AddAttribute(24, "value", SelectValues.ReadyForSpecialist);
                builder.AddContent(25, _localizer["AnalysesOverview.Select." + SelectValues.ReadyForSpecialist].Value);
                builder.CloseElement();

                if (canReview)
                {
                    builder.OpenElement(26, "option");
                    builder.AddAttribute(27, "value", SelectValues.WaitingForApproval);
                    builder.AddContent(28, _localizer["AnalysesOverview.Select." + SelectValues.WaitingForApproval].Value);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "row");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "col");
            builder.OpenElement(33, "input");
            builder.AddAttribute(34, "class", "form-control searchTextInput");
            builder.AddAttribute(35, "aria-describedby", "search-text");
            builder.AddAttribute(36, "placeholder", _localizer["AnalysesOverview.SearchPlaceholder"].Value);
            builder.AddAttribute(37, "value", BindConverter.FormatValue(SearchText));
            // Using oninput rather than onchange updates SearchText on each keystroke, so the
            // lists filter as the user types.
            builder.AddAttribute(38, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => SearchText = value, SearchText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n\n            <hr>");

            // The loader stands in until the initial load has finished.
            if (KeyPhraseAnalyses == null)
            {
                builder.OpenComponent<Loader>(40);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(41, "h5");
                builder.AddContent(42, _localizer["AnalysesOverview.AssignedToYou"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(43, "\n                ");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "row");
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "col");
                // The assigned section; each match renders as a KeyPhraseAnalysesOverviewElement
                // that receives the analysis as its Model.
                foreach (var analysis in GetFilteredAnalyses(context, true))
                {
                    builder.OpenComponent<KeyPhraseAnalysesOverviewElement>(48);
                    builder.AddAttribute(49, "Model", analysis);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(50, "\n                <hr>");
                builder.OpenElement(51, "h5");
                builder.AddContent(52, _localizer["AnalysesOverview.Unassigned"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(53, "\n                ");
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "row");
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "col");
                // The second section: every analysis not assigned to the signed-in user that
                // passes the search, role and state filters.
                foreach (var analysis in GetFilteredAnalyses(context, false))
                {
                    builder.OpenComponent<KeyPhraseAnalysesOverviewElement>(58);
                    builder.AddAttribute(59, "Model", analysis);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
