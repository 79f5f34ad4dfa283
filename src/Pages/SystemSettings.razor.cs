/*
 * Edits system-wide crawl settings and two lists of generic anchor templates. On init it GETs
 * systemSettings, and UpdateUi stores the model and copies the editable values into a private
 * SettingsForm. Saving, adding a template and deleting a template each call the backend, and a
 * non-null response goes back through UpdateUi. UpdateUi replaces both the model and the form and
 * shows a success toast. The render tree is built by hand behind an AuthorizeView limited to the
 * "analysis:systemsettings" role, and nothing is shown until a model has loaded. Helper methods
 * wrap their output in regions, so each helper numbers its frames from zero.
 */
using System.Linq.Expressions;
using Analyses.Contract.Api.SystemSettingsApiModels;
using Analyses.WebUI.Components.Forms;
using Analyses.WebUI.Services;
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
using Blazored.LocalStorage;
using System.Net.Http;

namespace Analyses.WebUI.Pages
{
    [Route("/SystemSettings")]
    public class SystemSettings : ComponentBase
    {
        /// <summary>
        /// Null until the first GET returns a model. While it is null, the authorized fragment
        /// renders nothing.
        /// </summary>
        public SystemSettingsApiModel? SystemSettingsModel { get; set; }
        /// <summary>
        /// Bound to the EditForm, and replaced with a new instance on every successful backend
        /// call, not just saves. So unsaved field edits are discarded when a template is added or
        /// deleted.
        /// </summary>
        private SettingsForm SystemSettingsSettingsForm { get; set; } = new SettingsForm();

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
        /// If the GET yields null, SystemSettingsModel stays null and the page stays empty, with no
        /// toast.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var systemSettings = await _backendApiService.GetAsync<SystemSettingsApiModel>("systemSettings");

            if (systemSettings is not null)
            {
                await UpdateUi(systemSettings, true);
            }
        }


        /// <summary>
        /// The isLoad flag suppresses the success toast for the initial load only. The work is
        /// synchronous and returns a completed task.
        /// </summary>
        private Task UpdateUi(SystemSettingsApiModel systemSettings, bool isLoad = false)
        {
            SystemSettingsModel = systemSettings;
            // The deadline TimeSpan becomes fractional days, so 36 hours shows as 1.5.
            SystemSettingsSettingsForm = new SettingsForm
            {
                DefaultDeadlineInDays = systemSettings.DefaultKeyPhraseAnalysisDeadline.TotalDays,
                PagesPerBurst = systemSettings.PagesPerBurst,
                MaxPagesToCrawl = systemSettings.MaxPagesToCrawl
            };

            if (!isLoad)
            {
                _toastService.ShowSuccess(_localizer["Toast.Success"]);
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// Runs only from OnValidSubmit. TimeSpan.FromDays reverses the load conversion, so 1.5
        /// becomes 36 hours. The values go out as they stand, because this page does no range
        /// checks of its own.
        /// </summary>
        private async Task SaveSettings()
        {
            var model = new UpdateSystemSettingsApiModel
            {
                PagesPerBurst = SystemSettingsSettingsForm.PagesPerBurst,
                MaxPagesToCrawl = SystemSettingsSettingsForm.MaxPagesToCrawl,
                DefaultKeyPhraseAnalysisDeadline = TimeSpan.FromDays(SystemSettingsSettingsForm.DefaultDeadlineInDays)
            };

            // The response is the full updated settings model, so the form and both template lists
            // are refreshed from it.
            var systemSettingsApiModel = await _backendApiService.PostAsync<UpdateSystemSettingsApiModel, SystemSettingsApiModel>("systemSettings", model);

            if (systemSettingsApiModel is not null)
            {
                await UpdateUi(systemSettingsApiModel);
            }
        }


        /// <summary>
        /// Shares its request shape with GenericKeyPhraseAnchorFormSubmitted, and only the endpoint
        /// differs. The returned full model refreshes both lists.
        /// </summary>
        private async Task GenericAnchorFormSubmitted(AnchorTemplateForm.AnchorTemplateFormInput form)
        {
            var model = new AddAnchorTemplateApiModel
            {
                Template = form.Template,
                LanguageCode = form.LanguageCode
            };

            var systemSettingsApiModel = await _backendApiService.PostAsync<AddAnchorTemplateApiModel, SystemSettingsApiModel>("systemSettings/GenericAnchorTemplate", model);

            if (systemSettingsApiModel is not null)
            {
                await UpdateUi(systemSettingsApiModel);
            }
        }

        /// <summary>
        /// Same flow as GenericAnchorFormSubmitted, but the template goes to the key-phrase list
        /// endpoint.
        /// </summary>
        private async Task GenericKeyPhraseAnchorFormSubmitted(AnchorTemplateForm.AnchorTemplateFormInput form)
        {
            var model = new AddAnchorTemplateApiModel
            {
                Template = form.Template,
                LanguageCode = form.LanguageCode
            };

            var systemSettingsApiModel = await _backendApiService.PostAsync<AddAnchorTemplateApiModel, SystemSettingsApiModel>("systemSettings/GenericKeyPhraseAnchorTemplate", model);

            if (systemSettingsApiModel is not null)
            {
                await UpdateUi(systemSettingsApiModel);
            }
        }


        /// <summary>
        /// Deletes by the template's Id, and the response carries the remaining settings.
        /// </summary>
        private async Task DeleteTemplate(Guid id)
        {
            var systemSettingsApiModel = await _backendApiService.DeleteAsync<SystemSettingsApiModel>($"systemSettings/GenericAnchorTemplate/{id}");

            if (systemSettingsApiModel is not null)
            {
                await UpdateUi(systemSettingsApiModel);
            }
        }


        /// <summary>
        /// The key-phrase counterpart of DeleteTemplate, with its own endpoint.
        /// </summary>
        private async Task DeleteKeyPhraseTemplate(Guid id)
        {
            var systemSettingsApiModel = await _backendApiService.DeleteAsync<SystemSettingsApiModel>($"systemSettings/GenericKeyPhraseAnchorTemplate/{id}");

            if (systemSettingsApiModel is not null)
            {
                await UpdateUi(systemSettingsApiModel);
            }
        }


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            // AuthorizeView calls the Authorized fragment only for users in this role.
            builder.AddAttribute(1, "Roles", "analysis:systemsettings");
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                // Copied into a local so the item lambdas below read the same model instance
                // throughout this render.
                var systemSettings = SystemSettingsModel;

                if (systemSettings is null)
                {
                    return;
                }

                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "row mb-2");
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "col-lg-6 col-12");
                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "card shadow");
                content.OpenElement(9, "div");
                content.AddAttribute(10, "class", "card-body");
                content.OpenElement(11, "h5");
                content.AddAttribute(12, "class", "card-title");
                content.AddContent(13, _localizer["SystemSettings.Title"].Value);
                content.CloseElement();
                // The EditForm gets the current SettingsForm instance, which UpdateUi swaps after
                // each successful call.
                content.OpenComponent<EditForm>(14);
                content.AddAttribute(15, "Model", SystemSettingsSettingsForm);
                content.AddAttribute(16, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveSettings));
                // The EditContext argument is not used. The method group RenderSettingsFields
                // serves as the form body.
                content.AddAttribute(17, "ChildContent", (RenderFragment<EditContext>)(settingsContext => RenderSettingsFields));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(18, "div");
                content.AddAttribute(19, "class", "row");
                // The two cards take sequences 20 and 21, and each wraps its contents in its own
                // region.
                RenderTemplateCard(content, 20, "SystemSettings.GenericAnchorTemplates", items =>
                {
                    foreach (var genericAnchorTemplate in systemSettings.GenericAnchorTemplates)
                    {
                        // A foreach variable is fresh on each iteration, so each delete lambda
                        // keeps its own template's Id.
                        RenderTemplateItem(items, genericAnchorTemplate.Template, genericAnchorTemplate.Language.Code, () => DeleteTemplate(genericAnchorTemplate.Id));
                    }
                }, GenericAnchorFormSubmitted);
                RenderTemplateCard(content, 21, "SystemSettings.GenericKeyPhraseAnchorTemplates", items =>
                {
                    foreach (var anchorTemplate in systemSettings.GenericKeyPhraseAnchorTemplates)
                    {
                        RenderTemplateItem(items, anchorTemplate.Template, anchorTemplate.Language.Code, () => DeleteKeyPhraseTemplate(anchorTemplate.Id));
                    }
                }, GenericKeyPhraseAnchorFormSubmitted);
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// As the EditForm's child fragment, this uses its own sequence numbering, starting at 0.
        /// Each field is a region, and the submit button triggers OnValidSubmit.
        /// </summary>
        private void RenderSettingsFields(RenderTreeBuilder builder)
        {
            RenderNumberField(builder, 0, "SystemSettings.MaxPagesToCrawl",
                SystemSettingsSettingsForm.MaxPagesToCrawl,
                value => SystemSettingsSettingsForm.MaxPagesToCrawl = value,
                () => SystemSettingsSettingsForm.MaxPagesToCrawl);

            RenderNumberField(builder, 1, "SystemSettings.PagesPerBurst",
                SystemSettingsSettingsForm.PagesPerBurst,
                value => SystemSettingsSettingsForm.PagesPerBurst = value,
                () => SystemSettingsSettingsForm.PagesPerBurst,
                "SystemSettings.ExplainPagesPerBurstInput");

            RenderNumberField(builder, 2, "SystemSettings.DefaultDeadlineInDays",
                SystemSettingsSettingsForm.DefaultDeadlineInDays,
                value => SystemSettingsSettingsForm.DefaultDeadlineInDays = value,
                () => SystemSettingsSettingsForm.DefaultDeadlineInDays,
                "SystemSettings.ExplainDeadlineInDaysInput");

            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "submit");
            builder.AddAttribute(5, "class", "btn btn-primary");
            builder.AddContent(6, _localizer["SystemSettings.Submit"].Value);
            builder.CloseElement();
        }

        /// <summary>
        /// Being generic lets one helper render both the int and double fields. InputNumber needs
        /// ValueExpression to identify the bound field for validation, and InputBase throws without
        /// it.
        /// </summary>
        private void RenderNumberField<TValue>(RenderTreeBuilder builder, int sequence, string labelKey, TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression, string? explanationKey = null)
        {
            // The region scopes the inner sequence numbers 0–11, so repeated calls at sequences 0,
            // 1 and 2 do not collide.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.OpenElement(2, "label");
            builder.AddContent(3, _localizer[labelKey].Value);
            builder.CloseElement();
            builder.OpenComponent<InputNumber<TValue>>(4);
            builder.AddAttribute(5, "class", "form-control");
            builder.AddAttribute(6, "Value", value);
            // setValue writes straight into the SettingsForm property, and the EventCallback
            // re-renders this component.
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.AddAttribute(8, "ValueExpression", valueExpression);
            builder.CloseComponent();

            // Help text is rendered only when a key is given, so MaxPagesToCrawl has none.
            if (explanationKey is not null)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "form-text");
                builder.AddContent(11, _localizer[explanationKey].Value);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a card with a localized title, a list filled by renderTemplates, a separator, and
        /// an AnchorTemplateForm. The form's submission is routed to formSubmitted.
        /// </summary>
        private void RenderTemplateCard(RenderTreeBuilder builder, int sequence, string titleKey, Action<RenderTreeBuilder> renderTemplates, Func<AnchorTemplateForm.AnchorTemplateFormInput, Task> formSubmitted)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-lg-6 col-12");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card shadow");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-body");
            builder.OpenElement(6, "h5");
            builder.AddAttribute(7, "class", "card-title");
            builder.AddContent(8, _localizer[titleKey].Value);
            builder.CloseElement();
            builder.OpenElement(9, "ul");
            builder.AddAttribute(10, "class", "list-group");
            // Every item opens region 0 at the same sequence, so on re-render the items are
            // matched by position rather than by Id.
            builder.OpenRegion(11);
            renderTemplates(builder);
            builder.CloseRegion();
            builder.CloseElement();
            builder.AddMarkupContent(12, "<hr>");
            builder.OpenComponent<AnchorTemplateForm>(13);
            builder.AddAttribute(14, "OnFormSubmitted", EventCallback.Factory.Create<AnchorTemplateForm.AnchorTemplateFormInput>(this, formSubmitted));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// template and languageCode are taken as object and rendered through their string form, so
        /// a null shows as empty text.
        /// </summary>
        private void RenderTemplateItem(RenderTreeBuilder builder, object? template, object? languageCode, Func<Task> deleteTemplate)
        {
            builder.OpenRegion(0);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "list-group-item d-flex justify-content-between align-items-center");
            builder.AddContent(2, template);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "role", "group");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "badge bg-primary");
            builder.AddContent(7, languageCode);
            builder.CloseElement();
            builder.OpenElement(8, "button");
            // Wrapped as an EventCallback with this receiver, so the page re-renders once the
            // delete task finishes.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, deleteTemplate));
            builder.AddAttribute(10, "class", "btn btn-sm btn-danger text-white");
            builder.AddMarkupContent(11, "<span class=\"oi oi-trash\" aria-hidden=\"true\"></span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Working copy bound to the EditForm. Using double for the deadline lets fractional days
        /// round-trip through TimeSpan.
        /// </summary>
        private class SettingsForm
        {
            public double DefaultDeadlineInDays { get; set; }
            public int MaxPagesToCrawl { get; set; }
            public int PagesPerBurst { get; set; }
        }
    }
}
