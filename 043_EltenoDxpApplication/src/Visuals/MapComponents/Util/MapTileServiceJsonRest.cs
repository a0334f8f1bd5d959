/*
 * Fetches JSON from a file or HTTP address through the retrying request helper, returning it
 * either deserialized into a data contract type or as raw text. Both methods turn a non-OK HTTP
 * status, a missing response stream or any of the caught exception types into an empty result
 * (default of T or an empty string) instead of throwing, so callers must check for that. Only some
 * of the caught exceptions are logged, and only when debug logging is enabled.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

using log4net;

using Elteno.Dxp.Services.Http;


namespace Elteno.Dxp.Application.Visuals.MapComponents.Util
{
    /// <summary>
    /// Utility methods for getting json from REST requests
    /// </summary>
    internal static class MapTileServiceJsonRest
    {
        /// <summary>
        /// Shared by both methods. Messages are built only after checking IsDebugEnabled, so the
        /// string concatenation is skipped otherwise.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MapTileServiceJsonRest));

        /// <summary>
        /// Request a REST and return the json list in typed form.
        /// </summary>
        internal static T LoadJsonRequest<T>(Uri url)
        {
            try
            {
                // ExecuteRequest is the local function below. The response is disposed on every
                // return path, including the early returns.
                using (WebResponse response = ExecuteRequest(url))
                {
                    // The status check applies only to HTTP responses. A response of any other
                    // type skips it and goes straight to reading the stream.
                    if (response is HttpWebResponse httpWebResponse)
                    {
                        if (httpWebResponse.StatusCode != HttpStatusCode.OK)
                        {
                            // For reference types this is null and for value types their zero
                            // value, so a failed call can look like a valid empty value.
                            return default(T);
                        }
                    }

                    // Deserialization from JSON
                    DataContractJsonSerializer settingsList = new DataContractJsonSerializer(typeof(T));
                    using (Stream stream = response.GetResponseStream())
                    {
                        if (stream == null)
                        {
                            return default(T);
                        }

                        using (StreamReader streamReader = new StreamReader(stream))
                        {
                            // The whole body is read as text (UTF-8 unless a byte order mark says
                            // otherwise). It is then re-encoded as UTF-8 bytes so the serializer
                            // reads from a memory stream.
                            string json = streamReader.ReadToEnd();
                            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                            {
                                return (T)settingsList.ReadObject(ms);
                            }
                        }
                    }
                }
            }
            catch (WebException exp)
            {
                // WebException, IndexOutOfRangeException, SecurityException and
                // SerializationException are logged. The other caught types return silently.
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Error when reading Json from " + url + "\r\n" + exp);
                }

                return default(T);
            }
            catch (InvalidOperationException)
            {
                return default(T);
            }
            catch (NotSupportedException)
            {
                return default(T);
            }
            catch (ArgumentNullException)
            {
                return default(T);
            }
            catch (IndexOutOfRangeException exp)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Error when reading Json from " + url + "\r\n" + exp);
                }

                return default(T);
            }
            catch (System.Security.SecurityException exp)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Error when reading Json from " + url + "\r\n" + exp);
                }

                return default(T);
            }
            catch (UriFormatException)
            {
                return default(T);
            }
            catch (SerializationException exp)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Error when reading Json from " + url + "\r\n" + exp);
                }

                return default(T);
            }

            WebResponse ExecuteRequest(Uri fileOrHttpUri)
            {
                // AllowRetryToCauseDuplicateRequests lets the helper resend the request even when
                // the retry might repeat a request the server already received.
                return EltenoRequest.ExecuteNonEltenoServerRequestWithRetry(fileOrHttpUri, retryOptions: new RetryOptions() { AllowRetryToCauseDuplicateRequests = true });
            }
        }

        /// <summary>
        /// Request a REST and return the raw response Json as a string.
        /// </summary>
        internal static string LoadRawJsonRequest(Uri url)
        {
            try
            {
                // Unlike LoadJsonRequest, the helper's result is typed as HttpWebResponse here, so
                // the status check always runs and nothing is deserialized.
                using (HttpWebResponse response = EltenoRequest.ExecuteNonEltenoServerRequestWithRetry(url, retryOptions: new RetryOptions() { AllowRetryToCauseDuplicateRequests = true }))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return string.Empty;
                    }

                    using (Stream stream = response.GetResponseStream())
                    {
                        if (stream == null)
                        {
                            return string.Empty;
                        }

                        using (StreamReader streamReader = new StreamReader(stream))
                        {
                            // Returns the body unparsed. An empty body here cannot be told apart
                            // from the failure results.
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException exp)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Error when reading Json from " + url + "\r\n" + exp);
                }

                return string.Empty;
            }

            catch (InvalidOperationException)
            {
                // Unlike LoadJsonRequest, there is no SerializationException handler, since the
                // text is returned without being deserialized.
                return string.Empty;
            }
            catch (NotSupportedException)
            {
                return string.Empty;
            }
            catch (ArgumentNullException)
            {
                return string.Empty;
            }
            catch (IndexOutOfRangeException exp)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Error when reading Json from " + url + "\r\n" + exp);
                }

                return string.Empty;
            }
            catch (System.Security.SecurityException exp)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Error when reading Json from " + url + "\r\n" + exp);
                }

                return string.Empty;
            }
            catch (UriFormatException)
            {
                return string.Empty;
            }
        }
    }
}
