/*
 * Passes connector requests for servers other than Elteno servers to the shared HTTP client's
 * retry path, and gives tests a disposable scope around the client's global state.
 */
using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Services.Http;

/// <summary>
/// Exposes the internal HTTP client to connectors for requests to servers that are not Elteno
/// servers, with retries.
/// </summary>
[EltenoInternal(Justification = "Internal API to connectors.")]
public static class ConnectorsHttpClientIntegration
{
    public static T ExecuteRequestWithRetry<T>(
     Uri absoluteUri,
     RequestOptions requestOptions,
     Action<EltenoHttpRequest> requestAction,
     RetryOptions retryOptions,
     Func<EltenoHttpResponse, T> responseAction)
    {
        return EltenoHttpClient.ExecuteNonEltenoServerRequestWithRetry(
            absoluteUri,
            requestOptions,
            requestAction,
            retryOptions,
            responseAction);
    }

    /// <summary>
    /// Sets up the global client with unit-test settings; disposing the returned object releases
    /// the global resources, so a using block pairs setup with teardown.
    /// </summary>
    public static IDisposable InitializeHttpClientForTests()
    {
        EltenoHttpClient.Create(new HttpSettings(EltenoHttpClient.ClientType.UnitTest));

        return new DisposeHttpClient();
    }

    private class DisposeHttpClient : IDisposable
    {
        public void Dispose()
        {
            EltenoHttpClient.DisposeGlobalResources();
        }
    }
}
