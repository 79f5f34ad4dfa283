/*
 * Renders a summary card for one key-phrase analysis by building the render tree directly, with no
 * Razor markup. BuildRenderTree wraps the card in an AuthorizeView that admits any of the three
 * analysis roles and shows a no-access paragraph to everyone else. BuildCard then picks what to
 * show from the user's roles and the model's state. Filtering and review users see crawl progress,
 * page totals and the crawl and restart buttons, while others see only a page count. The crawl
 * button opens a modal through the cascading modal service, and the restart button calls the
 * backend and swaps in the returned analysis as Model.
 */
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.WebUI.Components.Modals;
using Analyses.WebUI.Services;
using Blazored.LocalStorage;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Analyses.WebUI.Components
{
    public class KeyPhraseAnalysesOverviewElement : ComponentBase
    {
        #region Injections

#pragma warning disable CS8618 // Da sonst nicht injectiert wird

        [Inject]
        NavigationManager _navigation { get; set; }
        [Inject]
        IToastService _toastService { get; set; }
        [Inject]
        ILocalStorageService _localStorageService { get; set; }
        [Inject]
        IModalService _modalService { get; set; }
        [Inject]
        BackendApiService _backendApiService { get; set; }
        [Inject]
        IStringLocalizer<App> _localizer { get; set; }
        [Inject]
        IJSRuntime _js { get; set; }
        [Inject]
        HttpClient _httpClient { get; set; }

#pragma warning restore CS8618

        #endregion Injections

        #region Parameters

        /// <summary>
        /// While this is null nothing renders at all. Restart overwrites it locally, but a parent
        /// re-render that passes a value sets it again.
        /// </summary>
        [Parameter]
        public KeyPhraseAnalysisApiModel Model { get; set; }
        /// <summary>
        /// RequestCrawlPopUp shows the modal through this cascading instance, not through the
        /// injected _modalService, so an ancestor has to cascade it.
        /// </summary>
        [CascadingParameter]
        public IModalService Modal { get; set; }

        #endregion Parameters

        #region Roles

        /// <summary>
        /// Joined with commas at the AuthorizeView so that holding any one role is enough to see
        /// the card. BuildCard checks the roles one by one to decide which details and actions
        /// appear.
        /// </summary>
        private const string FilteringRole = "analysis:keyphraseanalysis:filtering";
        private const string KeyPhrasesRole = "analysis:keyphraseanalysis:keyphrases";
        private const string ReviewRole = "analysis:keyphraseanalysis:review";

        #endregion Roles

        #region Methods

        /// <summary>
        /// Returns a Task so that EventCallback.Factory.Create can wrap it as a click handler. The
        /// website id is passed under the modal's own property name so Blazored.Modal can bind it.
        /// </summary>
        private Task RequestCrawlPopUp()
        {
            if (Model == null) return Task.CompletedTask;

            ModalParameters parameters = new ModalParameters();
            parameters.Add(nameof(CrawlWebsiteModal.WebsiteId), Model.Website.Id);

            Modal.Show<CrawlWebsiteModal>(_localizer["Modals.CrawlWebsite.Title"], parameters);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Restarts a finished analysis, as the top bar does; on success the card shows the
        /// returned analysis.
        /// </summary>
        private async Task Restart()
        {
            // A null result is taken as failure: no toast appears and the card keeps its old
            // Model. The handler is registered as an EventCallback on this component, so a
            // re-render follows and shows the new state.
            var result = await _backendApiService.PutAsync<KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{Model.Id}/Restart");
            if (result != null)
            {
                Model = result;
                _toastService.ShowSuccess(Text("Toast.Success"));
            }
        }

        /// <summary>
        /// The localizer's indexer returns a LocalizedString, which converts implicitly to string
        /// here.
        /// </summary>
        private string Text(string key) => _localizer[key];

        #endregion Methods

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without a model even the authorization wrapper is skipped, so the component's output
            // is empty.
            if (Model == null) return;

            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, nameof(AuthorizeView.Roles), $"{FilteringRole},{KeyPhrasesRole},{ReviewRole}");
            // Each RenderFragment gets its own builder, so its sequence numbers start again at 0.
            builder.AddAttribute(2, nameof(AuthorizeView.NotAuthorized), (RenderFragment<AuthenticationState>)(context => fragmentBuilder =>
            {
                AddTextElement(fragmentBuilder, 0, "p", null, Text("Global.NoAccess"));
            }));
            builder.AddAttribute(3, nameof(AuthorizeView.Authorized), (RenderFragment<AuthenticationState>)(context => fragmentBuilder =>
            {
                BuildCard(fragmentBuilder, context);
            }));
            builder.CloseComponent();
        }

        private void BuildCard(RenderTreeBuilder builder, AuthenticationState context)
        {
            // Users who hold only the key-phrases role fail this test and get the reduced view.
            bool canManage = context.User.IsInRole(FilteringRole) || context.User.IsInRole(ReviewRole);
            // A decline reason tints the card only outside WaitingForApproval. For example, a
            // reason with state ReadyForSpecialist gives the warning background, and the same
            // reason while WaitingForApproval does not.
            bool isDeclined = Model.ReasonForDecline != null && Model.State.Index != (int)KeyPhraseAnalysisState.WaitingForApproval;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card shadow mt-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body " + (isDeclined ? "bg-warning bg-gradient bg-opacity-75" : ""));

            // The optional badge row takes sequences 4 to 8, so later elements keep stable numbers
            // whether or not it renders.
            if (Model.IsAutomatedAnalysis)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "row");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "col");
                AddTextElement(builder, 8, "span", "badge bg-secondary", Text("KeyPhraseAnalysesOverviewElement.IsAutomatedAnalysis"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row");

            // Website and page counts
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col");
            AddTextElement(builder, 13, "h5", "card-title", Model.Website.BrandName);
            builder.OpenElement(14, "h6");
            builder.AddAttribute(15, "class", "card-subtitle mb-2 text-muted");
            builder.OpenElement(16, "a");
            builder.AddAttribute(17, "href", Model.Website.Url);
            builder.AddAttribute(18, "target", "_blank");
            builder.AddAttribute(19, "rel", "noreferrer noopener");
            builder.AddContent(20, Model.Website.Url);
            builder.CloseElement();
            builder.CloseElement();
            if (canManage)
            {
                // "P1" multiplies the fraction by 100 and keeps one decimal, so 0.456 shows as
                // 45.6% under an English culture.
                AddTextElement(builder, 21, "h6", "card-subtitle mb-2 text-muted",
                    $"{Model.Website.CrawlerProgress.ToString("P1")} {Text("KeyPhraseAnalysesOverviewElement.Crawled")}");
                AddTextElement(builder, 22, "h6", "card-subtitle mb-2 text-muted",
                    $"{Model.PagesInAnalysis} / {Model.PagesOnWebsite} {Text("KeyPhraseAnalysesOverviewElement.PagesIncluded")}");
            }
            else
            {
                AddTextElement(builder, 23, "h6", "card-subtitle mb-2 text-muted",
                    $"{Model.PagesInAnalysis} {Text("KeyPhraseAnalysesOverviewElement.Pages")}");
            }
            builder.CloseElement();

            // State and assigned employee
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col");
            // Only the four listed states get a badge; any other index renders none.
            switch (Model.State.Index)
            {
                case (int)KeyPhraseAnalysisState.New:
                    AddTextElement(builder, 26, "span", "badge bg-info", Text("KeyPhraseAnalysisState.New"));
                    break;
                case (int)KeyPhraseAnalysisState.ReadyForSpecialist:
                    AddTextElement(builder, 27, "span", "badge bg-primary", Text("KeyPhraseAnalysisState.ReadyForSpecialist"));
                    break;
                case (int)KeyPhraseAnalysisState.WaitingForApproval:
                    AddTextElement(builder, 28, "span", "badge bg-warning", Text("KeyPhraseAnalysisState.WaitingForApproval"));
                    break;
                case (int)KeyPhraseAnalysisState.Finished:
                    AddTextElement(builder, 29, "span", "badge bg-success", Text("KeyPhraseAnalysisState.Finished"));
                    break;
            }
            // The two branches use different sequence numbers, 30 and 31, so diffing treats a
            // switch between them as a replaced element rather than an edited one.
            if (Model.AssignedUser != null)
            {
                AddTextElement(builder, 30, "div", null, Model.AssignedUser.Name);
            }
            else
            {
                AddTextElement(builder, 31, "div", null, Text("KeyPhraseAnalysesOverviewElement.NoEmployee"));
            }
            builder.CloseElement();

            // Dates
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "col");
            // "d" is the culture's short date pattern, so the same date reads differently per UI
            // culture.
            AddTextElement(builder, 34, "span", "badge bg-secondary",
                $"{Text("KeyPhraseAnalysesOverviewElement.Created")} {Model.Created.ToString("d")}");
            builder.AddMarkupContent(35, "\n<br>\n");
            AddTextElement(builder, 36, "span", "badge bg-danger",
                $"{Text("KeyPhraseAnalysesOverviewElement.Deadline")} {Model.Deadline.ToString("d")}");
            builder.CloseElement();

            // Actions
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "col");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "btn-group");
            // Filtering is offered only until the analysis is finished, and only to filtering
            // users.
            if (Model.State.Index != (int)KeyPhraseAnalysisState.Finished && context.User.IsInRole(FilteringRole))
            {
                AddLink(builder, 41, "analysis/" + Model.Id.ToString(), Text("KeyPhraseAnalysesOverviewElement.FilterPages"));
            }
            // Any authorized user gets the key-phrase link once the analysis has left the New
            // state.
            if (Model.State.Index != (int)KeyPhraseAnalysisState.New)
            {
                AddLink(builder, 42, "analysis/" + Model.Id.ToString() + "/keyPhrases", Text("KeyPhraseAnalysesOverviewElement.KeyPhrases"));
            }
            if (canManage)
            {
                builder.OpenElement(43, "button");
                builder.AddAttribute(44, "class", "btn btn-secondary btn-sm");
                // Passing this as receiver makes Blazor re-render the component after the
                // handler's task completes.
                builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCrawlPopUp));
                builder.AddContent(46, Text("KeyPhraseAnalysesOverviewElement.CrawlWebsite"));
                builder.CloseElement();
                if (Model.State.Index == (int)KeyPhraseAnalysisState.Finished)
                {
                    // The region opens a fresh sequence space, so the button inside can count from
                    // 0 without clashing with the numbers around it.
                    builder.OpenRegion(47);
                    builder.OpenElement(0, "button");
                    builder.AddAttribute(1, "class", "btn btn-secondary btn-sm");
                    builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Restart));
                    builder.AddContent(3, Text("KeyPhraseAnalysesOverviewElement.Restart"));
                    builder.CloseElement();
                    builder.CloseRegion();
                }
            }
            // These close the button group, the actions column and the row opened at sequence 9,
            // in that order.
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Only a null comment hides the box; an empty string still renders the rule and
            // heading.
            if (Model.Comment != null)
            {
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "comment-box");
                builder.AddMarkupContent(50, "<hr>\n");
                AddTextElement(builder, 51, "h6", "card-subtitle mb-2 text-muted", Text("KeyPhraseAnalysesOverviewElement.Comment"));
                AddTextElement(builder, 52, "span", "comment", Model.Comment);
                builder.CloseElement();
            }

            // Closes the card body and then the outer card div.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Wrapping the element in a region lets callers spend a single sequence number per call
        /// while the fixed inner numbers 0 to 2 stay unique. The class attribute is left out when
        /// cssClass is null, and null text gives an empty element.
        /// </summary>
        private static void AddTextElement(RenderTreeBuilder builder, int sequence, string elementName, string? cssClass, string? text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, elementName);
            if (cssClass != null)
            {
                builder.AddAttribute(1, "class", cssClass);
            }
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Works like AddTextElement, but renders an anchor styled as a small primary button. The
        /// relative href is resolved against the page's base URI.
        /// </summary>
        private static void AddLink(RenderTreeBuilder builder, int sequence, string href, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", href);
            builder.AddAttribute(2, "class", "btn btn-primary btn-sm");
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        #endregion Rendering
    }
}
