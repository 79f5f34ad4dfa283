using System.Globalization;
using System.Net;
using System.Text.Json;
using Blazored.Modal;
using Bunit.TestDoubles;
using Blazored.Toast;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Analyses.WebUI.Tests;

/// <summary>
/// Answers the app's backend calls with the answers a test gives and records every request.
/// A call without an answer gets 404.
/// </summary>
public class FakeBackend : HttpMessageHandler
{
    private readonly Dictionary<string, (HttpStatusCode Status, string Body)> _answers = new();

    public List<(string Call, string Body)> Sent { get; } = new();

    /// <summary>A string body is sent as plain text, anything else as JSON.</summary>
    public void Answer(string call, object? body, HttpStatusCode status = HttpStatusCode.OK)
        => _answers[call] = (status, body as string ?? JsonSerializer.Serialize(body, JsonSerializerOptions.Web));

    public string BodyOf(string call) => Sent.Last(request => request.Call == call).Body;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var call = $"{request.Method} {request.RequestUri!.PathAndQuery.TrimStart('/')}";
        Sent.Add((call, request.Content is null ? "" : await request.Content.ReadAsStringAsync(cancellationToken)));
        return _answers.TryGetValue(call, out var answer)
            ? new HttpResponseMessage(answer.Status) { Content = new StringContent(answer.Body) }
            : new HttpResponseMessage(HttpStatusCode.NotFound);
    }
}

/// <summary>
/// The app's own services as Program registers them, over a fake backend, with English texts,
/// bUnit's authorization and loose JS interop.
/// </summary>
public abstract class AppTestContext : BunitContext
{
    protected AppTestContext()
    {
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en");
        JSInterop.Mode = JSRuntimeMode.Loose;
        var configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build();
        Services.AddSingleton<IConfiguration>(configuration);
        Services.AddAnalysesServices(configuration);
        Services.AddScoped(_ => new HttpClient(Backend) { BaseAddress = new Uri("http://backend.test/") });
        Auth = AddAuthorization();
    }

    protected FakeBackend Backend { get; } = new();

    protected BunitAuthorizationContext Auth { get; }

    /// <summary>Rendered on first use; SignIn and RenderInApp use it before the page renders.</summary>
    protected IRenderedComponent<BlazoredToasts> Toasts => _toasts ??= Render<BlazoredToasts>();
    private IRenderedComponent<BlazoredToasts>? _toasts;

    protected void SignIn(string authId, params string[] roles)
    {
        Auth.SetAuthorized(authId);
        Auth.SetRoles(roles);
        Auth.SetClaims(new System.Security.Claims.Claim("sub", authId));
        _ = Toasts;
    }

    /// <summary>
    /// Renders the component inside the app's modal container, as App does.
    /// </summary>
    protected IRenderedComponent<CascadingBlazoredModal> RenderInApp<TComponent>(Action<ComponentParameterCollectionBuilder<TComponent>>? parameters = null)
        where TComponent : IComponent
    {
        _ = Toasts;
        return Render<CascadingBlazoredModal>(modal => modal.AddChildContent(parameters ?? (_ => { })));
    }
}
