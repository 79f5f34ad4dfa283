/*
 * Renders the sticky header card above a key-phrase analysis and moves the analysis through its
 * workflow from that card. BuildRenderTree wraps everything in an AuthorizeView.
 * BuildAuthorizedContent then chooses which controls to show from three inputs: the analysis state
 * index, the TopBarView parameter and the current user's roles. Each button handler may first ask
 * for confirmation in a modal, then calls BackendApiService. When a non-null analysis comes back,
 * it passes that analysis to UpdateKeyPhraseAnalysis, which replaces the local copy, keeps the
 * assignee dropdown in step, notifies the parent through OnAnalysisUpdated and re-renders. Added
 * pages are reported through OnWebsiteUpdated, and read-only changes through OnReadOnlyUpdated.
 */
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.Contract.Api.Users;
using Analyses.Contract.Api.Websites;
using Analyses.WebUI.Services;
using Blazor.Common.Modals;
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
using SolroMex.Blazor.Common.Authentication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;

namespace Analyses.WebUI.Components;

/// <summary>
/// The parent is expected to supply KeyPhraseAnalysis, TitleLabel and TopBarView. Website is used
/// only by the add-page and crawl actions, which return without doing anything when it is null.
/// </summary>
public class AnalysisTopBar : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this component opens itself, so style rules
    /// keyed on that attribute match them; child components such as EditForm, InputSelect and
    /// InputText are not given it.
    /// </summary>
    private const string ScopeId = "b-ra59d3hskw";

    [Inject] private NavigationManager _navigation { get; set; } = default!;
    [Inject] private IToastService _toastService { get; set; } = default!;
    [Inject] private ILocalStorageService _localStorageService { get; set; } = default!;
    [Inject] private IModalService _modalService { get; set; } = default!;
    [Inject] private BackendApiService _backendApiService { get; set; } = default!;
    [Inject] private IStringLocalizer<App> _localizer { get; set; } = default!;
    [Inject] private IJSRuntime _js { get; set; } = default!;
    [Inject] private HttpClient _httpClient { get; set; } = default!;

    /// <summary>
    /// Null until the parent has loaded it, and while null only the Loader renders. Handlers
    /// overwrite it with the server's response, and the parent's next parameter set overwrites it
    /// again.
    /// </summary>
    [Parameter] public KeyPhraseAnalysisApiModel? KeyPhraseAnalysis { get; set; }
    /// <summary>
    /// Target of the add-page form and the crawl modal. Its Pages list is appended to in place when
    /// a new page comes back.
    /// </summary>
    [Parameter] public WebsiteDetailApiModel? Website { get; set; }
    /// <summary>
    /// Raised with the server's updated analysis after each successful action, but not when the
    /// parent itself supplies a new analysis.
    /// </summary>
    [Parameter] public EventCallback<KeyPhraseAnalysisApiModel> OnAnalysisUpdated { get; set; }
    [Parameter] public EventCallback<WebsiteDetailApiModel> OnWebsiteUpdated { get; set; }
    [Parameter] public EventCallback<bool> OnReadOnlyUpdated { get; set; }
    [Parameter] public string? TitleLabel { get; set; }
    /// <summary>
    /// Selects which sections render. Filtering shows the add-URL form, page counts and crawl
    /// tools. KeyPhrasing, Approval and Finished show volume totals, KeyPhrasing and Approval add
    /// key-phrase tools, and Approval adds the read-only toggle.
    /// </summary>
    [Parameter] public TopBarView TopBarView { get; set; }
    /// <summary>
    /// Flipped locally by ToggleReadOnly and reported through OnReadOnlyUpdated. Within this
    /// component it only decides which of the two toggle buttons is shown.
    /// </summary>
    [Parameter] public bool IsReadOnly { get; set; } = false;

    /// <summary>
    /// Backs the add-URL text box. AddNewUrl swaps in a fresh instance after each submit, which
    /// clears the box.
    /// </summary>
    private AddPageInputForm AddPageInput { get; set; } = new ();
    /// <summary>
    /// Holds the dropdown's displayed value and is also sent as the body of the reassign request.
    /// UpdateKeyPhraseAnalysis resets it to the current assignee's AuthId.
    /// </summary>
    private AssignUserToKeyPhraseAnalysisApiModel AssignUserForm { get; set; } = new ();
    /// <summary>
    /// Options for the assignee dropdown, fetched once. If the request yields null, the list stays
    /// empty and only the no-user option appears.
    /// </summary>
    private List<UserApiModel> Users { get; set; } = new ();
    /// <summary>
    /// Set around the search-volume request; while true, the key-phrasing view's get-volume button
    /// carries the disabled CSS class.
    /// </summary>
    private bool IsGettingVolume = false;
    /// <summary>
    /// Set around the zero-volume delete; while true, the remove-zero-volume button carries the
    /// disabled CSS class in both the key-phrasing and approval views.
    /// </summary>
    private bool IsRemovingZeroVolume = false;
    
    protected override async Task OnInitializedAsync()
    {
        // Runs once per component instance. A render can happen while this request is awaited, so
        // the dropdown may briefly list only the no-user option.
        var users = await _backendApiService.GetAsync<List<UserApiModel>>("Users");
        if(users != null)
            Users = users;
        
        await base.OnInitializedAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Routes the parent's analysis through UpdateKeyPhraseAnalysis so the dropdown value
        // follows the current assignee. triggerCallback is false because the data came from the
        // parent, and echoing it back would report the parent's own data to it as an update.
        if(KeyPhraseAnalysis != null)
            await UpdateKeyPhraseAnalysis(KeyPhraseAnalysis, false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only the Authorized fragment is supplied, so nothing renders while authorisation is
        // pending or for users who are not authorised. Sequence numbers here and in the fragments
        // are fixed per call site and must stay constant, because the renderer diffs frames by
        // them.
        builder.OpenComponent<AuthorizeView>(0);
        builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder => BuildAuthorizedContent(authorizedBuilder, context)));
        builder.CloseComponent();
    }

    private void BuildAuthorizedContent(RenderTreeBuilder builder, AuthenticationState context)
    {
        // Shown until the parent supplies an analysis, which lets everything below dereference
        // KeyPhraseAnalysis without further checks.
        if (KeyPhraseAnalysis == null)
        {
            builder.OpenComponent<Loader>(2);
            builder.CloseComponent();
            return;
        }

        var user = context.User;
        // Numeric state compared against KeyPhraseAnalysisState casts throughout. For example, a
        // New analysis in the filtering view shows the ready-for-specialist button and the
        // remove-all-pages button, but no link to the key-phrase view.
        var stateIndex = KeyPhraseAnalysis.State.Index;

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card shadow sticky-box");
        builder.AddAttribute(5, ScopeId);
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card-body");
        builder.AddAttribute(8, ScopeId);

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "row");
        builder.AddAttribute(11, ScopeId);

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "col-3 title");
        builder.AddAttribute(14, ScopeId);
        builder.OpenElement(15, "h2");
        builder.AddAttribute(16, ScopeId);
        // TitleLabel is used as a localisation key and is required; the ! operator does not guard
        // against null at run time.
        builder.AddContent(17, _localizer[TitleLabel!].Value);
        builder.CloseElement();
        builder.CloseElement();
        // Whitespace text between sibling elements, matching what markup would produce, so inline
        // buttons and labels keep their spacing.
        builder.AddMarkupContent(18, "\n");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "col-3");
        builder.AddAttribute(21, ScopeId);
        // The assignee can be changed only by users in the filtering or review role, and not while
        // the analysis is finished, the only state in which Restart is offered.
        var canAssignUser = (user.IsInRole("analysis:keyphraseanalysis:filtering") || user.IsInRole("analysis:keyphraseanalysis:review"))
                            && stateIndex != (int)KeyPhraseAnalysisState.Finished;
        if (canAssignUser)
        {
            // Picking an option calls AssignUser directly through ValueChanged. The form has no
            // submit handler and exists to cascade the EditContext that InputSelect needs.
            builder.OpenComponent<EditForm>(22);
            builder.AddAttribute(23, "Model", AssignUserForm);
            builder.AddAttribute(24, "ChildContent", (RenderFragment<EditContext>)(_ => BuildAssignUserForm));
            builder.CloseComponent();
        }
        else if (KeyPhraseAnalysis.AssignedUser != null)
        {
            // Users who may not reassign see the current assignee in a disabled input.
            builder.OpenElement(25, "label");
            builder.AddAttribute(26, ScopeId);
            builder.AddContent(27, _localizer["TopBar.AssignedUser"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n");
            builder.OpenElement(29, "input");
            builder.AddAttribute(30, "disabled", "disabled");
            builder.AddAttribute(31, "value", KeyPhraseAnalysis.AssignedUser.Name);
            builder.AddAttribute(32, ScopeId);
            builder.CloseElement();
        }
        else
        {
            // With no assignee and no right to reassign, the only option is to claim the analysis
            // through AssignToMe.
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AssignToMe));
            builder.AddAttribute(35, "class", "btn btn-primary");
            builder.AddAttribute(36, ScopeId);
            builder.AddContent(37, _localizer["TopBar.AssignToMe"].Value);
            builder.CloseElement();
        }

        if (TopBarView == TopBarView.Filtering)
        {
            // No validator component is added, so OnValidSubmit fires on every submit and
            // AddNewUrl does the empty-URL check itself.
            builder.OpenComponent<EditForm>(38);
            builder.AddAttribute(39, "Model", AddPageInput);
            builder.AddAttribute(40, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, AddNewUrl));
            builder.AddAttribute(41, "ChildContent", (RenderFragment<EditContext>)(_ => BuildAddPageForm));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(42, "\n");

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "col-3");
        builder.AddAttribute(45, ScopeId);
        // The link to the key-phrase view appears only after the analysis has left the New state.
        if (stateIndex > (int)KeyPhraseAnalysisState.New && TopBarView == TopBarView.Filtering)
        {
            builder.OpenElement(46, "a");
            builder.AddAttribute(47, "href", $"Analysis/{KeyPhraseAnalysis.Id}/keyPhrases");
            builder.AddAttribute(48, "class", "btn btn-primary");
            builder.AddAttribute(49, ScopeId);
            builder.AddContent(50, _localizer["TopBar.KeyPhrases"].Value);
            builder.CloseElement();
        }
        // The link back to filtering appears in the other views, and only for users in the
        // filtering role.
        if (TopBarView != TopBarView.Filtering && user.IsInRole("analysis:keyphraseanalysis:filtering"))
        {
            builder.OpenElement(51, "a");
            builder.AddAttribute(52, "href", $"Analysis/{KeyPhraseAnalysis.Id}/");
            builder.AddAttribute(53, "class", "btn btn-primary");
            builder.AddAttribute(54, ScopeId);
            builder.AddContent(55, _localizer["TopBar.Filtering"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(56, "\n");

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "col-3");
        builder.AddAttribute(59, ScopeId);
        // Only one state-transition control is shown at a time. New offers "ready for specialist",
        // ReadyForSpecialist offers "send to approval" (key-phrasing view only), WaitingForApproval
        // offers approve or decline to reviewers, and Finished offers restart.
        if (stateIndex == (int)KeyPhraseAnalysisState.New)
        {
            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "type", "button");
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MarkReadyForSpecialist));
            builder.AddAttribute(63, "class", "btn btn-primary");
            builder.AddAttribute(64, ScopeId);
            builder.AddContent(65, _localizer["TopBar.MarkReadyForSpecialist"].Value);
            builder.CloseElement();
        }
        // Sending to approval is offered only from the key-phrasing view, so a ReadyForSpecialist
        // analysis shows no transition button while filtering.
        if (stateIndex == (int)KeyPhraseAnalysisState.ReadyForSpecialist && TopBarView == TopBarView.KeyPhrasing)
        {
            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "type", "button");
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendToApproval));
            builder.AddAttribute(69, "class", "btn btn-primary");
            builder.AddAttribute(70, ScopeId);
            builder.AddContent(71, _localizer["TopBar.SendToApproval"].Value);
            builder.CloseElement();
        }
        // Approve and Decline each open a modal first. The state changes only after the modal is
        // confirmed and the server returns the updated analysis.
        if (stateIndex == (int)KeyPhraseAnalysisState.WaitingForApproval && user.IsInRole("analysis:keyphraseanalysis:review"))
        {
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "btn-group");
            builder.AddAttribute(74, "role", "group");
            builder.AddAttribute(75, ScopeId);
            builder.OpenElement(76, "button");
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Approve));
            builder.AddAttribute(78, "class", "btn btn-primary");
            builder.AddAttribute(79, ScopeId);
            builder.AddContent(80, _localizer["TopBar.Approve"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(81, "\n");
            builder.OpenElement(82, "button");
            builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Decline));
            builder.AddAttribute(84, "class", "btn btn-secondary");
            builder.AddAttribute(85, ScopeId);
            builder.AddContent(86, _localizer["TopBar.Decline"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        if (stateIndex == (int)KeyPhraseAnalysisState.Finished
            && (user.IsInRole("analysis:keyphraseanalysis:review") || user.IsInRole("analysis:keyphraseanalysis:filtering")))
        {
            // Restart is open to the reviewer and filtering roles, the same pair that may reassign
            // the user in the other states.
            builder.OpenElement(87, "button");
            builder.AddAttribute(88, "type", "button");
            builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Restart));
            builder.AddAttribute(90, "class", "btn btn-sm btn-danger right");
            builder.AddAttribute(91, ScopeId);
            builder.AddContent(92, _localizer["TopBar.Restart"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(93, "\n");

        builder.OpenElement(94, "div");
        builder.AddAttribute(95, "class", "row mt-1");
        builder.AddAttribute(96, ScopeId);

        builder.OpenElement(97, "div");
        builder.AddAttribute(98, "class", "col-3");
        builder.AddAttribute(99, ScopeId);
        builder.OpenElement(100, "h6");
        builder.AddAttribute(101, ScopeId);
        // KeyPhraseAnalysis.Website is dereferenced without a check, so the analysis must arrive
        // with its website populated.
        builder.AddContent(102, KeyPhraseAnalysis.Website.BrandName);
        builder.AddContent(103, " | ");
        builder.AddContent(104, KeyPhraseAnalysis.Website.Url);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(105, "\n");

        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "class", "col-6");
        builder.AddAttribute(108, ScopeId);
        if (TopBarView == TopBarView.Filtering)
        {
            builder.OpenElement(109, "h6");
            builder.AddAttribute(110, ScopeId);
            builder.AddContent(111, _localizer["TopBar.IncludedPages"].Value);
            builder.AddContent(112, " ");
            // Counts are added as objects and rendered in string form. For example,
            // PagesInAnalysis 12 and PagesOnWebsite 340 render as the included-pages label, 12,
            // the of-total label and 340.
            builder.AddContent(113, KeyPhraseAnalysis.PagesInAnalysis);
            builder.AddMarkupContent(114, "\n");
            builder.AddContent(115, _localizer["TopBar.IncludedPagesOfTotal"].Value);
            builder.AddContent(116, " ");
            builder.AddContent(117, KeyPhraseAnalysis.PagesOnWebsite);
            builder.CloseElement();
        }
        // The Finished view shows these totals but gets no tools in the right-hand column.
        if (TopBarView == TopBarView.KeyPhrasing || TopBarView == TopBarView.Approval || TopBarView == TopBarView.Finished)
        {
            builder.OpenElement(118, "h6");
            builder.AddAttribute(119, ScopeId);
            builder.AddContent(120, KeyPhraseAnalysis.TotalSearchVolume);
            builder.AddContent(121, " ");
            builder.AddContent(122, _localizer["TopBar.SearchVolumeFrom"].Value);
            builder.AddMarkupContent(123, "\n");
            builder.AddContent(124, KeyPhraseAnalysis.KeyPhraseCount);
            builder.AddContent(125, " ");
            builder.AddContent(126, _localizer["TopBar.KeyPhrasesOn"].Value);
            builder.AddMarkupContent(127, "\n");
            builder.AddContent(128, KeyPhraseAnalysis.PagesWithKeyPhrases);
            builder.AddContent(129, " ");
            builder.AddContent(130, _localizer["TopBar.Pages"].Value);
            builder.CloseElement();
        }
        if (TopBarView == TopBarView.Approval)
        {
            // Each label names the action the click will take: while read-only the button offers
            // enabling editing, otherwise disabling it.
            if (IsReadOnly)
            {
                builder.OpenElement(131, "button");
                builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleReadOnly));
                builder.AddAttribute(133, "class", "btn btn-primary");
                builder.AddAttribute(134, ScopeId);
                builder.AddContent(135, _localizer["TopBar.EnableEditing"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(136, "button");
                builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleReadOnly));
                builder.AddAttribute(138, "class", "btn btn-secondary");
                builder.AddAttribute(139, ScopeId);
                builder.AddContent(140, _localizer["TopBar.DisableEditing"].Value);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.AddMarkupContent(141, "\n");

        builder.OpenElement(142, "div");
        builder.AddAttribute(143, "class", "col-3");
        builder.AddAttribute(144, ScopeId);
        if (TopBarView == TopBarView.Filtering)
        {
            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "btn-group");
            builder.AddAttribute(147, "role", "group");
            builder.AddAttribute(148, ScopeId);
            // Removing all pages is offered only in the New state. Crawling is offered in the
            // filtering view whatever the state.
            if (stateIndex == (int)KeyPhraseAnalysisState.New)
            {
                builder.OpenElement(149, "button");
                builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestRemoveAllPagesModal));
                builder.AddAttribute(151, "class", "btn btn-warning");
                builder.AddAttribute(152, "type", "button");
                builder.AddAttribute(153, ScopeId);
                builder.AddContent(154, _localizer["TopBar.RemoveAllPages"].Value);
                builder.CloseElement();
            }
            // The crawl button is shown in the filtering view whatever the state.
            // OpenCrawlWebsiteModal does not await the modal, so closing it does not refresh this
            // bar.
            builder.OpenElement(155, "button");
            builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCrawlWebsiteModal));
            builder.AddAttribute(157, "class", "btn btn-secondary");
            builder.AddAttribute(158, ScopeId);
            builder.AddContent(159, _localizer["TopBar.CrawlWebsite"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        if (TopBarView == TopBarView.KeyPhrasing)
        {
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "btn-group");
            builder.AddAttribute(162, "role", "group");
            builder.AddAttribute(163, ScopeId);
            builder.OpenElement(164, "button");
            builder.AddAttribute(165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveZeroVolumeKeyPhrases));
            // The busy flags only add a CSS class. The onclick handler stays attached either way.
            builder.AddAttribute(166, "class", "btn btn-primary btn-sm " + (IsRemovingZeroVolume ? "disabled" : ""));
            builder.AddAttribute(167, ScopeId);
            builder.AddContent(168, _localizer["TopBar.RemoveZeroVolumeKeyPhrases"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(169, "\n");
            builder.OpenElement(170, "button");
            builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetVolumeForKeyPhrases));
            builder.AddAttribute(172, "class", "btn btn-primary btn-sm " + (IsGettingVolume ? "disabled" : ""));
            builder.AddAttribute(173, ScopeId);
            builder.AddContent(174, _localizer["TopBar.GetVolumeForKeyPhrases"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(175, "\n");
            builder.OpenElement(176, "button");
            builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveAllKeyPhrases));
            builder.AddAttribute(178, "class", "btn btn-danger btn-sm");
            builder.AddAttribute(179, ScopeId);
            builder.AddContent(180, _localizer["TopBar.RemoveAllKeyPhrases"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(181, "\n");
            builder.OpenElement(182, "button");
            builder.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveAllSuggestions));
            builder.AddAttribute(184, "class", "btn btn-warning btn-sm");
            builder.AddAttribute(185, ScopeId);
            builder.AddContent(186, _localizer["TopBar.RemoveAllSuggestions"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        if (TopBarView == TopBarView.Approval)
        {
            // The approval view offers only the two volume tools, without the bulk removals of the
            // key-phrasing view.
            builder.OpenElement(187, "button");
            builder.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveZeroVolumeKeyPhrases));
            builder.AddAttribute(189, "class", "btn btn-primary btn-sm " + (IsRemovingZeroVolume ? "disabled" : ""));
            builder.AddAttribute(190, ScopeId);
            builder.AddContent(191, _localizer["TopBar.RemoveZeroVolumeKeyPhrases"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(192, "\n");
            builder.OpenElement(193, "button");
            builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetVolumeForKeyPhrases));
            builder.AddAttribute(195, "class", "btn btn-primary btn-sm");
            builder.AddAttribute(196, ScopeId);
            builder.AddContent(197, _localizer["TopBar.GetVolumeForKeyPhrases"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Rendered as the EditForm's child content so that InputSelect receives the cascaded
    /// EditContext. InputSelect also throws at run time if ValueExpression is not supplied.
    /// </summary>
    private void BuildAssignUserForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(200, "label");
        builder.AddAttribute(201, ScopeId);
        builder.AddContent(202, _localizer["TopBar.AssignedUser"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(203, "\n");
        builder.OpenComponent<InputSelect<string>>(204);
        builder.AddAttribute(205, "class", "form-select");
        builder.AddAttribute(206, "ValueExpression", (Expression<Func<string?>>)(() => AssignUserForm.UserAuthId));
        builder.AddAttribute(207, "ValueChanged", EventCallback.Factory.Create<string>(this, AssignUser));
        // Value is read from AssignUserForm on each render, so restoring UserAuthId after a failed
        // reassignment feeds the previous assignee back in as the value.
        builder.AddAttribute(208, "Value", AssignUserForm.UserAuthId);
        builder.AddAttribute(209, "ChildContent", (RenderFragment)BuildUserOptions);
        builder.CloseComponent();
    }

    private void BuildUserOptions(RenderTreeBuilder builder)
    {
        builder.OpenElement(210, "option");
        // The valueless value attribute gives this option an empty value. Choosing it reaches
        // AssignUser as empty, which is treated as unassigning.
        builder.AddAttribute(211, "value");
        builder.AddAttribute(212, ScopeId);
        builder.AddContent(213, _localizer["AnalysisFiltering.Select.NoUserAssigned"].Value);
        builder.CloseElement();
        // One option per loaded user, keyed by AuthId. The same sequence numbers repeat on each
        // iteration, and with no keys set the diff matches options by position.
        foreach (var user in Users)
        {
            builder.OpenElement(214, "option");
            builder.AddAttribute(215, "value", user.AuthId);
            builder.AddAttribute(216, ScopeId);
            builder.AddContent(217, user.Name);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The text box writes straight into AddPageInput.Url through ValueChanged; AddNewUrl reads
    /// that property when the form is submitted.
    /// </summary>
    private void BuildAddPageForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(220, "label");
        builder.AddAttribute(221, ScopeId);
        builder.AddContent(222, _localizer["TopBar.AddUrl"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(223, "\n");
        builder.OpenComponent<InputText>(224);
        builder.AddAttribute(225, "class", "form-control");
        builder.AddAttribute(226, "Value", AddPageInput.Url);
        builder.AddAttribute(227, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { AddPageInput.Url = value; }));
        builder.AddAttribute(228, "ValueExpression", (Expression<Func<string?>>)(() => AddPageInput.Url));
        builder.CloseComponent();
    }

    /// <summary>
    /// An empty or null id means unassign through DELETE; any other id is stored in AssignUserForm
    /// and sent with PUT. For example, switching from user A to user B sets UserAuthId to B, and if
    /// the PUT returns null it is put back to A.
    /// </summary>
    private async Task AssignUser(string? userAuthId)
    {
        if(KeyPhraseAnalysis == null)
            return;
        
        if(string.IsNullOrEmpty(userAuthId))
        {
            // If this DELETE returns null, AssignUserForm keeps its previous value and the
            // analysis is not replaced.
            var analysis = await _backendApiService.DeleteAsync<KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis!.Id}/user");
            if(analysis != null)
            {
                await UpdateKeyPhraseAnalysis(analysis);
                _toastService.ShowSuccess(_localizer["Toast.UserAssigned"]);
            }
        }
        else
        {
            // Set before the request because AssignUserForm itself is the request body.
            AssignUserForm.UserAuthId = userAuthId;
            var assignedAnalysis = await _backendApiService.PutAsync<AssignUserToKeyPhraseAnalysisApiModel, KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis!.Id}/user", AssignUserForm);
            if(assignedAnalysis != null)
            {
                await UpdateKeyPhraseAnalysis(assignedAnalysis);
                _toastService.ShowSuccess(_localizer["Toast.UserAssigned"]);
            }
            else
                AssignUserForm.UserAuthId = KeyPhraseAnalysis.AssignedUser?.AuthId;
        }
    }

    /// <summary>
    /// Adds the page to the website rather than to the analysis, and reports it to the parent
    /// through OnWebsiteUpdated.
    /// </summary>
    private async Task AddNewUrl()
    {
        if (string.IsNullOrEmpty(AddPageInput.Url))
            return;
        
        if(Website == null)
            return;
        
        
        var input = new AddPageToWebsiteApiModel
        {
            Url = AddPageInput.Url
        };
        var pageResult = await _backendApiService.PostAsync<AddPageToWebsiteApiModel, PageOverviewApiModel>($"Websites/{Website!.Id}/pages", input);
        // The Id check skips duplicates. If the site already lists pages 1 and 2 and the server
        // returns page 2, nothing is added and the parent is not notified.
        if (pageResult != null && Website!.Pages.All(x => x.Id != pageResult.Id))
        {
            Website!.Pages.Add(pageResult);
            await OnWebsiteUpdated.InvokeAsync(Website);
        }
        
        // Cleared whatever the outcome, including when the request returned null. The new Model
        // also makes the EditForm build a fresh EditContext.
        AddPageInput = new AddPageInputForm();
    }

    /// <summary>
    /// Moves the analysis to ReadyForSpecialist. The button shows only in the New state, but this
    /// method does not check the state itself.
    /// </summary>
    private async Task MarkReadyForSpecialist()
    {
        if(KeyPhraseAnalysis == null)
            return;
        var result = await _backendApiService.PutAsync<KeyPhraseAnalysisApiModel>("KeyPhraseAnalyses/" + KeyPhraseAnalysis.Id + "/ReadyForSpecialist");
        if (result != null)
        {
            await UpdateKeyPhraseAnalysis(result);
            _toastService.ShowSuccess(_localizer["Toast.Success"]);
        }
    }
    
    /// <summary>
    /// Single point where every handler applies a server response. It replaces KeyPhraseAnalysis,
    /// aligns the dropdown's UserAuthId with the assignee (null when unassigned), optionally
    /// notifies the parent and requests a re-render.
    /// </summary>
    private async Task UpdateKeyPhraseAnalysis(KeyPhraseAnalysisApiModel analysis, bool triggerCallback = true)
    {
        KeyPhraseAnalysis = analysis;
        
        if(KeyPhraseAnalysis.AssignedUser != null)
            AssignUserForm.UserAuthId = KeyPhraseAnalysis.AssignedUser.AuthId;

        if (KeyPhraseAnalysis.AssignedUser == null)
            AssignUserForm.UserAuthId = null;

        // The callback is awaited before StateHasChanged, so the parent's handler finishes before
        // this bar re-renders.
        if (triggerCallback)
            await OnAnalysisUpdated.InvokeAsync(KeyPhraseAnalysis);
        
        StateHasChanged();
    }

    private async Task Restart()
    {
        if(KeyPhraseAnalysis == null)
            return;
        
        // Restart is only offered for Finished analyses; the server's response decides which state
        // the analysis returns to.
        var result = await _backendApiService.PutAsync<KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/Restart");
        if (result != null)
        {
            await UpdateKeyPhraseAnalysis(result);
            _toastService.ShowSuccess(_localizer["Toast.Success"]);
        }
    }

    private async Task RequestRemoveAllPagesModal()
    {
        if(KeyPhraseAnalysis == null)
            return;
        
        // The confirmation modal gets the same three localised texts here as in every other
        // confirm-first action in this component.
        var model = new ModalParameters();
        model.Add("ConfirmButtonText", _localizer["Modals.ConfirmClick.Yes"]);
        model.Add("CancelButtonText", _localizer["Modals.ConfirmClick.No"]);
        var confirmModal = _modalService.Show<AreYouSureModal>(_localizer["Modals.ConfirmClick.AreYouSure"], model);
        // Awaiting the result suspends the handler until the modal closes. Cancelling leaves the
        // analysis untouched and sends no request.
        var result = await confirmModal.Result;
        if (!result.Cancelled)
        {
            var analysis = await _backendApiService.DeleteAsync<KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/pages/");
            if (analysis != null)
            {
                await UpdateKeyPhraseAnalysis(analysis);
                _toastService.ShowSuccess(_localizer["Toast.Success"]);
            }
        }
    }

    private async Task SendToApproval()
    {
        if(KeyPhraseAnalysis == null)
            return;
        
        // Moves the analysis to WaitingForApproval, after which reviewers see Approve and Decline
        // instead of this button.
        var analysis = await _backendApiService.PutAsync<KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/WaitingForApproval");
        if (analysis != null)
        {
            await UpdateKeyPhraseAnalysis(analysis);
            _toastService.ShowSuccess(_localizer["Toast.Success"]);
        }
    }

    /// <summary>
    /// Synchronous handler that returns a completed task. With Website null, the click does
    /// nothing.
    /// </summary>
    private Task OpenCrawlWebsiteModal()
    {
        if(Website == null)
            return Task.CompletedTask;
        
        var model = new ModalParameters();
        // The modal receives only the website id and nothing about the analysis.
        model.Add("WebsiteId", Website.Id);
        _modalService.Show<Components.Modals.CrawlWebsiteModal>(_localizer["Modals.CrawlWebsite.Title"], model);
        return Task.CompletedTask;
        
    }

    private async Task GetVolumeForKeyPhrases()
    {
        if (KeyPhraseAnalysis == null)
            return;

        var model = new ModalParameters();
        model.Add("ConfirmButtonText", _localizer["Modals.ConfirmClick.Yes"]);
        model.Add("CancelButtonText", _localizer["Modals.ConfirmClick.No"]);
        var modal = _modalService.Show<AreYouSureModal>(_localizer["Modals.ConfirmClick.AreYouSure"], model);
        var result = await modal.Result;
        if (result.Cancelled)
            return;
        
        // Set only after confirmation, so cancelling never marks the button busy.
        IsGettingVolume = true;
        var analysis = await _backendApiService.PostAsync<KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/keyPhrases/searchVolumes");
        if (analysis != null)
        {
            await UpdateKeyPhraseAnalysis(analysis);
            _toastService.ShowSuccess(_localizer["Toast.FetchedVolume"]);
        }

        // Reset whether or not the request returned an analysis.
        IsGettingVolume = false;
    }

    private async Task RemoveAllKeyPhrases()
    {
        if (KeyPhraseAnalysis == null)
            return;

        var model = new ModalParameters();
        model.Add("ConfirmButtonText", _localizer["Modals.ConfirmClick.Yes"]);
        model.Add("CancelButtonText", _localizer["Modals.ConfirmClick.No"]);
        var modal = _modalService.Show<AreYouSureModal>(_localizer["Modals.ConfirmClick.AreYouSure"], model);
        var result = await modal.Result;
        if (result.Cancelled)
            return;

        // Deletes the key phrases through the analysis endpoint. The returned analysis replaces
        // the local one, so the totals shown update from it.
        var analysis = await _backendApiService.DeleteAsync<KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/keyPhrases");
        if (analysis != null)
        {
            await UpdateKeyPhraseAnalysis(analysis);
            _toastService.ShowSuccess(_localizer["Toast.Success"]);
        }
    }

    private async Task RemoveAllSuggestions()
    {
        if(KeyPhraseAnalysis == null)
            return;
        
        var model = new ModalParameters();
        model.Add("ConfirmButtonText", _localizer["Modals.ConfirmClick.Yes"]);
        model.Add("CancelButtonText", _localizer["Modals.ConfirmClick.No"]);
        var modal = _modalService.Show<AreYouSureModal>(_localizer["Modals.ConfirmClick.AreYouSure"], model);
        var result = await modal.Result;
        if (result.Cancelled)
            return;
        
        // Same confirm-then-delete pattern as RemoveAllKeyPhrases, aimed at the suggestions
        // endpoint.
        var analysis = await _backendApiService.DeleteAsync<KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/suggestions");
        if (analysis != null)
        {
            await UpdateKeyPhraseAnalysis(analysis);
            _toastService.ShowSuccess(_localizer["Toast.Success"]);
        }
    }

    /// <summary>
    /// Makes no backend call. The parent receives the new flag and decides what read-only means for
    /// its own view.
    /// </summary>
    private async Task ToggleReadOnly()
    {
        IsReadOnly = !IsReadOnly;
        await OnReadOnlyUpdated.InvokeAsync(IsReadOnly);
    }

    private async Task Approve()
    {
        if (KeyPhraseAnalysis == null)
            return;
        
        var model = new ModalParameters();
        // The modal is seeded with the current budget, so it can be kept or edited before
        // approving.
        model.Add("ExistingRecommendedBudget", KeyPhraseAnalysis.RecommendedBudget);
        var modal = _modalService.Show<Components.Modals.ApproveAnalysisModal>(_localizer["Modals.ApproveAnalysis.Title"], model);
        var result = await modal.Result;
        if (result.Cancelled)
            return;
        
        // Unboxing cast: result.Data must be a boxed decimal, otherwise this throws
        // InvalidCastException, or NullReferenceException when Data is null.
        var recommendedBudget = (decimal)result.Data;
        var approveInput = new ApproveKeyPhraseAnalysisApiModel
        {
            RecommendedBudget = recommendedBudget
        };
        
        
        var analysis = await _backendApiService.PutAsync<ApproveKeyPhraseAnalysisApiModel, KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/approve", approveInput);
        if (analysis != null)
        {
            await UpdateKeyPhraseAnalysis(analysis);
            _toastService.ShowSuccess(_localizer["Toast.Success"]);
        }
        
    }

    private async Task Decline()
    {
        if (KeyPhraseAnalysis == null)
            return;
        
        var modal = _modalService.Show<Components.Modals.DeclineAnalysisModal>(_localizer["Modals.DeclineAnalysis.Title"]);
        var result = await modal.Result;
        
        if(result.Cancelled)
            return;

        // A confirmed modal with null data sends nothing. Any other data is sent in its string
        // form as the reason.
        var reasonForDecline = result.Data?.ToString();
        if (reasonForDecline == null)
            return;
        
        var model = new DeclineKeyPhraseAnalysisApiModel
        {
            ReasonForDecline = reasonForDecline
        };
        
        var analysis = await _backendApiService.PutAsync<DeclineKeyPhraseAnalysisApiModel, KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/decline", model);
        if (analysis != null)
        {
            await UpdateKeyPhraseAnalysis(analysis);
            _toastService.ShowSuccess(_localizer["Toast.Success"]);
        }
    } 

    private async Task AssignToMe()
    {
        if (KeyPhraseAnalysis == null)
            return;
        
        // Claiming sends a PUT with a null UserAuthId, whereas the dropdown's empty choice in
        // AssignUser takes the DELETE path instead.
        var user = new AssignUserToKeyPhraseAnalysisApiModel
        {
            UserAuthId = null
        };
        
        var analysis = await _backendApiService.PutAsync<AssignUserToKeyPhraseAnalysisApiModel, KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/user", user);
        if (analysis != null)
        {
            await UpdateKeyPhraseAnalysis(analysis);
            _toastService.ShowSuccess(_localizer["Toast.AssignedToYou"]);
        }
    }

    private async Task RemoveZeroVolumeKeyPhrases()
    {
        if (KeyPhraseAnalysis == null)
            return;

        var model = new ModalParameters();
        model.Add("ConfirmButtonText", _localizer["Modals.ConfirmClick.Yes"]);
        model.Add("CancelButtonText", _localizer["Modals.ConfirmClick.No"]);
        var modal = _modalService.Show<AreYouSureModal>(_localizer["Modals.ConfirmClick.AreYouSure"], model);
        var result = await modal.Result;
        if (result.Cancelled)
            return;
        
        
        // Set only after confirmation, so a cancelled modal leaves the buttons unchanged.
        IsRemovingZeroVolume = true;
        var analysis = await _backendApiService.DeleteAsync<KeyPhraseAnalysisApiModel>($"KeyPhraseAnalyses/{KeyPhraseAnalysis.Id}/zeroVolume");
        if (analysis != null)
        {
            // Unlike the other actions, success here shows no toast; the refreshed analysis is the
            // only feedback.
            await UpdateKeyPhraseAnalysis(analysis);
        }

        // Reset whether or not the delete returned an analysis.
        IsRemovingZeroVolume = false;
    }

    /// <summary>
    /// Form model for the add-URL box, private because only this component binds to it.
    /// </summary>
    private class AddPageInputForm
    {
        public string? Url { get; set; }
    }
}
