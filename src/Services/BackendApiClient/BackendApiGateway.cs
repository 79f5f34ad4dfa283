/*
 * Routes every IApiGateway call through SendAsync: the method chooses the HTTP verb, and request
 * models become JSON content. A relative path resolves against the BaseAddress of the injected
 * HttpClient.
 */
using System.Net.Http.Json;
using System.Text.Json;
using ROGCore.Blazor.Common.Infrastructure;

namespace Analyses.WebUI.Services.BackendApiClient;

/// <summary>
/// IApiGateway over the backend HttpClient: a success status gives Succeeded and the JSON body;
/// any other status gives Succeeded = false and the response's text, or its status when it has
/// none, as the error message.
/// </summary>
public class BackendApiGateway : IApiGateway
{
    private readonly HttpClient _httpClient;

    public BackendApiGateway(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public Task<ApiResult<TResponse>> GetAsync<TResponse>(string path) => SendAsync<TResponse>(HttpMethod.Get, path);

    public Task<ApiResult<TResponse>> DeleteAsync<TResponse>(string path) => SendAsync<TResponse>(HttpMethod.Delete, path);

    /// <summary>
    /// Calls with no response type deserialize into object and return the base ApiResult. The await
    /// is needed because ApiResult&lt;object&gt; converts to ApiResult, but
    /// Task&lt;ApiResult&lt;object&gt;&gt; does not convert to Task&lt;ApiResult&gt;.
    /// </summary>
    public async Task<ApiResult> DeleteAsync(string path) => await SendAsync<object>(HttpMethod.Delete, path);

    public Task<ApiResult<TResponse>> PutAsync<TRequest, TResponse>(string path, TRequest requestModel) => SendAsync<TResponse>(HttpMethod.Put, path, JsonContent.Create(requestModel));

    public async Task<ApiResult> PutAsync<TRequest>(string path, TRequest requestModel) => await SendAsync<object>(HttpMethod.Put, path, JsonContent.Create(requestModel));

    public Task<ApiResult<TResponse>> PutAsync<TResponse>(string path) => SendAsync<TResponse>(HttpMethod.Put, path);

    public Task<ApiResult<TResponse>> PostAsync<TRequest, TResponse>(string path, TRequest requestModel) => SendAsync<TResponse>(HttpMethod.Post, path, JsonContent.Create(requestModel));

    public Task<ApiResult<TResponse>> PostAsync<TResponse>(string path) => SendAsync<TResponse>(HttpMethod.Post, path);

    public async Task<ApiResult> PostAsync(string path) => await SendAsync<object>(HttpMethod.Post, path);

    public async Task<ApiResult> PostAsync<TRequest>(string path, TRequest requestModel) => await SendAsync<object>(HttpMethod.Post, path, JsonContent.Create(requestModel));

    private async Task<ApiResult<TResponse>> SendAsync<TResponse>(HttpMethod method, string path, HttpContent? content = null)
    {
        // The response is disposed once the method returns. Exceptions from the send itself, such
        // as a failed connection, are not caught and reach the caller.
        using var response = await _httpClient.SendAsync(new HttpRequestMessage(method, path) { Content = content });
        // The body is read before the status check, because both branches use it.
        var body = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            return new ApiResult<TResponse>
            {
                ErrorMessage = string.IsNullOrWhiteSpace(body) ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : body
            };
        }

        return new ApiResult<TResponse>
        {
            Succeeded = true,
            Result = string.IsNullOrEmpty(body) ? default : JsonSerializer.Deserialize<TResponse>(body, JsonSerializerOptions.Web)
        };
    }
}
