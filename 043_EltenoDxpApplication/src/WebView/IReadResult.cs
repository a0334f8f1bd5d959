using System;
using System.Net;

namespace Elteno.Dxp.Application.WebView
{
    /// <summary>
    /// Indicates that there's an outstanding request against the server which has not be read by the client.
    /// An object which has this interface acts as a wrapper for a <see cref="HttpContent"/> which has not been
    /// created yet.
    /// </summary>
    internal interface IReadResult : IDisposable
    {
        /// <summary>
        /// Gets the HTTP headers associated to the request. Currently null is always returned.
        /// </summary>
        string[] HttpHeaders { get; }

        /// <summary>
        /// Gets the HTTP status code for the request.
        /// </summary>
        HttpStatusCode HttpStatusCode { get; }

        /// <summary>
        /// Gets the status of the request.
        /// </summary>
        ReadResultStatus Status { get; }

        /// <summary>
        /// Gets the content of the request. For a request which have been canceled, failed or already has been fetched
        /// this property MUST return null.
        /// </summary>
        /// <returns>Null or a <see cref="HttpContent"/></returns>
        HttpContent GetContent();
    }
}
