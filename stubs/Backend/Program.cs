// Stand-in for the two servers the app talks to, which can't be had here: the Auth0 tenant (just
// enough OpenID Connect for the app's sign-in: discovery, a page to choose a seed user,
// authorization code with PKCE, user info and logout) and the Analyses backend REST API (Api.cs,
// on the in-memory data of Store.cs). Listens on http://localhost:5001 unless --urls says
// otherwise.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] is null)
{
    builder.WebHost.UseUrls("http://localhost:5001");
}
builder.Services.AddCors();
var app = builder.Build();

var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
var grants = new Dictionary<string, (string AuthId, string ClientId, string RedirectUri, string? Challenge, string? Nonce)>();
var accessTokens = new Dictionary<string, string>();
var sessions = new Dictionary<string, string>();
var signingKey = RandomNumberGenerator.GetBytes(32);
const int TokenLifetimeSeconds = 8 * 3600;

app.UseCors(cors => cors.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod());

// One request at a time, so that the handlers change the in-memory data without locks.
var gate = new SemaphoreSlim(1);
app.Use(async (context, next) =>
{
    await gate.WaitAsync();
    try
    {
        await next();
    }
    finally
    {
        gate.Release();
    }
});

string Authority(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}";
string NewSecret() => Base64Url(RandomNumberGenerator.GetBytes(24));
string Base64Url(byte[] bytes) => WebEncoders.Base64UrlEncode(bytes);
User? Caller(HttpContext context) =>
    context.Request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ")
    && accessTokens.TryGetValue(header["Bearer ".Length..], out var authId)
        ? store.Users.FirstOrDefault(user => user.AuthId == authId)
        : null;
string? SessionUser(HttpContext context) =>
    context.Request.Cookies.TryGetValue("session", out var session) && sessions.TryGetValue(session, out var authId) ? authId : null;

app.MapGet("/.well-known/openid-configuration", (HttpContext context) => new Dictionary<string, object>
{
    ["issuer"] = Authority(context),
    ["authorization_endpoint"] = Authority(context) + "/authorize",
    ["token_endpoint"] = Authority(context) + "/oauth/token",
    ["userinfo_endpoint"] = Authority(context) + "/userinfo",
    ["response_types_supported"] = new[] { "code" },
    ["subject_types_supported"] = new[] { "public" },
    ["id_token_signing_alg_values_supported"] = new[] { "HS256" },
    ["code_challenge_methods_supported"] = new[] { "S256" }
});

// Without a chosen user the page lists the seed users; a silent request (prompt=none) signs in
// the user of the session cookie, if any.
app.MapGet("/authorize", (HttpContext context, string client_id, string redirect_uri, string? state, string? prompt,
    string? code_challenge, string? nonce, string? user) =>
{
    var authId = user ?? (prompt == "none" ? SessionUser(context) : null);
    if (authId is null || store.Users.All(seedUser => seedUser.AuthId != authId))
    {
        if (prompt == "none")
        {
            return Results.Redirect(QueryHelpers.AddQueryString(redirect_uri, new Dictionary<string, string?> { ["error"] = "login_required", ["state"] = state }));
        }

        var list = string.Concat(store.Users.Select(seedUser =>
            $"<li><a href=\"/authorize{WebUtility.HtmlEncode(context.Request.QueryString.Add("user", seedUser.AuthId).ToString())}\">"
            + $"{WebUtility.HtmlEncode(seedUser.Name)}</a> ({WebUtility.HtmlEncode(string.Join(", ", seedUser.Roles))})</li>"));
        return Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><link rel=\"icon\" href=\"data:,\"><title>Sign in</title></head><body><h1>Sign in as</h1><ul>{list}</ul></body></html>", "text/html");
    }

    if (user is not null)
    {
        var session = NewSecret();
        sessions[session] = authId;
        context.Response.Cookies.Append("session", session, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax });
    }
    // Any client_id and redirect_uri are accepted and stored as given, whereas Auth0 rejects an
    // unknown client and a callback URL that is not among the application's allowed callback URLs.
    var code = NewSecret();
    grants[code] = (authId, client_id, redirect_uri, code_challenge, nonce);
    return Results.Redirect(QueryHelpers.AddQueryString(redirect_uri, new Dictionary<string, string?> { ["code"] = code, ["state"] = state }));
});

app.MapPost("/oauth/token", async (HttpContext context) =>
{
    var form = await context.Request.ReadFormAsync();
    // The form's client_id and any client secret are not read here, whereas Auth0 requires the
    // token request to name the client.
    if (form["grant_type"] != "authorization_code" || !grants.Remove(form["code"].ToString(), out var grant)
        || grant.RedirectUri != form["redirect_uri"]
        || (grant.Challenge is not null && grant.Challenge != Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())))))
    {
        return Results.Json(new Dictionary<string, string> { ["error"] = "invalid_grant" }, statusCode: 400);
    }

    var user = store.Users.First(seedUser => seedUser.AuthId == grant.AuthId);
    var accessToken = NewSecret();
    // The access token is an opaque random string that Caller accepts until /v2/logout removes it;
    // expires_in only reports a lifetime, whereas Auth0 access tokens expire.
    accessTokens[accessToken] = user.AuthId;
    var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    var claims = new Dictionary<string, object?>
    {
        ["iss"] = Authority(context),
        ["aud"] = grant.ClientId,
        ["sub"] = user.AuthId,
        ["name"] = user.Name,
        ["role"] = user.Roles,
        ["iat"] = now,
        ["exp"] = now + TokenLifetimeSeconds
    };
    if (grant.Nonce is not null)
    {
        claims["nonce"] = grant.Nonce;
    }
    var unsigned = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new { alg = "HS256", typ = "JWT" })) + "." + Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims));
    var idToken = unsigned + "." + Base64Url(HMACSHA256.HashData(signingKey, Encoding.ASCII.GetBytes(unsigned)));
    return Results.Json(new Dictionary<string, object>
    {
        ["access_token"] = accessToken,
        ["id_token"] = idToken,
        ["token_type"] = "Bearer",
        ["expires_in"] = TokenLifetimeSeconds
    });
});

app.MapGet("/userinfo", (HttpContext context) => Caller(context) is { } user
    ? Results.Json(new Dictionary<string, object> { ["sub"] = user.AuthId, ["name"] = user.Name, ["role"] = user.Roles })
    : Results.Unauthorized());

// Forgets the session and its access tokens, then returns to the app.
app.MapGet("/v2/logout", (HttpContext context, string returnTo) =>
{
    if (context.Request.Cookies.TryGetValue("session", out var session) && sessions.Remove(session, out var authId))
    {
        foreach (var token in accessTokens.Where(token => token.Value == authId).Select(token => token.Key).ToList())
        {
            accessTokens.Remove(token);
        }
    }
    context.Response.Cookies.Delete("session");
    // returnTo is followed without a check, whereas Auth0 redirects only to a URL listed among the
    // application's allowed logout URLs.
    return Results.Redirect(returnTo);
});

app.MapGroup("")
    .AddEndpointFilter(async (context, next) => Caller(context.HttpContext) is null ? Results.Unauthorized() : await next(context))
    .MapApi(store, context => Caller(context)!);

app.Run();
