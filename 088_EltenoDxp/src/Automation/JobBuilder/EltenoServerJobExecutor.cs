/*
 * Builds the REST calls that start, poll and abort jobs on a server, and hands each one to an
 * injected RequestExecutor, which does the actual sending. Every method turns the response into an
 * ExecutionStatus with ExecutionStatus.Create and disposes the response afterwards. GetStatus is
 * the only call that passes allowDuplicateRequests as true.
 */
namespace Elteno.Dxp.Automation.JobBuilder
{
    using System.Web;
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web.Util;
    using System.Xml.Serialization;
    using Elteno.Dxp.Web.Worker.Automation;

    internal class EltenoServerJobExecutor
    {
        private readonly EltenoServerJobExecutor.RequestExecutor requestExecutor;
        /// <summary>
        /// Receives a relative URI, a callback that configures the HttpWebRequest before it is
        /// sent, and the duplicate flag. It returns the response, which the callers here dispose.
        /// </summary>
        public delegate HttpWebResponse RequestExecutor(Uri relativeUri, Action<HttpWebRequest> requestAction, bool allowDuplicateRequests);

        private const string StartJobUri = "/elteno/rest/as/job/start?path={0}";

        private const string StartLibraryJobUri = "/elteno/rest/as/job/start-library?path={0}";

        private const string StatusUri = "/elteno/rest/as/job/status/{0}";

        private const string AbortUri = "/elteno/rest/as/job/abort/{0}/{1}";

        public EltenoServerJobExecutor(
            EltenoServerJobExecutor.RequestExecutor requestExecutor)
        {
            this.requestExecutor = requestExecutor;
        }

        /// <summary>
        /// The job path goes into the query string using the nested encoder, which keeps '/' and
        /// spaces. The job content is sent as the UTF-8 XML body of a POST, and useLibrary selects
        /// the start-library endpoint.
        /// </summary>
        public ExecutionStatus StartJob(string jobFileContent, string jobFilePath, bool useLibrary)
        {
            string encodedPath = HttpEncoder.EncodeUrlParameter(jobFilePath);
            string uriFormat = StartJobUri;
            if (useLibrary)
            {
                uriFormat = StartLibraryJobUri;
            }

            string relativeUri = string.Format(CultureInfo.InvariantCulture, uriFormat, encodedPath);
            using (var response = ExecuteRequest(relativeUri, false, "POST", delegate (HttpWebRequest request)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(jobFileContent);
                    // HttpWebRequest needs ContentLength to be set before GetRequestStream is
                    // called; setting it after the stream is open throws.
                    request.ContentLength = (long)bytes.Length;
                    request.ContentType = "application/xml; charset=utf-8";
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(bytes, 0, bytes.Length);
                    }
                }))
            {
                return ExecutionStatus.Create(response);
            }
        }

        /// <summary>
        /// The job id is inserted into the path without escaping.
        /// </summary>
        public ExecutionStatus GetStatus(string jobId)
        {
            using (HttpWebResponse response = ExecuteRequest(string.Format(CultureInfo.InvariantCulture, StatusUri, jobId), true, "GET"))
            {
                return ExecutionStatus.Create(response);
            }
        }

        /// <summary>
        /// Abort uses GET with duplicates not allowed. A null reason becomes an empty path segment.
        /// </summary>
        public ExecutionStatus AbortJob(string jobId, string reason)
        {
            // The reason is escaped as a single path segment, so characters like '/', '?' or
            // '#' in it stay part of the reason.
            using (HttpWebResponse response = ExecuteRequest(string.Format(CultureInfo.InvariantCulture, AbortUri, jobId, Uri.EscapeDataString(reason ?? string.Empty)), false, "GET"))
            {
                return ExecutionStatus.Create(response);
            }
        }

        /// <summary>
        /// The HTTP method is set before requestApply runs, so that StartJob's body write sees
        /// POST; HttpWebRequest refuses to open a request stream for GET.
        /// </summary>
        private HttpWebResponse ExecuteRequest(string relativeUri, bool allowDuplicateRequests, string method = WebRequestMethods.Http.Get, Action<HttpWebRequest> requestApply = null)
        {
            return this.requestExecutor(new Uri(relativeUri, UriKind.Relative), delegate (HttpWebRequest request)
            {
                request.Method = method;
                requestApply?.Invoke(request);
            }, allowDuplicateRequests);
        }

        /// <summary>
        /// This nested type hides System.Web.Util.HttpEncoder inside the class, so the unqualified
        /// HttpEncoder calls bind to these static helpers.
        /// </summary>
        private class HttpEncoder : System.Web.Util.HttpEncoder
        {
            public static string EncodeHeaderValue(string headerValue)
            {
                string result;
                var ue = new HttpEncoder();
                ue.HeaderNameValueEncode(string.Empty, headerValue, out var val, out result);
                return result;
            }

            public static string EncodeUrlParameter(string parameter)
            {
                if (string.IsNullOrEmpty(parameter))
                {
                    return parameter;
                }
                // EscapeDataString escapes '/' as %2F and a space as %20, and both are then turned
                // back. For example, "dir/a b&c" becomes "dir%2Fa%20b%26c" and then "dir/a b%26c".
                return HttpEncoder.EncodeUrl(parameter).Replace("%2F", "/").Replace("%20", " ");
            }

            private static string EncodeUrl(string url)
            {
                if (string.IsNullOrEmpty(url))
                {
                    return url;
                }
                return Uri.EscapeDataString(url);
            }
        }
    }
}
