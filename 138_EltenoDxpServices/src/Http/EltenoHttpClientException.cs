using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;

namespace Elteno.Dxp.Services.Http
{
    /// <summary>
    /// Represents exception that occurred when making a call to a Elteno Web Nodes endpoint.
    /// </summary>
    [Internal.EltenoInternal(Justification = "Internal API to connectors.")]
    public class EltenoHttpClientException : Exception, ISerializable
    {
        /// <summary>
        /// Gets the endpoint uri of the request that failed. 
        /// </summary>
        public Uri RequestUri { get; }

        /// <summary>
        /// Gets the web status value of this exception instance.
        /// </summary>
        public WebExceptionStatus WebStatus { get; }

        /// <summary>
        /// Gets the Http Status if available.
        /// </summary>
        public HttpStatusCode? HttpStatus { get; }

        /// <summary>
        /// Gets the Http status description.
        /// </summary>
        public string StatusDescription { get; }

        /// <summary>
        /// Gets the Http response uri.
        /// </summary>
        public Uri ResponseUri { get; }

        /// <summary>
        /// Gets the Http response body.
        /// </summary>
        public string ResponseBody { get; }

        /// <summary>
        /// Gets the id that was attached when initiating the request.
        /// </summary>
        public string RequestId { get; }

        /// <summary>
        /// Gets the Http response headers.
        /// </summary>
        internal EltenoHeaderCollection ResponseHeaders { get; }

        internal EltenoHttpClientException(
            string message,
            WebExceptionStatus webStatus,
            HttpStatusCode? httpStatus,
            string statusDescription,
            Uri requestUri,
            string requestId,
            string responseBody,
            EltenoHeaderCollection responseHeaders,
            Uri responseUri,
            Exception innerException)
            : base(message, innerException)
        {
            HttpStatus = httpStatus;
            StatusDescription = statusDescription;
            RequestUri = requestUri;
            RequestId = requestId;
            WebStatus = webStatus;
            ResponseBody = responseBody;
            ResponseHeaders = responseHeaders;
            ResponseUri = responseUri;
        }

        /// <summary>
        /// Used for failures with no HTTP response; a null requestId becomes "NO_ID" so RequestId
        /// is never null through this path.
        /// </summary>
        internal EltenoHttpClientException(string message, WebExceptionStatus webStatus, Uri requestUri, string requestId = null, Exception innerException = null)
            : this(message, webStatus, null, null, requestUri, requestId ?? "NO_ID", null, null, null, innerException)
        {
        }

        internal static EltenoHttpClientException Create(WebException wex, Uri requestUri, string requestId)
        {
            string responseBody = null;
            HttpStatusCode? httpStatusCode = null;
            string statusDescription = null;
            EltenoHeaderCollection headers = null;
            Uri responseUri = null;

            // Response is null or not an HttpWebResponse for transport failures such as DNS or
            // connect errors; HttpStatus, headers, body and ResponseUri then stay null.
            if (wex.Response is HttpWebResponse response)
            {
                responseUri = response.ResponseUri;
                httpStatusCode = response.StatusCode;
                statusDescription = response.StatusDescription;
                // Headers are copied into an EltenoHeaderCollection before the response stream is
                // read and disposed.
                headers = new EltenoHeaderCollection(response.Headers);

                // Disposing the stream here releases the underlying connection. The body can only
                // be read once, so this exception keeps the only copy.
                using (Stream stream = response.GetResponseStream())
                {
                    if (stream?.CanRead == true)
                    {
                        // The body is always decoded as UTF-8 whatever charset the response
                        // declares.
                        using (StreamReader r = new StreamReader(stream, Encoding.UTF8))
                        {
                            responseBody = r.ReadToEnd();
                        }
                    }
                }
            }

            // The WebException is kept as the inner exception so its stack trace and original
            // status stay available.
            return new EltenoHttpClientException(wex.Message, wex.Status, httpStatusCode, statusDescription, requestUri, requestId, responseBody, headers, responseUri, wex);
        }

        internal static EltenoHttpClientException Create(SocketException socketException, Uri requestUri, string requestId)
        {
            WebExceptionStatus status = WebExceptionStatus.UnknownError;

            // Name-resolution, connect and timeout codes map to their own statuses and every other
            // SocketError value listed here maps to ReceiveFailure; any code not listed,
            // including values added to the enum later, keeps the UnknownError default set above.
            switch (socketException.SocketErrorCode)
            {
                case SocketError.HostNotFound:
                case SocketError.TryAgain:
                case SocketError.NoData:
                    status = WebExceptionStatus.NameResolutionFailure;
                    break;
                case SocketError.ConnectionRefused:
                    status = WebExceptionStatus.ConnectFailure;
                    break;
                case SocketError.TimedOut:
                    status = WebExceptionStatus.Timeout;
                    break;
                case SocketError.AccessDenied:
                case SocketError.AddressAlreadyInUse:
                case SocketError.ProtocolOption:
                case SocketError.ProtocolFamilyNotSupported:
                case SocketError.NotSocket:
                case SocketError.MessageSize:
                case SocketError.ProtocolType:
                case SocketError.SocketNotSupported:
                case SocketError.OperationNotSupported:
                case SocketError.InvalidArgument:
                case SocketError.Fault:
                case SocketError.TooManyOpenSockets:
                case SocketError.NotConnected:
                case SocketError.NetworkUnreachable:
                case SocketError.NoRecovery:
                case SocketError.AddressFamilyNotSupported:
                case SocketError.ConnectionAborted:
                case SocketError.ConnectionReset:
                case SocketError.Interrupted:
                case SocketError.NoBufferSpaceAvailable:
                case SocketError.AlreadyInProgress:
                case SocketError.AddressNotAvailable:
                case SocketError.DestinationAddressRequired:
                case SocketError.ProtocolNotSupported:
                case SocketError.Disconnecting:
                case SocketError.HostDown:
                case SocketError.HostUnreachable:
                case SocketError.InProgress:
                case SocketError.IOPending:
                case SocketError.IsConnected:
                case SocketError.NetworkDown:
                case SocketError.NetworkReset:
                case SocketError.NotInitialized:
                case SocketError.OperationAborted:
                case SocketError.ProcessLimit:
                case SocketError.Shutdown:
                case SocketError.SocketError:
                case SocketError.Success:
                case SocketError.SystemNotReady:
                case SocketError.TypeNotFound:
                case SocketError.VersionNotSupported:
                case SocketError.WouldBlock:
                    status = WebExceptionStatus.ReceiveFailure;
                    break;
            }

            return new EltenoHttpClientException(socketException.Message, status, requestUri, requestId, socketException);
        }

        internal static bool TryCreate(Exception exception, EltenoHttpRequest request, out EltenoHttpClientException httpException)
        {
            // An exception that is already this type is handed back as is rather than wrapped
            // again.
            if (exception is EltenoHttpClientException ex)
            {
                httpException = ex;
                return true;
            }

            // A socket error may be nested several levels deep, for example inside an IOException
            // inside a WebException, so the whole chain is searched.
            SocketException socketException = GetAs<SocketException>(exception);

            if (socketException != null)
            {
                // A missing request still yields an exception with a non-null placeholder uri and
                // an all-zero Guid id in "N" form, so ToString and callers can read RequestUri
                // without a null check.
                httpException = Create(socketException, request?.Uri ?? new Uri("http://na.na"), request?.Id ?? Guid.Empty.ToString("N"));
                return true;
            }

            httpException = null;
            return false;
        }

        /// <summary>
        /// Gets the response header value for the provided headerName. 
        /// </summary>
        /// <param name="headerName">Name of the header, use this for any header value that is not supported by HttpResponseHeader</param>
        /// <returns>Value for the header or null</returns>
        public string GetResponseHeaderValue(string headerName)
        {
            // Returns null when there were no response headers, for example when the failure came
            // from a socket error.
            return ResponseHeaders?.GetValueIfExistOrNull(headerName);
        }

        /// <summary>
        /// Gets the response header value for the provided header.
        /// </summary>
        /// <param name="header">The header</param>
        /// <returns>Value for the header or null</returns>
        public string GetResponseHeaderValue(HttpResponseHeader header)
        {
            return ResponseHeaders?.GetValueIfExistOrNull(header);
        }

        /// <summary>
        /// Gets a collection for the provided header name. 
        /// </summary>
        public IEnumerable<string> GetResponseHeaderValues(string headerName)
        {
            // Returns null rather than an empty sequence when there are no headers.
            return ResponseHeaders?.GetValuesIfExistOrNull(headerName);
        }

        /// <summary>
        /// Gets a collection for the provided header
        /// </summary>
        public IEnumerable<string> GetResponseHeaderValues(HttpResponseHeader header)
        {
            return ResponseHeaders?.GetValuesIfExistOrNull(header);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(Message);
            // HttpStatus is null for non-HTTP failures, so the parentheses print empty.
            builder.AppendLine($"Status: {WebStatus} ({HttpStatus}) (id {RequestId})");
            builder.AppendLine("---------------------------");
            // RequestUri is dereferenced without a check; the factory methods and TryCreate always
            // supply a value.
            builder.AppendLine(RequestUri.ToString());
            // Headers are joined with " || " so they stay on one line; nothing is printed when
            // headers are absent.
            builder.AppendLine(ResponseHeaders?.ToString(" || "));
            builder.AppendLine(ResponseBody);
            builder.AppendLine("---------------------------");
            builder.AppendLine(base.ToString());

            return builder.ToString();
        }

        /// <summary>
        /// Walks the InnerException chain and returns the first exception of type T, starting with
        /// the one passed in. Returns null when the chain ends without a match or the input is
        /// null.
        /// </summary>
        internal static T GetAs<T>(Exception exception) where T : Exception
        {
            while (true)
            {
                // The type test comes before the null check; a null exception never matches T, so
                // the order only matters for reaching the null return.
                if (exception is T castException)
                {
                    return castException;
                }

                if (exception == null)
                {
                    return null;
                }

                exception = exception.InnerException;
            }
        }

        /// <summary>
        /// The base data is written first, then every property is added under its own name.
        /// Anything that restores this exception must read these names.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(WebStatus), WebStatus);
            info.AddValue(nameof(HttpStatus), HttpStatus);
            info.AddValue(nameof(StatusDescription), StatusDescription);
            info.AddValue(nameof(RequestUri), RequestUri);
            info.AddValue(nameof(ResponseUri), ResponseUri);
            info.AddValue(nameof(RequestId), RequestId);
            info.AddValue(nameof(ResponseBody), ResponseBody);
            // The header collection is stored as an object, so its type must itself be
            // serializable for this call to work.
            info.AddValue(nameof(ResponseHeaders), ResponseHeaders);
        }
    }
}
