/*
 * Blazor page at /OptimizationRules that loads the optimization rule set from the backend and
 * shows it as four form cards, one per rule group. Each form edits its own update model, and each
 * submit PUTs only that group. The save methods and the initial load all pass the returned full
 * rule set to UpdateUi, which overwrites Rules and every field of all four forms. Saving one card
 * therefore also discards unsaved edits in the other three. The markup is built by hand in
 * BuildRenderTree, with AddRulesCard and AddNumberField using render-tree regions so each helper
 * can number its own frames from zero.
 */
using Analyses.Contract.Api.Optimizations.Rules;
using Blazored.LocalStorage;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Analyses.WebUI.Services;

namespace Analyses.WebUI.Pages
{
    /// <summary>
    /// The page is reachable only through this route attribute. BuildRenderTree renders the forms
    /// only for users in the "analysis:rules" role; everyone else gets an empty AuthorizeView.
    /// </summary>
    [Route("/OptimizationRules")]
    public class OptimizationRules : ComponentBase
    {
        [Inject]
        private NavigationManager _navigation { get; set; }

        [Inject]
        private IToastService _toastService { get; set; }

        [Inject]
        private ILocalStorageService _localStorageService { get; set; }

        [Inject]
        private IModalService _modalService { get; set; }

        /// <summary>
        /// Every read and write of the rules goes through this service. A null result from GetAsync
        /// or PutAsync is treated as "nothing to show": the page state is left unchanged and no
        /// toast appears.
        /// </summary>
        [Inject]
        private BackendApiService _backendApiService { get; set; }

        /// <summary>
        /// Supplies the card titles, submit button texts, field labels and the success toast text,
        /// all looked up by key at render or save time.
        /// </summary>
        [Inject]
        private IStringLocalizer<App> _localizer { get; set; }

        [Inject]
        private IJSRuntime _js { get; set; }

        [Inject]
        private HttpClient _httpClient { get; set; }


        /// <summary>
        /// Stays null until the first successful load, and BuildRenderTree renders nothing inside
        /// the authorized view while it is null. After that it is only replaced as a whole by
        /// UpdateUi; the forms never write into it.
        /// </summary>
        private OptimizationRulesApiModel Rules { get; set; }


        #region Form
        /// <summary>
        /// The four forms are created up front so EditForm never receives a null Model. They hold
        /// the user's edits separately from Rules until a submit, and UpdateUi copies values into
        /// these same instances rather than replacing them.
        /// </summary>
        private UpdateTitleTagRulesApiModel TitleTagRulesForm { get; set; } = new UpdateTitleTagRulesApiModel();
        private UpdateMetaDescriptionRulesApiModel MetaDescriptionRulesForm { get; set; } = new UpdateMetaDescriptionRulesApiModel();
        private UpdateOnPageRulesApiModel UpdateOnPageRulesForm { get; set; } = new UpdateOnPageRulesApiModel();
        private UpdateLinkBuildingRulesApiModel LinkBuildingRulesForm { get; set; } = new UpdateLinkBuildingRulesApiModel();
        #endregion

        /// <summary>
        /// If the GET returns null, Rules stays null and the page stays blank without any message.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var ruleDetails = await _backendApiService.GetAsync<OptimizationRulesApiModel>("optimizations/rules");
            if (ruleDetails != null)
            {
                // isLoad is true here so the first fill of the forms does not raise a "saved"
                // toast.
                await UpdateUi(ruleDetails, true);
            }
        }

        /// <summary>
        /// Copies each group of the server model field by field into its form, so any field added
        /// to a model must also be mapped here. Some names differ between the two sides, such as
        /// MaxWidthCharacters becoming MaxWidthInCharacters. A null rule group in the response
        /// would throw on the first access to it. The method does its work synchronously and
        /// returns a completed Task so callers can await it uniformly.
        /// </summary>
        private Task UpdateUi(OptimizationRulesApiModel rules, bool isLoad = false)
        {
            Rules = rules;

            TitleTagRulesForm.MaxWidthPixels = rules.TitleTagRules.MaxWidthPixels;
            TitleTagRulesForm.MinWidthPixels = rules.TitleTagRules.MinWidthPixels;
            TitleTagRulesForm.MaxPercentOfFullTextForKeyPhrases = rules.TitleTagRules.MaxPercentOfFullTextForKeyPhrases;

            MetaDescriptionRulesForm.MaxWidthInCharacters = rules.MetaDescriptionRules.MaxWidthCharacters;
            MetaDescriptionRulesForm.MinWidthInCharacters = rules.MetaDescriptionRules.MinWidthCharacters;

            UpdateOnPageRulesForm.KeyPhraseDensityPercent = rules.OnPageRules.KeyPhraseDensityPercent;
            UpdateOnPageRulesForm.LowBudgetThreshold = rules.OnPageRules.LowBudgetThreshold;
            UpdateOnPageRulesForm.MaximumWordCountAtLowBudget = rules.OnPageRules.MaximumWordCountAtLowBudget;
            UpdateOnPageRulesForm.MinimumWordCount = rules.OnPageRules.MinimumWordCount;
            UpdateOnPageRulesForm.MaximumWordCount = rules.OnPageRules.MaximumWordCount;
            UpdateOnPageRulesForm.MaximumWordCountForFrontPage = rules.OnPageRules.MaximumWordCountForFrontPage;
            UpdateOnPageRulesForm.MaximumWordCountForProductPage = rules.OnPageRules.MaximumWordCountForProductPage;

            LinkBuildingRulesForm.BrandedAnchorPercent = rules.LinkBuildingRules.BrandedAnchorPercent;
            LinkBuildingRulesForm.ExactMatchAnchorPercent = rules.LinkBuildingRules.ExactMatchAnchorPercent;
            LinkBuildingRulesForm.GenericAnchorPercent = rules.LinkBuildingRules.GenericAnchorPercent;
            LinkBuildingRulesForm.GenericKeyPhrasePercent = rules.LinkBuildingRules.GenericKeyPhrasePercent;
            LinkBuildingRulesForm.NakedAnchorPercent = rules.LinkBuildingRules.NakedAnchorPercent;
            LinkBuildingRulesForm.TopRankPageTwo = rules.LinkBuildingRules.TopRankPageTwo;
            LinkBuildingRulesForm.BottomRankPageTwo = rules.LinkBuildingRules.BottomRankPageTwo;

            // Only save paths, which call with the default isLoad of false, show the success
            // toast.
            if (!isLoad)
            {
                _toastService.ShowSuccess(_localizer["Toast.Success"]);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends only the title-tag form. On a non-null reply the whole page is refreshed from the
        /// returned rule set. On null, the user's typed values remain in the form and no toast is
        /// shown. The other three save methods follow the same pattern with their own endpoint and
        /// form.
        /// </summary>
        private async Task SaveTitleTagRules()
        {
            var result = await _backendApiService.PutAsync<UpdateTitleTagRulesApiModel, OptimizationRulesApiModel>("optimizations/rules/titleTagRules", TitleTagRulesForm);
            if (result != null)
            {
                await UpdateUi(result);
            }
        }

        private async Task SaveMetaDescriptionRules()
        {
            var result = await _backendApiService.PutAsync<UpdateMetaDescriptionRulesApiModel, OptimizationRulesApiModel>("optimizations/rules/metaDescriptionRules", MetaDescriptionRulesForm);
            if (result != null)
            {
                await UpdateUi(result);
            }
        }

        private async Task SaveOnPageRules()
        {
            var result = await _backendApiService.PutAsync<UpdateOnPageRulesApiModel, OptimizationRulesApiModel>("optimizations/rules/onPageRules", UpdateOnPageRulesForm);
            if (result != null)
            {
                await UpdateUi(result);
            }
        }

        private async Task SaveLinkBuildingRules()
        {
            var result = await _backendApiService.PutAsync<UpdateLinkBuildingRulesApiModel, OptimizationRulesApiModel>("optimizations/rules/linkBuildingRules", LinkBuildingRulesForm);
            if (result != null)
            {
                await UpdateUi(result);
            }
        }

        /// <summary>
        /// The literal sequence numbers are what the Blazor diff uses to match frames between
        /// renders. They must stay fixed per call site and must not be computed in loops. The
        /// numbers 3 to 10 continue inside the Authorized fragment, and each card call gets its own
        /// number so its region is matched as one unit.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Roles", "analysis:rules");
            // The AuthenticationState context is not used; the fragment only decides whether the
            // rule cards appear.
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                // Prevents the forms from rendering with default values before the load completes
                // or after it fails.
                if (Rules == null)
                {
                    return;
                }

                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "row");

                // The field lambda runs inside the card's EditForm, so each field's sequence can
                // start at 0 without clashing with the card's own frames.
                AddRulesCard(content, 5, "OptimizationRules.TitleTagRules", TitleTagRulesForm, SaveTitleTagRules, fields =>
                {
                    AddNumberField(fields, 0, "OptimizationRules.TitleTagRules.MinWidthPixels",
                        TitleTagRulesForm.MinWidthPixels, value => TitleTagRulesForm.MinWidthPixels = value, () => TitleTagRulesForm.MinWidthPixels);
                    AddNumberField(fields, 1, "OptimizationRules.TitleTagRules.MaxWidthPixels",
                        TitleTagRulesForm.MaxWidthPixels, value => TitleTagRulesForm.MaxWidthPixels = value, () => TitleTagRulesForm.MaxWidthPixels);
                    // This is the only field given bounds and a step. The browser input offers
                    // values from 0 to 1 in steps of 0.01, for example 0.35, while every other
                    // field is left unbounded.
                    AddNumberField(fields, 2, "OptimizationRules.TitleTagRules.MaxPercentOfFullTextForKeyPhrases",
                        TitleTagRulesForm.MaxPercentOfFullTextForKeyPhrases, value => TitleTagRulesForm.MaxPercentOfFullTextForKeyPhrases = value, () => TitleTagRulesForm.MaxPercentOfFullTextForKeyPhrases,
                        "0", "1", "0.01");
                });

                AddRulesCard(content, 6, "OptimizationRules.MetaDescriptionRules", MetaDescriptionRulesForm, SaveMetaDescriptionRules, fields =>
                {
                    AddNumberField(fields, 0, "OptimizationRules.MetaDescriptionRules.MinWidthCharacters",
                        MetaDescriptionRulesForm.MinWidthInCharacters, value => MetaDescriptionRulesForm.MinWidthInCharacters = value, () => MetaDescriptionRulesForm.MinWidthInCharacters);
                    AddNumberField(fields, 1, "OptimizationRules.MetaDescriptionRules.MaxWidthCharacters",
                        MetaDescriptionRulesForm.MaxWidthInCharacters, value => MetaDescriptionRulesForm.MaxWidthInCharacters = value, () => MetaDescriptionRulesForm.MaxWidthInCharacters);
                });

                // Closes the first row. The page is laid out as two rows of two cards, and the
                // col-lg-6 class on each card puts two side by side on large screens and stacks
                // them otherwise.
                content.CloseElement();

                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "row");

                AddRulesCard(content, 9, "OptimizationRules.OnPageRules", UpdateOnPageRulesForm, SaveOnPageRules, fields =>
                {
                    AddNumberField(fields, 0, "OptimizationRules.OnPageRules.LowBudgetThreshold",
                        UpdateOnPageRulesForm.LowBudgetThreshold, value => UpdateOnPageRulesForm.LowBudgetThreshold = value, () => UpdateOnPageRulesForm.LowBudgetThreshold);
                    AddNumberField(fields, 1, "OptimizationRules.OnPageRules.MaximumWordCountAtLowBudget",
                        UpdateOnPageRulesForm.MaximumWordCountAtLowBudget, value => UpdateOnPageRulesForm.MaximumWordCountAtLowBudget = value, () => UpdateOnPageRulesForm.MaximumWordCountAtLowBudget);
                    AddNumberField(fields, 2, "OptimizationRules.OnPageRules.MinimumWordCount",
                        UpdateOnPageRulesForm.MinimumWordCount, value => UpdateOnPageRulesForm.MinimumWordCount = value, () => UpdateOnPageRulesForm.MinimumWordCount);
                    AddNumberField(fields, 3, "OptimizationRules.OnPageRules.MaximumWordCount",
                        UpdateOnPageRulesForm.MaximumWordCount, value => UpdateOnPageRulesForm.MaximumWordCount = value, () => UpdateOnPageRulesForm.MaximumWordCount);
                    AddNumberField(fields, 4, "OptimizationRules.OnPageRules.MaximumWordCountForFrontPage",
                        UpdateOnPageRulesForm.MaximumWordCountForFrontPage, value => UpdateOnPageRulesForm.MaximumWordCountForFrontPage = value, () => UpdateOnPageRulesForm.MaximumWordCountForFrontPage);
                    AddNumberField(fields, 5, "OptimizationRules.OnPageRules.MaximumWordCountForProductPage",
                        UpdateOnPageRulesForm.MaximumWordCountForProductPage, value => UpdateOnPageRulesForm.MaximumWordCountForProductPage = value, () => UpdateOnPageRulesForm.MaximumWordCountForProductPage);
                    AddNumberField(fields, 6, "OptimizationRules.OnPageRules.KeyPhraseDensityPercent",
                        UpdateOnPageRulesForm.KeyPhraseDensityPercent, value => UpdateOnPageRulesForm.KeyPhraseDensityPercent = value, () => UpdateOnPageRulesForm.KeyPhraseDensityPercent);
                });

                AddRulesCard(content, 10, "OptimizationRules.LinkBuildingRules", LinkBuildingRulesForm, SaveLinkBuildingRules, fields =>
                {
                    AddNumberField(fields, 0, "OptimizationRules.LinkBuildingRules.BrandedAnchorPercent",
                        LinkBuildingRulesForm.BrandedAnchorPercent, value => LinkBuildingRulesForm.BrandedAnchorPercent = value, () => LinkBuildingRulesForm.BrandedAnchorPercent);
                    AddNumberField(fields, 1, "OptimizationRules.LinkBuildingRules.ExactMatchAnchorPercent",
                        LinkBuildingRulesForm.ExactMatchAnchorPercent, value => LinkBuildingRulesForm.ExactMatchAnchorPercent = value, () => LinkBuildingRulesForm.ExactMatchAnchorPercent);
                    AddNumberField(fields, 2, "OptimizationRules.LinkBuildingRules.GenericAnchorPercent",
                        LinkBuildingRulesForm.GenericAnchorPercent, value => LinkBuildingRulesForm.GenericAnchorPercent = value, () => LinkBuildingRulesForm.GenericAnchorPercent);
                    AddNumberField(fields, 3, "OptimizationRules.LinkBuildingRules.GenericKeyPhrasePercent",
                        LinkBuildingRulesForm.GenericKeyPhrasePercent, value => LinkBuildingRulesForm.GenericKeyPhrasePercent = value, () => LinkBuildingRulesForm.GenericKeyPhrasePercent);
                    AddNumberField(fields, 4, "OptimizationRules.LinkBuildingRules.NakedAnchorPercent",
                        LinkBuildingRulesForm.NakedAnchorPercent, value => LinkBuildingRulesForm.NakedAnchorPercent = value, () => LinkBuildingRulesForm.NakedAnchorPercent);
                    AddNumberField(fields, 5, "OptimizationRules.LinkBuildingRules.TopRankPageTwo",
                        LinkBuildingRulesForm.TopRankPageTwo, value => LinkBuildingRulesForm.TopRankPageTwo = value, () => LinkBuildingRulesForm.TopRankPageTwo);
                    AddNumberField(fields, 6, "OptimizationRules.LinkBuildingRules.BottomRankPageTwo",
                        LinkBuildingRulesForm.BottomRankPageTwo, value => LinkBuildingRulesForm.BottomRankPageTwo = value, () => LinkBuildingRulesForm.BottomRankPageTwo);
                });

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one Bootstrap card: a localized title, then an EditForm bound to the given model
        /// whose submit runs onValidSubmit. The localization keys are derived from the prefix. For
        /// example, "OptimizationRules.OnPageRules" yields "OptimizationRules.OnPageRules.Title"
        /// and "OptimizationRules.OnPageRules.Submit". The outer region lets the caller's single
        /// sequence number stand for all frames inside.
        /// </summary>
        private void AddRulesCard(RenderTreeBuilder builder, int sequence, string localizationPrefix, object model, Func<Task> onValidSubmit, RenderFragment fields)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-lg-6 col-12");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card mb-3 shadow");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-body");

            builder.OpenElement(6, "h5");
            builder.AddAttribute(7, "class", "card-title");
            builder.AddContent(8, _localizer[$"{localizationPrefix}.Title"].Value);
            builder.CloseElement();

            builder.OpenComponent<EditForm>(9);
            builder.AddAttribute(10, "Model", model);
            // Creating the callback with this as receiver makes the page re-render after the save
            // task finishes, which shows the refreshed form values. EditForm invokes it only when
            // its EditContext validation succeeds.
            builder.AddAttribute(11, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, onValidSubmit));
            builder.AddAttribute(12, "ChildContent", (RenderFragment<EditContext>)(editContext => form =>
            {
                // Wrapping the caller's fields in a region isolates their sequence numbers,
                // starting at 0, from the button's numbers 14 to 17 in the same fragment.
                form.OpenRegion(13);
                fields(form);
                form.CloseRegion();

                form.OpenElement(14, "button");
                form.AddAttribute(15, "class", "btn btn-primary");
                form.AddAttribute(16, "type", "submit");
                form.AddContent(17, _localizer[$"{localizationPrefix}.Submit"].Value);
                // Closes the button; the three CloseElement calls that follow the component close
                // card-body, card and the column div, in that order.
                form.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a labelled InputNumber for one form property. The value, setter and expression
        /// together form the two-way binding that InputNumber needs. The setter writes the typed
        /// value back into the form object. The expression identifies the property to the
        /// EditContext for validation state, and InputBase components require it to be supplied.
        /// min, max and step are added only when non-null.
        /// </summary>
        private void AddNumberField<TValue>(RenderTreeBuilder builder, int sequence, string labelKey, TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression, string min = null, string max = null, string step = null)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");

            builder.OpenElement(2, "label");
            builder.AddContent(3, _localizer[labelKey].Value);
            builder.CloseElement();

            builder.OpenComponent<InputNumber<TValue>>(4);
            builder.AddAttribute(5, "class", "form-control");
            // The skipped sequence numbers 6 to 8 for omitted attributes are harmless because the
            // remaining numbers still increase within the region.
            if (min != null)
            {
                builder.AddAttribute(6, "min", min);
            }
            if (max != null)
            {
                builder.AddAttribute(7, "max", max);
            }
            if (step != null)
            {
                builder.AddAttribute(8, "step", step);
            }
            // This is the property's value at render time. After ValueChanged runs the setter, the
            // component re-renders and passes the new value in here.
            builder.AddAttribute(9, "Value", value);
            builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.AddAttribute(11, "ValueExpression", valueExpression);
            builder.CloseComponent();

            builder.CloseElement();

            builder.CloseRegion();
        }
    }
}
