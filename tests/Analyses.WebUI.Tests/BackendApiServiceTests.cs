/*
 * Calls the backend service directly to check its outcomes. A successful GET returns the
 * deserialized body. A refused GET returns null and shows the server's message as a toast. A call
 * with no registered answer shows its status text, 404 Not Found, as a toast.
 */
using System.Net;
using Analyses.Contract.Api.SystemSettingsApiModels;
using Analyses.Contract.Api.Users;
using Analyses.WebUI.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Analyses.WebUI.Tests;

public class BackendApiServiceTests : AppTestContext
{
    [Fact]
    public async Task A_success_returns_the_body_and_a_failure_returns_default_with_the_servers_message_or_the_status_as_toast()
    {
        var service = Services.GetRequiredService<BackendApiService>();
        // Toasts is read here for its side effect, before the failing calls, so that their toasts
        // can be observed afterwards.
        _ = Toasts;
        Backend.Answer("GET Users", new[] { new UserApiModel { AuthId = "auth0|anna", Name = "Anna" } });
        Backend.Answer("GET systemSettings", "Settings are locked", HttpStatusCode.BadRequest);

        var users = await service.GetAsync<List<UserApiModel>>("Users");
        var settings = await service.GetAsync<SystemSettingsApiModel>("systemSettings");
        await service.DeleteAsync("systemSettings/GenericAnchorTemplate/unknown");

        Assert.Equal("Anna", Assert.Single(users).Name);
        Assert.Null(settings);
        Toasts.WaitForAssertion(() => Assert.Contains("Settings are locked", Toasts.Markup));
        Toasts.WaitForAssertion(() => Assert.Contains("404 Not Found", Toasts.Markup));
    }
}
