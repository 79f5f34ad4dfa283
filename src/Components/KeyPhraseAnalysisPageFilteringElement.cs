/*
 * Renders one page as a card holding a link that opens the page in a new tab, its status code, and
 * a toggle button. The element keeps no state: a click only raises OnExcludeClick or
 * OnIncludeClick with the page's id. The button flips only after the parent re-renders it with a
 * changed IsIncluded.
 */
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.Contract.Api.Websites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Analyses.WebUI.Components;

/// <summary>
/// One page of the website on the filtering page: its URL, its status code and a button that
/// excludes an included page or includes an excluded one. The button is disabled when read-only.
/// </summary>
public class KeyPhraseAnalysisPageFilteringElement : ComponentBase
{
    [Inject] private IStringLocalizer<App> _localizer { get; set; } = default!;

    [Parameter] public PageOverviewApiModel Page { get; set; } = default!;
    [Parameter] public Guid WebsiteId { get; set; }
    [Parameter] public Guid AnalysisId { get; set; }
    [Parameter] public EventCallback<Guid> OnExcludeClick { get; set; }
    [Parameter] public EventCallback<Guid> OnIncludeClick { get; set; }
    [Parameter] public bool IsIncluded { get; set; }
    [Parameter] public bool IsReadOnly { get; set; }
    [Parameter] public KeyPhraseAnalysisStateApiModel? AnalysisState { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card mt-1");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-body d-flex justify-content-between");

        builder.OpenElement(4, "a");
        // Page is read with no null check, so the parent must always set it.
        builder.AddAttribute(5, "href", Page.Url);
        builder.AddAttribute(6, "target", "_blank");
        // noopener and noreferrer stop the new tab from reaching this window through window.opener
        // and from receiving a referrer.
        builder.AddAttribute(7, "rel", "noreferrer noopener");
        builder.AddContent(8, Page.Url);
        builder.CloseElement();

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "badge bg-secondary");
        // A null StatusCode adds empty content, which leaves an empty badge.
        builder.AddContent(11, Page.StatusCode);
        builder.CloseElement();

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        // An included page gets a red button, because its action is to exclude; an excluded page
        // gets a green one.
        builder.AddAttribute(14, "class", IsIncluded ? "btn btn-danger btn-sm" : "btn btn-success btn-sm");
        // Blazor omits a false boolean attribute and writes disabled when it is true, so a
        // read-only view blocks the click.
        builder.AddAttribute(15, "disabled", IsReadOnly);
        // The lambda reads IsIncluded at click time, so it uses the parameters from the latest
        // render. For example, with IsIncluded true a click raises OnExcludeClick(Page.Id).
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => (IsIncluded ? OnExcludeClick : OnIncludeClick).InvokeAsync(Page.Id)));
        builder.AddContent(17, _localizer[IsIncluded ? "AnalysisFilteringPage.Exclude" : "AnalysisFilteringPage.Include"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
