using Analyses.WebUI;
using Analyses.WebUI.Services;
using Analyses.WebUI.Services.BackendApiClient;
using Blazored.LocalStorage;
using Blazored.Modal.Services;
using Blazored.Toast;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using ROGCore.Blazor.Common.Infrastructure;
using SolroMex.Blazor.Common.Authentication;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

builder.Services.AddAnalysesServices(builder.Configuration);

await builder.Build().RunAsync();

public static class AnalysesServiceCollectionExtensions
{
    /// <summary>
    /// Registers what the pages inject: the backend client and its gateway, toasts, local
    /// storage, modals, localization and the Auth0 sign-in.
    /// </summary>
    public static IServiceCollection AddAnalysesServices(this IServiceCollection services, IConfiguration configuration)
    {
        // The backend client attaches the signed-in user's access token to every call.
        var backendApiUrl = configuration["BackendApi:BaseUrl"]!;
        services.AddHttpClient("BackendApi", client => client.BaseAddress = new Uri(backendApiUrl))
            .AddHttpMessageHandler(provider => provider.GetRequiredService<AuthorizationMessageHandler>()
                .ConfigureHandler(authorizedUrls: new[] { backendApiUrl }));
        services.AddScoped(provider => provider.GetRequiredService<IHttpClientFactory>().CreateClient("BackendApi"));
        services.AddScoped<IApiGateway, BackendApiGateway>();
        services.AddScoped<BackendApiService>();
        services.AddScoped<IModalService, ModalService>();
        services.AddBlazoredToast();
        services.AddBlazoredLocalStorage();
        services.AddLocalization(options => options.ResourcesPath = "Resources");

        // Auth0 sends the user's roles as one claim holding an array; the factory splits it into
        // one role claim per value.
        services.AddOidcAuthentication(options =>
        {
            configuration.Bind("Auth0", options.ProviderOptions);
            options.ProviderOptions.ResponseType = "code";
            options.UserOptions.RoleClaim = "role";
        }).AddAccountClaimsPrincipalFactory<ArrayClaimsPrincipalFactory<RemoteUserAccount>>();
        return services;
    }
}
