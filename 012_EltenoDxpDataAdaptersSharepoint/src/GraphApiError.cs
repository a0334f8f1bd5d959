using System;
using Newtonsoft.Json;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations;

namespace Elteno.Dxp.Data.Adapters.Sharepoint;

/// <summary>
/// Deserialized shape of a Graph API error body: a single "error" object holding code, message and
/// an optional inner error with request details.
/// </summary>
internal sealed class GraphApiError
{
    /// <summary>
    /// Created by the JSON deserializer through this constructor, so parameter names must match the
    /// JSON property names.
    /// </summary>
    [UsedImplicitly]
    public GraphApiError(ErrorWrapper error)
    {
        Error = error;
    }

    /// <summary>
    /// Gets the error.
    /// </summary>
    public ErrorWrapper Error { get; }

    /// <summary>
    /// Wraps the Graph API error.
    /// </summary>
    public sealed class ErrorWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorWrapper"/> class.
        /// </summary>
        /// <param name="code">The Graph API error code.</param>
        /// <param name="message">The error message.</param>
        /// <param name="innerError">The inner error.</param>
        public ErrorWrapper(string code, string message, InnerErrorWrapper innerError)
        {
            // Any of these may be null when the service omits the field; nothing here checks them.
            Code = code;
            Message = message;
            InnerError = innerError;
        }

        /// <summary>
        /// Gets the Graph API error code.
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Wraps the Graph API inner error.
        /// </summary>
        public InnerErrorWrapper InnerError { get; }

        /// <summary>
        /// Graph API inner error.
        /// </summary>
        public sealed class InnerErrorWrapper
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="InnerErrorWrapper"/> class.
            /// </summary>
            /// <param name="requestId">The request id.</param>
            /// <param name="date">The date and time at which the request was made.</param>
            /// <param name="status">The response status code.</param>
            /// <param name="code">The Graph API error code.</param>
            /// <param name="message">The error message.</param>
            public InnerErrorWrapper([JsonProperty(PropertyName = "request-id")] Guid requestId, DateTime date,
                int status, string code, string message)
            {
                // "request-id" is hyphenated in the JSON, which is why the parameter carries an
                // explicit JsonProperty name instead of relying on name matching.
                RequestId = requestId;
                Date = date;
                Status = status;
                Code = code;
                Message = message;
            }

            /// <summary>
            /// Gets the request id.
            /// </summary>
            public Guid RequestId { get; }

            /// <summary>
            /// Gets the date and time at which the request was made.
            /// </summary>
            public DateTime Date { get; }

            /// <summary>
            /// Gets the response status code.
            /// </summary>
            public int Status { get; }

            /// <summary>
            /// Gets the Graph API error code.
            /// </summary>
            public string Code { get; }

            /// <summary>
            /// Gets the error message.
            /// </summary>
            public string Message { get; }
        }
    }
}
