/*
 * Shows the pages of a website and lets the user include or exclude them from a key-phrase
 * analysis, with a search box and a list of exclusion texts that narrow the page list. When the
 * route parameter is set, the analysis is fetched over HTTP, and then the website it refers to.
 * The exclusion texts are kept in browser local storage under one key per analysis and loaded back
 * after rendering. Including or excluding a page goes through the backend API service, and the
 * returned analysis replaces the held one, which also recomputes the read-only flag.
 */
using Analyses.Contract.Api;
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.Contract.Api.Websites;
using Analyses.WebUI.Components;
using Analyses.WebUI.Services;
using Blazored.LocalStorage;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace Analyses.WebUI.Pages;

/// <summary>
/// Both routes lead to this component, and the guid constraint means a path whose last segment is
/// not a guid matches neither route.
/// </summary>
[Route("/Analysis/{analysisId:guid}")]
[Route("/Analyses/{analysisId:guid}")]
public class AnalysisFiltering : ComponentBase
{
    #region Injects
    [Inject] private NavigationManager _navigation { get; set; } = null!;
    [Inject] private IToastService _toastService { get; set; } = null!;
    [Inject] private ILocalStorageService _localStorageService { get; set; } = null!;
    [Inject] private IModalService _modalService { get; set; } = null!;
    [Inject] private BackendApiService _backendApiService { get; set; } = null!;
    [Inject] private IStringLocalizer<App> _localizer { get; set; } = null!;
    [Inject] private IJSRuntime _js { get; set; } = null!;
    [Inject] private HttpClient _httpClient { get; set; } = null!;    
    #endregion

    #region Cascading parameters

    [CascadingParameter] public IModalService Modal { get; set; } = null!;
    #endregion
    #region Parameters
    [Parameter] public Guid AnalysisId { get; set; }
    #endregion
    #region Private properties
    /// <summary>
    /// Model of the exclusion EditForm. Its Text holds what the user is typing and is cleared after
    /// each add.
    /// </summary>
    AddExcludeFilterInputForm ExcludeInput { get; set; } = new AddExcludeFilterInputForm();
    /// <summary>
    /// Each entry hides every page whose URL contains it, ignoring case. Entries are not
    /// de-duplicated, and the whole list is written to local storage after each change.
    /// </summary>
    List<string> ExcludeTexts { get; set; } = new();
    /// <summary>
    /// Set only by the input's change event, not on each keystroke. Null or empty means no search
    /// filtering.
    /// </summary>
    private string? SearchText { get; set; }
    /// <summary>
    /// For an analysis with id g the key is "Excludes-g". Before the analysis is loaded, the key
    /// falls back to "Excludes-DEFAULT".
    /// </summary>
    private string ExcludedTextsStorageKey() => "Excludes-" + (KeyPhraseAnalysis is not null ? KeyPhraseAnalysis.Id.ToString() : "DEFAULT");
    KeyPhraseAnalysisApiModel? KeyPhraseAnalysis { get; set; }
    WebsiteDetailApiModel? Website { get; set; }
    /// <summary>
    /// Passed to each page element so include and exclude can be turned off for finished analyses.
    /// </summary>
    private bool IsReadOnly { get; set; } 
    #endregion
    #region Lifecycle methods
    /// <summary>
    /// The website request needs the analysis's website id, so it runs only after an analysis is
    /// returned. A non-success response makes GetFromJsonAsync throw, which leaves the properties
    /// unchanged.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {         
        var analysisResult = await _httpClient.GetFromJsonAsync<KeyPhraseAnalysisApiModel>("KeyPhraseAnalyses/" + AnalysisId.ToString());
        if (analysisResult is not null)
        {
            // Another analysis in the same page instance gets its own stored list.
            if (KeyPhraseAnalysis?.Id != analysisResult.Id)
            {
                // Dropping the old texts keeps one analysis's exclusions from showing on another.
                // Clearing the flag lets OnAfterRenderAsync load the list stored under the new
                // key.
                ExcludeTexts = new();
                _hasRenderedExcludes = false;
            }
            // This sets KeyPhraseAnalysis, which the next request reads with a null-forgiving
            // operator.
            UpdateKeyPhraseAnalysis(analysisResult);

            var websiteResult = await _httpClient.GetFromJsonAsync<WebsiteDetailApiModel>("Websites/" + KeyPhraseAnalysis!.Website.Id.ToString());
            if (websiteResult is not null)
            {
                Website = websiteResult;
            }
        }


        await base.OnParametersSetAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var storedItems = await _localStorageService.GetItemAsync<List<string>>(ExcludedTextsStorageKey());

        // The flag makes the stored list apply only once per analysis. StateHasChanged triggers
        // another render, and this method runs again after it, so without the flag every render
        // would reload the list and render again. Until a stored list is found, storage is read
        // after every render.
        if (storedItems is not null && !_hasRenderedExcludes)
        {
            ExcludeTexts = storedItems;
            StateHasChanged();

            _hasRenderedExcludes=true; 
        }
    }
    #endregion
    #region Helper methods
    /// <summary>
    /// Also passed as the update callback to the top bar and the comment component, so changes made
    /// there recompute the read-only flag too.
    /// </summary>
    private void UpdateKeyPhraseAnalysis(KeyPhraseAnalysisApiModel analysis)
    {
        KeyPhraseAnalysis = analysis;

        // Pages are read-only exactly when the analysis is finished. Replacing the analysis through
        // this method keeps the flag in step with the state.
        IsReadOnly = KeyPhraseAnalysis.State.Index == (int)KeyPhraseAnalysisState.Finished;
    }

    #endregion
    #region Actions
    /// <summary>
    /// Runs on valid submit of the exclusion form, for example when Enter is pressed in its input.
    /// </summary>
    private async Task AddFilterText()
    {
        // An empty text would hide every page, so it is not added.
        if (string.IsNullOrEmpty(ExcludeInput.Text))
        {
            return;
        }

        // No duplicate check, so adding "blog" twice stores it twice.
        ExcludeTexts.Add(ExcludeInput.Text!);

        // Clearing the model makes the bound InputText show an empty box after the re-render.
        ExcludeInput.Text = "";

        await _localStorageService.SetItemAsync(ExcludedTextsStorageKey(), ExcludeTexts);
    }
    #endregion
    #region Render logic
    /// <summary>
    /// Applies the search, then the exclusions, then sorting, building a new list at each step. For
    /// example, search "Blog" keeps "/blog/a" and "/Blog/tags", and then the exclusion "TAG"
    /// removes "/Blog/tags".
    /// </summary>
    private List<PageOverviewApiModel> GetFilteredPages()
    {             
        if (Website is null)
        {
            return new List<PageOverviewApiModel>();
        }
        var result = Website.Pages;

        if (!string.IsNullOrEmpty(SearchText))
        {
            var lowerInvariantSearchText = SearchText.ToLowerInvariant();
            result = result.Where(x => x.Url.ToLowerInvariant().Contains(lowerInvariantSearchText)).ToList();
        }

        if (ExcludeTexts.Any())
        {
            result = result.Where(x => !ExcludeTexts.Any(excludeText => x.Url.ToLowerInvariant().Contains(excludeText.ToLowerInvariant()))).ToList();
        }

        // Pages with a status code come first in ascending code order, then pages without one.
        // Within equal codes, included pages come before excluded ones. For example, codes null,
        // 404, 200 sort to 200, 404, null.
        result = result.OrderByDescending(x => x.StatusCode.HasValue)
            .ThenBy(x => x.StatusCode)
            .ThenByDescending(x => IsIncluded(x.Id)).ToList();

        return result;
    }

    /// <summary>
    /// Looks up the page id in the analysis's page list. Each call scans that list, and it runs
    /// once per page while sorting and again while rendering.
    /// </summary>
    private bool IsIncluded(Guid pageId)
    {
        if (KeyPhraseAnalysis is null)
        {
            return false;
        }

        return KeyPhraseAnalysis.WebsitePages.Any(x => x.Id == pageId);
    }

    /// <summary>
    /// Posts the page id to the analysis's pages endpoint. The returned analysis replaces the held
    /// one, so IsIncluded and the sort order reflect the change on the next render.
    /// </summary>
    private async Task Include(Guid websitePageId)
    {
        if (KeyPhraseAnalysis is null)
        {
            return;
        }

        var addPageToKeyPhraseAnalysisViewModel = new AddPageToKeyPhraseAnalysisViewModel() { PageId = websitePageId };

        var result = await _backendApiService.PostAsync<AddPageToKeyPhraseAnalysisViewModel, KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/pages/", addPageToKeyPhraseAnalysisViewModel);

        if (result is not null)
        {
            UpdateKeyPhraseAnalysis(result);
        }
    }


    /// <summary>
    /// Sends a DELETE for the page under the analysis. A null result leaves the held analysis as it
    /// was.
    /// </summary>
    private async Task Exclude(Guid websitePageId)
    {
        if (KeyPhraseAnalysis is null)
        {
            return;
        }
        
        var result = await _backendApiService.DeleteAsync<KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/pages/{websitePageId}");

        if (result is not null)
        {
            UpdateKeyPhraseAnalysis(result);
        }
    }
    #endregion

    /// <summary>
    /// Clears both the search and the exclusions, and removes the stored entry instead of writing
    /// an empty list.
    /// </summary>
    private async Task RemoveFilters()
    {
        SearchText = null;
        ExcludeTexts.Clear();

        await _localStorageService.RemoveItemAsync(ExcludedTextsStorageKey());
    }

    /// <summary>
    /// Removes only the first entry equal to filter, using ordinal comparison, so a duplicated text
    /// needs one click per copy.
    /// </summary>
    private async Task RemoveFilter(string filter)
    {
        int indexOfFilter = ExcludeTexts.FindIndex(x => x == filter);
        ExcludeTexts.RemoveAt(indexOfFilter);

        await _localStorageService.SetItemAsync(ExcludedTextsStorageKey(), ExcludeTexts);
    }

    /// <summary>
    /// Set once a stored list has been applied for the current analysis, and cleared when a
    /// different analysis is loaded.
    /// </summary>
    private bool _hasRenderedExcludes;

    #region Render tree
    /// <summary>
    /// Added with no value to each element this component writes, so stylesheet rules scoped by the
    /// same attribute apply to them.
    /// </summary>
    private const string CssScope = "b-v9gqswxims";

    /// <summary>
    /// The title is shown to everyone. The filtering content is built only for users holding the
    /// listed role, and others see the localized no-access text.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, _localizer["Titles.Filtering"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<AuthorizeView>(3);
        builder.AddAttribute(4, "Roles", "analysis:keyphraseanalysis:filtering");
        builder.AddAttribute(5, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content => content.AddContent(6, _localizer["Global.NoAccess"].Value)));
        builder.AddAttribute(7, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows a loader until both the analysis and the website are loaded, then the full content.
    /// The two conditions are exact opposites, so only one branch renders.
    /// </summary>
    private void BuildAuthorizedContent(RenderTreeBuilder builder)
    {
        if (KeyPhraseAnalysis is null || Website is null)
        {
            builder.OpenComponent<Loader>(10);
            builder.CloseComponent();
        }

        if (KeyPhraseAnalysis is not null && Website is not null)
        {
            builder.OpenComponent<AnalysisTopBar>(11);
            builder.AddAttribute(12, "TitleLabel", "AnalysisFiltering.Title");
            builder.AddAttribute(13, "KeyPhraseAnalysis", KeyPhraseAnalysis);
            builder.AddAttribute(14, "Website", Website);
            builder.AddAttribute(15, "OnAnalysisUpdated", EventCallback.Factory.Create<KeyPhraseAnalysisApiModel>(this, UpdateKeyPhraseAnalysis));
            // Replaces the website directly, since no derived state depends on it.
            builder.AddAttribute(85, "OnWebsiteUpdated", EventCallback.Factory.Create<WebsiteDetailApiModel>(this, website => Website = website));
            builder.CloseComponent();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "container-fluid");
            builder.AddAttribute(18, CssScope);

            builder.OpenComponent<AnalysisComment>(19);
            builder.AddAttribute(20, "KeyPhraseAnalysis", KeyPhraseAnalysis);
            builder.AddAttribute(21, "OnKeyPhraseAnalysisUpdated", EventCallback.Factory.Create<KeyPhraseAnalysisApiModel>(this, UpdateKeyPhraseAnalysis));
            builder.CloseComponent();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "row");
            builder.AddAttribute(24, CssScope);
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "col");
            builder.AddAttribute(27, CssScope);
            builder.OpenElement(28, "input");
            builder.AddAttribute(29, "class", "form-control");
            builder.AddAttribute(30, "placeholder", _localizer["AnalysisFiltering.SearchInputPlaceholder"].Value);
            // The value is formatted from SearchText. The change binder writes it back, and
            // SetUpdatesAttributeName tells the renderer that this event updates the value
            // attribute.
            builder.AddAttribute(31, "value", BindConverter.FormatValue(SearchText));
            builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => SearchText = value, SearchText));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(33, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "row");
            builder.AddAttribute(36, CssScope);
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "col");
            builder.AddAttribute(39, CssScope);
            builder.OpenComponent<EditForm>(40);
            builder.AddAttribute(41, "Model", ExcludeInput);
            builder.AddAttribute(42, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, AddFilterText));
            builder.AddAttribute(43, "ChildContent", (RenderFragment<EditContext>)(editContext => form =>
            {
                form.OpenComponent<InputText>(44);
                form.AddAttribute(45, "class", "form-control");
                form.AddAttribute(46, "placeholder", _localizer["AnalysisFiltering.ExcludeInputPlaceholder"].Value);
                form.AddAttribute(47, "Value", ExcludeInput.Text);
                form.AddAttribute(48, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ExcludeInput.Text = value));
                // InputText needs this expression to identify the bound field in the form's
                // EditContext.
                form.AddAttribute(49, "ValueExpression", (Expression<Func<string?>>)(() => ExcludeInput.Text));
                form.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // The alert appears whenever a search or any exclusion is active, and its close button
            // clears them all.
            if (!string.IsNullOrEmpty(SearchText) || ExcludeTexts.Any())
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "row");
                builder.AddAttribute(52, CssScope);
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "col");
                builder.AddAttribute(55, CssScope);
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "alert alert-danger");
                builder.AddAttribute(58, "role", "alert");
                builder.AddAttribute(59, CssScope);

                builder.OpenElement(60, "h4");
                builder.AddAttribute(61, "class", "alert-heading");
                builder.AddAttribute(62, CssScope);
                builder.AddContent(63, _localizer["AnalysisFiltering.CurrentlyFilteringHeader"].Value);
                builder.CloseElement();

                builder.OpenElement(64, "button");
                builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveFilters));
                builder.AddAttribute(66, "type", "button");
                builder.AddAttribute(67, "class", "btn-close right");
                builder.AddAttribute(68, "aria-label", "Close");
                builder.AddAttribute(69, CssScope);
                builder.CloseElement();

                builder.AddMarkupContent(70, "<hr " + CssScope + ">");

                foreach (var filter in ExcludeTexts)
                {
                    builder.OpenElement(71, "button");
                    builder.AddAttribute(72, "class", "btn btn-outline-primary m-1");
                    // A foreach variable is new on each iteration, so each button's lambda removes
                    // its own text.
                    builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFilter(filter)));
                    builder.AddAttribute(74, CssScope);
                    builder.AddContent(75, filter);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // GetFilteredPages runs on every render, so a change to the search, the exclusions or
            // the analysis shows on the next render.
            foreach (var page in GetFilteredPages())
            {
                builder.OpenComponent<KeyPhraseAnalysisPageFilteringElement>(76);
                builder.AddAttribute(77, "Page", page);
                builder.AddAttribute(78, "WebsiteId", Website.Id);
                builder.AddAttribute(79, "AnalysisId", KeyPhraseAnalysis.Id);
                builder.AddAttribute(80, "OnExcludeClick", EventCallback.Factory.Create<Guid>(this, Exclude));
                builder.AddAttribute(81, "OnIncludeClick", EventCallback.Factory.Create<Guid>(this, Include));
                builder.AddAttribute(82, "IsIncluded", IsIncluded(page.Id));
                builder.AddAttribute(83, "IsReadOnly", IsReadOnly);
                builder.AddAttribute(84, "AnalysisState", KeyPhraseAnalysis.State);
                builder.CloseComponent();
            }

            // Closes the container-fluid element.
            builder.CloseElement();
        }
    }
    #endregion

    /// <summary>
    /// Bound as the EditForm model. Only the Text property is used.
    /// </summary>
    private class AddExcludeFilterInputForm
    {
        public string? Text { get; set; }
    }
}
