/*
 * Renders the optimizations page for one website twice. First a non-admin must see no button; then
 * an admin's button posts a recalculation request and a confirmation toast appears.
 */
using Analyses.WebUI.Pages;

namespace Analyses.WebUI.Tests;

public class OptimizationsTests : AppTestContext
{
    [Fact]
    public void Only_an_admin_gets_the_button_which_asks_to_recalculate_the_websites_optimizations()
    {
        var websiteId = Guid.NewGuid();
        Backend.Answer($"POST websiteOptimizations/{websiteId}", new { });
        SignIn("auth0|frederik", "analysis:keyphraseanalysis:filtering");
        Assert.Empty(Render<Optimizations>(parameters => parameters.Add(page => page.WebsiteId, websiteId)).FindAll("button"));

        SignIn("auth0|maria", "rogcore:admin");
        Render<Optimizations>(parameters => parameters.Add(page => page.WebsiteId, websiteId)).Find("button").Click();

        Toasts.WaitForAssertion(() => Assert.Contains("Done.", Toasts.Markup));
        // Assert.Single also proves that the non-admin render sent no such request.
        Assert.Single(Backend.Sent, request => request.Call == $"POST websiteOptimizations/{websiteId}");
    }
}
