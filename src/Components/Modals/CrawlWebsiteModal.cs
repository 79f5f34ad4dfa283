/*
 * A modal whose confirm button posts to the website's crawl endpoint and then closes; its cancel
 * button comes from ModalBase.
 */
using Analyses.WebUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Analyses.WebUI.Components.Modals;

/// <summary>
/// "Crawl again" asks the backend to crawl the website, then closes.
/// </summary>
public class CrawlWebsiteModal : ModalBase
{
    [Inject] private BackendApiService _backendApiService { get; set; } = default!;

    [Parameter] public Guid WebsiteId { get; set; }

    private async Task CrawlAgain()
    {
        // If the post throws, CloseAsync is never reached and the modal stays open.
        await _backendApiService.PostAsync($"Websites/{WebsiteId}/crawl");
        await ModalInstance.CloseAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        AddButtons(builder, 0, "Modals.CrawlWebsite.CrawlAgain", CrawlAgain, "Modals.CrawlWebsite.Cancel");
    }
}
