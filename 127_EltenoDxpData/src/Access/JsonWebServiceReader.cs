/*
 * Sends HTTP GET requests for JSON and deserializes the body into T. The outcome is returned as an
 * Either: Left holds the parsed value, Right holds a readable error message. The instance method
 * builds the request and runs the optional WebRequestFilter. The static overload performs the
 * request, turns WebExceptions into messages and hands the body to ParseJsonResponse. When the
 * token is cancelled, each path throws OperationCanceledException instead of returning a message.
 */
namespace Elteno.Dxp.Data.Access
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using log4net;
    using Newtonsoft.Json;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using Elteno.Dxp.Services.Http;

    internal sealed class JsonWebServiceReader
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(JsonWebServiceReader));
        
        private readonly WebRequestFilter requestFilter;

        public JsonWebServiceReader(WebRequestFilter requestFilter)
        {
            this.requestFilter = requestFilter;
        }

        public Either<T, string> ExecuteHttpWebRequest<T>(Uri url, CancellationToken cancellationToken)
        {
            Logger.DebugFormat("Preparing GET request. Request URL: {0}", url);
            var request = EltenoRequest.CreateWithProxyAndDefaultWindowsCredentialsIfAllowed(url);
            request.Method = "GET";
            request.Accept = "application/json";
            string message;
            // A filter that refuses the request ends the call with its message as the Right value,
            // and nothing is sent.
            if (this.requestFilter != null && !this.requestFilter.TryModify(request, out message))
            {
                return Either<T, string>.CreateRight(message);
            }

            return ExecuteHttpWebRequest<T>(request, cancellationToken);
        }

        public static Either<T, string> ExecuteHttpWebRequest<T>(HttpWebRequest request, CancellationToken cancellationToken)
        {
            HttpWebResponse response;
            try
            {
                // Registering Abort means a cancelled token aborts a blocking GetResponse. The
                // registration is disposed once the response arrives.
                using (cancellationToken.Register(request.Abort))
                {
                    response = (HttpWebResponse)request.GetResponse();
                    Logger.Debug("Web request succeeded.");
                }
            }
            catch (WebException ex)
            {
                // An aborted request surfaces as a WebException, so cancellation is checked first.
                // That way the caller gets OperationCanceledException instead of an error message.
                cancellationToken.ThrowIfCancellationRequested();
                response = (HttpWebResponse)ex.Response;
                var messageBuilder = new StringBuilder("The web request encountered an exception.\r\n");
                // A null response means no HTTP reply was received, so only the exception message
                // and WebExceptionStatus are reported. Otherwise the status code and, if readable,
                // the response body are added.
                if (response == null)
                {
                    messageBuilder.AppendLine(String.Format("{0} ({1})", ex.Message, ex.Status));
                }
                else
                {
                    messageBuilder.AppendLine(String.Format("\r\nStatus code: {0}", response.StatusCode));
                    try
                    {
                        var responseString = ReadHttpWebResponseStream(response, cancellationToken);
                        messageBuilder.Append("\r\nResponse:\r\n" + responseString);
                    }
                    catch (WebException readResponseEx)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        Logger.Error("An error occurred when trying read web exception details.", readResponseEx);
                    }
                }
                var message = messageBuilder.ToString();
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(message, ex);
                }
                return Either<T, string>.CreateRight(message);
            }
            using (response)
            {
                return ParseJsonResponse<T>(ReadHttpWebResponseStream(response, cancellationToken));
            }
        }

        /// <summary>
        /// Deserializing the JSON literal null yields null for a reference type, which is reported
        /// as an error instead of a Left.
        /// </summary>
        private static Either<T, string> ParseJsonResponse<T>(string json)
        {
            try
            {
                Logger.Debug("Parsing response.");
                var responseData = JsonConvert.DeserializeObject<T>(json);
                if (responseData == null)
                {
                    return Either<T, string>.CreateRight("The parsed response was null.");
                }
                Logger.Debug("Parsing response succeeded.");
                return Either<T, string>.CreateLeft(responseData);
            }
            catch (JsonException ex)
            {
                // The error text includes the full raw body, so a large response makes a large
                // message.
                return Either<T, string>.CreateRight("Failed to parse JSON:\r\n" + json + "\r\n\r\nMessage:\r\n" + ex.Message);
            }
        }

        private static string ReadHttpWebResponseStream(HttpWebResponse response, CancellationToken cancellationToken)
        {
            try
            {
                using (var responseStream = response.GetResponseStream())
                using (var reader = new StreamReader(responseStream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
        }
    }
}
