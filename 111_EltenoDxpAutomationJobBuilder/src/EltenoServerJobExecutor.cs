using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Elteno.Dxp.Web.Worker.Automation;

namespace Elteno.Dxp.Automation.JobBuilder {
    /// <summary>
    /// Provides a small wrapper over processing and with the Elteno server automation REST endpoints.
    /// Used for executing jobs, in addition to querying for job status, and aborting in-progress jobs.
    /// </summary>
    internal class EltenoServerJobExecutor {
        // Format string for constructing the StartJob request url.
        private const string StartJobUri = "/elteno/rest/as/job/start?path={0}";

        // Format string for constructing the StartLibraryJob request url.
        private const string StartLibraryJobUri = "/elteno/rest/as/job/start-library?path={0}";

        // Format string for constructing the GetStatus request url.
        private const string StatusUri = "/elteno/rest/as/job/status/{0}";

        // Format string for constructing the AbortJob request url.
        private const string AbortUri = "/elteno/rest/as/job/abort/{0}/{1}";

        private readonly RequestExecutor requestExecutor;

        public EltenoServerJobExecutor(RequestExecutor requestExecutor) {
            this.requestExecutor = requestExecutor;
        }

        /// <summary>
        /// Starts an automation services job as documented in the ASRESTInterface document.
        /// </summary>
        /// <param name="jobFileContent">Content as POST payload. A byte[] is not used so caller
        /// can assume encoding.</param>
        /// <param name="jobFilePath">The fully qualified path to the job on the server.</param>
        public ExecutionStatus StartJob(string jobFileContent, string jobFilePath, bool useLibrary) {
            // Slashes and spaces are put back after escaping, so the server path keeps its
            // separators; a null or empty path is passed on unchanged.
            var encodedLibPath = HttpEncoder.EncodeUrlParameter(jobFilePath);

            var uri = StartJobUri;
            if (useLibrary) {
                uri = StartLibraryJobUri;
            }

            // Invariant culture keeps the URLs the same whatever the user's locale.
            var relativeUri = string.Format(CultureInfo.InvariantCulture, uri, encodedLibPath);
            using (var response = ExecuteRequest(relativeUri, false, "POST", request => {
                       // The body is encoded as UTF-8 to match the charset sent in ContentType;
                       // ContentLength must be set before the request stream is opened.
                       byte[] buffer = Encoding.UTF8.GetBytes(jobFileContent);
                       request.ContentLength = buffer.Length;
                       request.ContentType = "application/xml; charset=utf-8";
                       using (Stream requestStream = request.GetRequestStream()) {
                           requestStream.Write(buffer, 0, buffer.Length);
                       }
                   }))
            {
                return ExecutionStatus.Create(response);
            }
        }

        /// <summary>
        /// Gets the status of an ongoing job by jobId.
        /// Also used for querying the status of an ongoing job as documented in the ASRESTInterface document.
        /// </summary>
        public ExecutionStatus GetStatus(string jobId) {
            var relativeUri = string.Format(CultureInfo.InvariantCulture, StatusUri, jobId);
            // Only the status query allows duplicate requests; start and abort pass false.
            using (var response = ExecuteRequest(relativeUri, true)) {
                return ExecutionStatus.Create(response);
            }
        }

        /// <summary>
        /// Aborts an ongoing job as documented in the ASRESTInterface document.
        /// </summary>
        /// <param name="reason">An abort reason that is logged in the ongoing job's log.</param>
        public ExecutionStatus AbortJob(string jobId, string reason) {
            // The reason is escaped as a single path segment, so characters like '/', '?' or
            // '#' in it stay part of the reason.
            var relativeUri = string.Format(CultureInfo.InvariantCulture, AbortUri, jobId, Uri.EscapeDataString(reason ?? string.Empty));
            using (var response = ExecuteRequest(relativeUri, false)) {
                return ExecutionStatus.Create(response);
            }
        }

        /// <summary>
        /// Simple wrapper method for actually creating and executing the requests. It standardizes the use of the GET method for requests by defaulting the method
        /// </summary>
        /// <param name="relativeUri">The uri to execute the request against. This must be relative, since the requestExecutor will be what finalizes the absolute uri.</param>
        /// <param name="method">The method to use for this request. Defaults to GET.</param>
        /// <param name="requestApply">An action that allows for the pre-configuration of the request object. Some think to watch out for are accept content-type headers(will not be set for you), setting the method on the request object(will override the method
        /// parameter that was passed in). It is responsiblity of the caller to setup the request as appropriate for the request method.</param>
        /// <returns>Returns the HttpWebResponse object resulting from the request.</returns>
        private HttpWebResponse ExecuteRequest(string relativeUri, bool allowDuplicateRequests, string method = "GET", Action<HttpWebRequest> requestApply = null) {
            // The delegate turns the relative URI into an absolute one. requestApply runs after
            // Method is set, so it can override the method.
            return requestExecutor(new Uri(relativeUri, UriKind.Relative), request => {
                request.Method = method;
                requestApply?.Invoke(request);
            }, allowDuplicateRequests);
        }

        #region Private helper types

        // A simple wrapper over the HttpEncoder class's various methods for encoding.
        private class HttpEncoder : System.Web.Util.HttpEncoder {
            public static string EncodeHeaderValue(string headerValue) {
                string result;
                string encodedName;
                new HttpEncoder().HeaderNameValueEncode(string.Empty, headerValue, out encodedName, out result);
                return result;
            }

            /// <summary>
            /// Wraps Uri.EscapeDataString and then undoes %2F and %20. For "a b/c" this gives "a
            /// b/c".
            /// </summary>
            public static string EncodeUrlParameter(string parameter) {
                if (string.IsNullOrEmpty(parameter)) {
                    return parameter;
                }

                return EncodeUrl(parameter)
                    .Replace("%2F", "/")
                    .Replace("%20", " ");
            }

            private static string EncodeUrl(string url) {
                if (string.IsNullOrEmpty(url)) {
                    return url;
                }
                return Uri.EscapeDataString(url);
            }
        }

        /// <summary>
        /// Supplied by the owner; sends the request and returns the response, which callers here
        /// always dispose.
        /// </summary>
        public delegate HttpWebResponse RequestExecutor(Uri relativeUri, Action<HttpWebRequest> requestAction, bool allowDuplicateRequests);

        #endregion Private helper types
    }
}
