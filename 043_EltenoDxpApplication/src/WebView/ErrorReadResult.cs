/*
 * Represents a read that yields no real content. It carries a status and an HTTP code, defaulting
 * to OK, with no headers and an empty application/octet-stream body.
 */
using System;
using System.Net;

namespace Elteno.Dxp.Application.WebView
{
    internal sealed class ErrorReadResult : IReadResult
    {
        public ErrorReadResult(ReadResultStatus status, HttpStatusCode httpStatusCode = HttpStatusCode.OK)
        {
            Status = status;
            HttpStatusCode = httpStatusCode;
        }

        public string[] HttpHeaders => Array.Empty<string>();

        public HttpStatusCode HttpStatusCode { get; }

        public ReadResultStatus Status { get; }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        public HttpContent GetContent() => new("application/octet-stream", Array.Empty<byte>());
    }
}
