/*
 * Wraps calls to an IApiGateway so that UI code gets plain values instead of ApiResult objects.
 * Each method passes its path, and a request model if it has one, to the gateway method with the
 * same verb and shape. It awaits that call and checks Succeeded. On success it returns the
 * payload. On failure it shows the gateway's ErrorMessage as an error toast and then returns
 * default or simply completes, so this layer reports failures to the user and throws no exceptions
 * of its own.
 */
using Blazored.Toast.Services;
using ROGCore.Blazor.Common.Infrastructure;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Analyses.WebUI.Services
{
    /// <summary>
    /// Holds no state beyond the two injected services, which every method uses.
    /// </summary>
    public class BackendApiService
    {
        private readonly IApiGateway _apiGateway;
        private readonly IToastService _toastService;

        public BackendApiService(IApiGateway apiGateway, IToastService toastService)
        {
            _apiGateway = apiGateway;
            _toastService = toastService;
        }

        /// <summary>
        /// Gets data asynchronously from a specified path.
        /// </summary>
        public async Task<TResponse> GetAsync<TResponse>(string path)
        {
            ApiResult<TResponse> result = await _apiGateway.GetAsync<TResponse>(path);

            if (result.Succeeded)
            {
                return result.Result;
            }

            _toastService.ShowError(result.ErrorMessage);
            // On failure the caller gets default(TResponse), which is null for reference types and
            // zero or false for value types. A successful call whose payload is itself null or
            // zero therefore looks the same to the caller.
            return default(TResponse);
        }

        /// <summary>
        /// Deletes data asynchronously from a specified path without content.
        /// </summary>
        public async Task<TResponse> DeleteAsync<TResponse>(string path)
        {
            ApiResult<TResponse> result = await _apiGateway.DeleteAsync<TResponse>(path);
            if (result.Succeeded)
            {
                return result.Result;
            }

            _toastService.ShowError(result.ErrorMessage);
            return default(TResponse);
        }

        /// <summary>
        /// This overload is for deletes with no typed reply, so there is nothing to return and a
        /// failure shows up only as the toast.
        /// </summary>
        public async Task DeleteAsync(string path)
        {
            ApiResult result = await _apiGateway.DeleteAsync(path);
            if (!result.Succeeded)
            {
                _toastService.ShowError(result.ErrorMessage);
            }
        }

        /// <summary>
        /// Callers must give both type arguments, because C# cannot infer TResponse from the
        /// arguments.
        /// </summary>
        public async Task<TResponse> PutAsync<TRequest, TResponse>(string path, TRequest requestModel)
        {
            ApiResult<TResponse> result = await _apiGateway.PutAsync<TRequest, TResponse>(path, requestModel);
            if (result.Succeeded)
            {
                return result.Result;
            }

            _toastService.ShowError(result.ErrorMessage);
            return default(TResponse);
        }

        /// <summary>
        /// Puts data asynchronously to a specified path with content.
        /// </summary>
        public async Task PutAsync<TRequest>(string path, TRequest requestModel)
        {
            // The untyped ApiResult carries only success and an error message, so nothing goes
            // back to the caller.
            ApiResult result = await _apiGateway.PutAsync(path, requestModel);
            if (!result.Succeeded)
            {
                _toastService.ShowError(result.ErrorMessage);
            }
        }

        /// <summary>
        /// Puts data asynchronously to a specified path without content.
        /// </summary>
        public async Task<TResponse> PutAsync<TResponse>(string path)
        {
            ApiResult<TResponse> result = await _apiGateway.PutAsync<TResponse>(path);
            if (result.Succeeded)
            {
                return result.Result;
            }

            _toastService.ShowError(result.ErrorMessage);
            return default(TResponse);
        }

        /// <summary>
        /// Posts data asynchronously to a specified path with content.
        /// </summary>
        public async Task<TResponse> PostAsync<TRequest, TResponse>(string path, TRequest requestModel)
        {
            ApiResult<TResponse> result = await _apiGateway.PostAsync<TRequest, TResponse>(path, requestModel);
            if (result.Succeeded)
            {
                return result.Result;
            }

            _toastService.ShowError(result.ErrorMessage);
            return default(TResponse);
        }

        /// <summary>
        /// Posts data asynchronously to a specified path without content.
        /// </summary>
        public async Task<TResponse> PostAsync<TResponse>(string path)
        {
            // For example, if PostAsync<int>("x") fails, the toast shows the error message and the
            // method returns 0.
            ApiResult<TResponse> result = await _apiGateway.PostAsync<TResponse>(path);
            if (result.Succeeded)
            {
                return result.Result;
            }

            _toastService.ShowError(result.ErrorMessage);
            return default(TResponse);
        }

        public async Task PostAsync(string path)
        {
            ApiResult result = await _apiGateway.PostAsync(path);
            if (!result.Succeeded)
            {
                _toastService.ShowError(result.ErrorMessage);
            }
        }

        /// <summary>
        /// A call written as PostAsync(path, model) resolves to this overload, with TRequest
        /// inferred, so it yields no reply. To get a typed result, name both type arguments.
        /// </summary>
        public async Task PostAsync<TRequest>(string path, TRequest requestModel)
        {
            ApiResult result = await _apiGateway.PostAsync(path, requestModel);
            if (!result.Succeeded)
            {
                _toastService.ShowError(result.ErrorMessage);
            }
        }
    }
}
