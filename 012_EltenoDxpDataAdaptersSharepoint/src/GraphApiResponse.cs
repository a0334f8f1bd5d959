using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations;

namespace Elteno.Dxp.Data.Adapters.Sharepoint;

/// <summary>
/// Snapshot of one Graph API HTTP response: status, parsed JSON body and headers.
/// </summary>
internal sealed class GraphApiResponse
{
    /// <summary>
    /// Headers are copied into a new dictionary so later changes to the caller's dictionary do not
    /// show through; a null headers argument throws here.
    /// </summary>
    [UsedImplicitly]
    public GraphApiResponse(HttpStatusCode status, Newtonsoft.Json.Linq.JToken body, IDictionary<string, string> headers)
    {
        StatusCode = status;
        Body = body;

        // ReSharper disable once RedundantKeyValuePairTypeIndication
        Headers = headers.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    /// <summary>
    /// Gets the HTTP status code.
    /// </summary>
    public HttpStatusCode StatusCode { get; }

    /// <summary>
    /// Gets the HTTP response body.
    /// </summary>
    public JToken Body { get; }

    /// <summary>
    /// Gets the HTTP response headers.
    /// </summary>
    public IReadOnlyDictionary<string, string> Headers { get; }
}
