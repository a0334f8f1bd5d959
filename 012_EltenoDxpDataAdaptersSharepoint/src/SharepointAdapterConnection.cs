/*
 * Reads SharePoint sites, lists and list items through the Graph API and serves them as tables to
 * the data adapter framework. Schema discovery in GetListWebServices pages through the lists of
 * each configured site, keeps the supported list templates and builds one web-service
 * specification per list. GetTablesCoreImpl stores that map in the execution-context cache under
 * WebServicesCacheKey, and the schema, relation and schema-info methods read it from there. A
 * query is formatted into a URL, fetched page by page in GetTableContentImpl and written row by
 * row into an SBDF table. Each HTTP call goes through ExecuteGraphRequest, which follows next
 * links and refreshes the token for each page. That goes on through ExecuteThrottlingGraphRequest,
 * which retries 429 responses, and then PostBatchRequest, which sends each GET wrapped in a
 * single-request batch POST.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Rest;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Utils;
using Elteno.Dxp.Data.Adapters.Sharepoint.Properties;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
    internal sealed class SharepointAdapterConnection : DataAdapterConnection
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SharepointAdapterConnection));

        /// <summary>
        /// Key under which GetTablesCoreImpl stores the list web-service map in the
        /// execution-context cache; the schema-info, schema and relation methods read the same key
        /// and pass GetListWebServices to Get as the builder.
        /// </summary>
        private const string WebServicesCacheKey = "WebServicesCacheKey";
        /// <summary>
        /// List template names that GetListWebServices keeps; a list whose template is not in this
        /// set never becomes a table. Contains on a string array uses default string equality, so
        /// the match is exact and case-sensitive.
        /// </summary>
        private static readonly string[] SharepointListTypes = { "genericList", "announcements", "issueTracking", "links", "promotedLinks", "contacts", "events", "tasksWithTimelineAndHierarchy", "customGrid" };
        private const string SitesEndpointUrl = "https://graph.microsoft.com/v1.0/sites/";
        /// <summary>
        /// JSON property that carries the URL of the next result page; the success handlers return
        /// its value, so ExecuteGraphRequest keeps paging until it is missing.
        /// </summary>
        private const string NextLinkKey = "@odata.nextLink";

        /// <summary>
        /// Supplies SharepointSites, the configured sites whose lists become tables and whose IDs
        /// are matched against query endpoints.
        /// </summary>
        private readonly SharepointAdapter adapter;
        /// <summary>
        /// Token used for list discovery and item queries; the static site-listing path takes its
        /// token as a parameter instead.
        /// </summary>
        private readonly AdapterToken token;

        public SharepointAdapterConnection(SharepointAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterToken token) : base(executionContext)
        {
            this.adapter = adapter;
            this.token = token;
        }

        /// <summary>
        /// JSON body of a batch POST holding exactly one request, so each call to the API is a
        /// one-element "requests" array.
        /// </summary>
        private class BatchRequestWrapper
        {
            public BatchRequestWrapper(string id, string method, string url, IDictionary<string, string> headers)
            {
                this.Requests = new[] { new BatchRequest(id, method, url, headers) };
            }

            [JsonProperty("requests")]
            public IReadOnlyList<BatchRequest> Requests { get; }
            public class BatchRequest
            {
                public BatchRequest(string id, string method, string url, IDictionary<string, string> headers)
                {
                    this.Id = id;
                    this.Method = method;
                    this.Url = url;
                    this.Headers = headers;
                }

                [JsonProperty("id")]
                public string Id { get; }

                [JsonProperty("method")]
                public string Method { get; }

                [JsonProperty("url")]
                public string Url { get; }

                [JsonProperty("headers")]
                public IDictionary<string, string> Headers { get; }
            }
        }

        /// <summary>
        /// Deserialized batch reply; Newtonsoft binds the "responses" array to the constructor
        /// parameter, and Single throws unless the reply holds exactly one response, matching the
        /// single request sent.
        /// </summary>
        private class BatchResponseWrapper
        {
            public BatchResponseWrapper(IEnumerable<GraphApiResponse> responses)
            {
                this.Response = responses.Single();
            }

            public GraphApiResponse Response { get; }
        }

        /// <summary>
        /// Subset of a Graph site resource that ToObject fills by property name; DisplayName can be
        /// blank, in which case CreateSharepointSiteInfo uses Name.
        /// </summary>
        private class SiteResourceJson
        {
            public SiteResourceJson(string id, string displayName, string name, string webUrl)
            {
                this.Id = id;
                this.DisplayName = displayName;
                this.Name = name;
                this.WebUrl = webUrl;
            }

            public string Id { get; }
            public string DisplayName { get; }
            public string Name { get; }
            public string WebUrl { get; }
        }

        /// <summary>
        /// Returns the root site, or the site at otherSiteUrl, followed by every subsite found
        /// below it, plus the IDs of sites whose subsites could not be read. A failure to read the
        /// starting site itself is thrown as a DataAdapterMethodException rather than returned.
        /// </summary>
        internal static (IReadOnlyList<SharepointSiteInfo>, IReadOnlyList<string>) ListSites(AdapterToken adapterToken, IDataAdapterExecutionContext executionContext, string otherSiteUrl = null)
        {
            return FetchSites(CreateRootListSiteUrl(otherSiteUrl), adapterToken, executionContext);
        }

        /// <summary>
        /// Maps a non-OK Graph response to an adapter error; graphError is the body read as
        /// GraphApiError. Returning null lets ExecuteGraphRequest fall back to its generic error.
        /// </summary>
        internal delegate DataAdapterMethodError GraphErrorHandler(GraphApiResponse response, GraphApiError graphError);

        /// <summary>
        /// Sends one request, retrying while the API answers 429, and returns either an error or
        /// the OK response, never both. The wait comes from Retry-After as whole seconds. When that
        /// header is missing, the retry count picks 10, 30 and then 60 seconds, and a fourth 429
        /// without it ends with the time-out error. Example: a 429 with Retry-After 5, then a 429
        /// without it, gives waits of 5 and then 30 seconds, because the second pass has retries
        /// equal to 1.
        /// </summary>
        private static (DataAdapterMethodError, GraphApiResponse) ExecuteThrottlingGraphRequest(SharepointThrottlingService throttlingService, Uri url, string token,
            GraphErrorHandler errorHandler, CancellationToken cancellationToken)
        {
            var retries = 0;
            const int maxRetries = 10;

            // This array contains backup throttling intervals, to be used if Microsoft doesn't send a Retry-After header.
            int[] failsafeThrottlingIntervals = { 10, 30, 60 };

            // Declared outside the loop because the status check after the loop reads the response
            // that ended it.
            GraphApiResponse result;

            while (true)
            {

                // Checked before sending, so after ten throttled attempts the eleventh pass
                // returns the time-out error without another request.
                if (retries >= maxRetries)
                {
                    Logger.Info("The current request to the Graph API has been attempted too many times. Cancelling.");
                    return (CreateThrottlingTimeOutError(), null);
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Waits in 200 ms steps while the throttling service reports a delay, checking for
                // cancellation at each step; the delay set after a 429 below is honoured here on
                // the next pass.
                while (throttlingService.IsRequestThrottled)
                {
                    Thread.Sleep(200);
                    cancellationToken.ThrowIfCancellationRequested();
                }

                result = PostBatchRequest(url, token);

                // A null reply means PostBatchRequest could not read or parse any response; this
                // case is not retried.
                if (result == null)
                {
                    return (DataAdapterMethodError.CreateUnknownExternalError(Resources.CouldNotReadSharepointResponse), null);
                }

                // Exit and perform further logic below if the request was not throttled.
                if (result.StatusCode != (HttpStatusCode)429)
                {
                    break;
                }

                // Retry-After is used only when it parses as an invariant-culture integer; a date
                // value or any other text counts as missing.
                if (!result.Headers.TryGetValue("Retry-After", out var retryAfterAsString) || !int.TryParse(retryAfterAsString, NumberStyles.Integer, CultureInfo.InvariantCulture, out var retryAfter))
                {
                    Logger.Debug("The Graph API response did not contain a Retry-After header, using custom throttling intervals.");

                    if (retries < failsafeThrottlingIntervals.Length)
                    {
                        retryAfter = failsafeThrottlingIntervals[retries];
                    }
                    else
                    {
                        // Stop retrying because no valid throttling interval was given.
                        return (CreateThrottlingTimeOutError(), null);
                    }
                }
            
                Logger.Info($"The request to the Graph API has been throttled. Retrying in {retryAfter} seconds.");

                // The delay is recorded in the service rather than slept here, so the wait happens
                // in the polling loop at the top of the next pass.
                throttlingService.SetThrottlingDelayInSeconds(retryAfter);
            
                retries++;
            }

            // Any status other than 200 that reaches here is not 429; its body is read as a Graph
            // error and handed to the handler, whose result becomes the error.
            if (result.StatusCode != HttpStatusCode.OK)
            {
                var error = result.Body.ToObject<GraphApiError>();
                return (errorHandler.Invoke(result, error), null);
            }

            return (null, result);
        }

        /// <summary>
        /// Handles one OK page and returns the next page URL; a null or whitespace result stops the
        /// paging loop in ExecuteGraphRequest.
        /// </summary>
        internal delegate string GraphSuccessHandler(GraphApiResponse response);

        /// <summary>
        /// Fetches url and every following page, calling successHandler for each OK page in order,
        /// and returns null on success or the first error. Pages before a failing page have already
        /// been handed to successHandler. Example: a handler that returns a next link twice and
        /// then null causes three requests.
        /// </summary>
        internal static DataAdapterMethodError ExecuteGraphRequest(string url, AdapterToken adapterToken, IDataAdapterExecutionContext executionContext, 
            GraphSuccessHandler successHandler, GraphErrorHandler errorHandler, CancellationToken cancellationToken)
        {
            Robustness.ValidateArgumentNotNull(nameof(adapterToken), adapterToken);

            var throttlingService = executionContext.RequireService<SharepointThrottlingService>();
            var tokenAuthenticationService = executionContext.GetService<ITokenAuthenticationService>();
            var tokenAuthenticationSettingsService = executionContext.GetService<ITokenAuthenticationSettingsService>();
            var provider = executionContext.RequireService<SharepointTokenSettingsProvider>();
            // Token settings are computed once and reused for the refresh before every page.
            var settings = tokenAuthenticationSettingsService.ComputeSettings(provider, executionContext, cancellationToken);

            // While the next URL is not null or empty, refresh the access token and make another request.
            var urlLocal = url;
            while (!string.IsNullOrWhiteSpace(urlLocal))
            {
                // new Uri throws UriFormatException for a next link that is not an absolute URL.
                var uri = new Uri(urlLocal);

                // Called before every page, including the first; the refreshed token replaces
                // adapterToken for this page and later ones, and a refresh error ends paging.
                var refreshError = tokenAuthenticationService.TryRefreshToken(settings, adapterToken, out adapterToken);
                if (refreshError != null)
                {
                    return refreshError;
                }

                (DataAdapterMethodError error, GraphApiResponse result) = ExecuteThrottlingGraphRequest(throttlingService, uri, adapterToken.AccessToken, (response, graphError) =>
                {
                    // errorHandler may be null, as in GetTableContentImpl. In that case, or when
                    // it returns null, the generic error below is built from the Graph error code
                    // and message, or from the numeric status when graphError is null.
                    var communicationError = errorHandler?.Invoke(response, graphError);
                    if (communicationError != null)
                    {
                        return communicationError;
                    }

                    // If the error parameter was not handled above, fall back to a default error message.
                    var description = graphError != null
                        ? $"{graphError.Error.Code} {graphError.Error.Message}"
                        : $"Status code: {(int)response.StatusCode}";

                    return DataAdapterMethodError.CreateKnownRuntimeError(Resources.InvalidGraphApiRequest,
                        new List<LocalizedKeyValuePair> { new LocalizedKeyValuePair(Resources.ExternalError, description) });
                }, cancellationToken);

                if (error == null)
                {
                    // On this branch result is the OK response, and the handler's return value
                    // decides whether the loop continues.
                    urlLocal = successHandler(result);
                }
                else
                {
                    return error;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends url as the single GET inside a batch POST and returns the inner response, or null
        /// when no response can be read or parsed. A success reply yields the inner entry of the
        /// envelope. An HTTP error reply yields the inner entry for 424, or else the outer status,
        /// body and headers, so ExecuteThrottlingGraphRequest sees a 429 in either shape.
        /// </summary>
        private static GraphApiResponse PostBatchRequest(Uri url, string token)
        {
            var request = CreateBatchRequest(url, token);

            void LogHttpError(HttpStatusCode statusCode, object body)
            {
                // Avoid string concat of response payload unless debug is enabled
                if (Logger.IsDebugEnabled)
                {
                    var message = new StringBuilder("The batch request encountered an HTTP error.\r\n");
                    message.AppendFormatInvariant($"Status code: {statusCode}", Array.Empty<object>());
                    message.AppendLine("Response:");
                    message.Append(body ?? "<null>");
                    Logger.Debug(message.ToString());
                }
            }

            try
            {
                // GetResponse throws WebException for HTTP error statuses, which sends those
                // replies to the catch block.
                using var response = (HttpWebResponse) request.GetResponse();

                Logger.Debug("Batch request succeeded.");

                var responseStream = response.GetResponseStream();

                if (responseStream == null)
                {
                    Logger.Debug("No response stream.");
                    return null;
                }

                var serializer = new JsonSerializer();
                using var jsonTextReader = new JsonTextReader(new StreamReader(responseStream));
                // The inner status can differ from the outer one: the batch may succeed while its
                // single request failed, so the inner status is checked and logged separately.
                var body = serializer.Deserialize<BatchResponseWrapper>(jsonTextReader).Response;

                if (body.StatusCode != HttpStatusCode.OK)
                {
                    LogHttpError(body.StatusCode, body.Body);
                }

                return body;
            }
            catch (WebException ex)
            {
                // Only protocol errors carry a response. Without one there is nothing to read.
                if (ex.Response == null)
                {
                    Logger.Debug("The batch request failed without a response.", ex);
                    return null;
                }

                // The error response is disposed at the end of the catch block, after its status,
                // body and headers have been read.
                using var response = ((HttpWebResponse)ex.Response);
                Logger.Debug($"The batch request encountered a web exception ({response.StatusCode}).", ex);

                // The body is read fully as trimmed text first, because it is logged and then
                // parsed in one of two shapes.
                var statusCode = response.StatusCode;
                var responseStream = response.GetResponseStream();
                string responseString = null;
                if (responseStream != null)
                {
                    using var reader = new StreamReader(responseStream);
                    responseString = reader.ReadToEnd().Trim();
                }

                LogHttpError(statusCode, responseString);
                // No stream means no body to parse, so the caller gets null and reports an
                // unreadable response.
                if (responseString == null)
                {
                    Logger.Debug("No response stream.");
                    return null;
                }

                try
                {
                    // The REST API returns 424 Failed Dependency if an upstream request failed (which includes our failed nested BatchRequest)
                    if ((int)statusCode == 424)
                    {
                        // For 424 the body is still a batch envelope and holds the real inner
                        // status, which may be a 429 that the caller then retries. For other
                        // statuses the body is a bare Graph error, kept with the outer status and
                        // headers, so an outer 429 is retried as well.
                        return JsonConvert.DeserializeObject<BatchResponseWrapper>(responseString).Response;
                    }

                    // Header names are copied into a dictionary so ExecuteThrottlingGraphRequest
                    // can look up Retry-After on the outer response.
                    return new GraphApiResponse(statusCode, JToken.Parse(responseString), response.Headers.AllKeys.ToDictionary(k => k, k => response.Headers[k]));
                }
                catch (JsonException)
                {
                    // Non-JSON error bodies end as null, the same as a missing response.
                    Logger.Debug("Unable to parse response as JSON.");
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds, but does not send, the batch POST for url; the caller calls GetResponse.
        /// </summary>
        private static HttpWebRequest CreateBatchRequest(Uri url, string token)
        {
            Logger.DebugFormat("Preparing batch request. Inner URL length: {0}.", url.ToString().Length);
            Logger.TraceFormat("Inner request URL: '{0}'", url);

            // Segments[1] is the first path segment with its trailing slash; for the path
            // /v1.0/sites/root it is v1.0/, so the POST target becomes /v1.0/$batch on the same
            // scheme and host.
            var encodedCollectionIndex = url.Segments[1];
            var request = WebRequest.CreateHttp(new Uri(url.Scheme + "://" + url.Host + "/" + encodedCollectionIndex + "$batch"));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Headers["Authorization"] = "Bearer " + token;

            // Removes that segment from the unescaped path and keeps the query to form the inner
            // relative URL: /v1.0/sites/root becomes /sites/root.
            var nonEncodedRelativeUrl = url.LocalPath.ReplaceOrdinal(encodedCollectionIndex, string.Empty) + url.Query;
            // The inner request always uses id 1 and GET. It carries the Prefer header that Graph
            // uses to permit filtering or sorting on non-indexed list columns.
            var batchRequest = new BatchRequestWrapper("1", "GET", nonEncodedRelativeUrl, new Dictionary<string, string>{ { "Prefer", "HonorNonIndexedQueriesWarningMayFailRandomly" } });

            var serializer = new JsonSerializer();
            // The writer is disposed when the method returns, which flushes the JSON and closes
            // the request stream before the caller reads the response.
            using var streamWriter = new StreamWriter(request.GetRequestStream());
            serializer.Serialize(streamWriter, batchRequest);

            // Serializes a second time, into a string, only for trace logging; the body sent is
            // not affected.
            if (Logger.IsTraceEnabled())
            {
                using var writer = new StringWriter();
                serializer.Serialize(writer, batchRequest);
                var content = writer.ToString();
                Logger.TraceFormat("Batch request content:\r\n{0}", content);
            }

            return request;
        }

        /// <summary>
        /// Reads the starting site, then walks its subsites recursively from inside the success
        /// handler. Returning null there stops paging after the single site response. A failed
        /// start is thrown, while subsite failures only add IDs to failedSites.
        /// </summary>
        private static (IReadOnlyList<SharepointSiteInfo>, IReadOnlyList<string>) FetchSites(string rootSiteUrl, AdapterToken adapterToken, IDataAdapterExecutionContext executionContext)
        {
            var collectedSites = new List<SharepointSiteInfo>();
            var failedSites = new List<string>();
            var result = ExecuteGraphRequest(rootSiteUrl, adapterToken, executionContext,
                response =>
                {
                    var rootSite = response.Body.ToObject<SiteResourceJson>();

                    var rootSiteId = rootSite.Id;
                    var rootSharepointSite = CreateSharepointSiteInfo(rootSite, isRootSharepointSite: true);
                    collectedSites.Add(rootSharepointSite);

                    // For sites added to the list of user-chosen sites in the adapter's UI, save the formatted display string.
                    // This will take care of showing the complete subsite hierarchy in the display string.
                    var parentSiteDisplayString = rootSharepointSite.FormattedDisplayString;
                    // The root's ID is passed both as the site to expand and as the root ID stored
                    // in each subsite's info.
                    var (sites, siteLists) = FetchSubSitesRecursively(rootSiteId, rootSiteId, adapterToken, executionContext, parentSiteDisplayString);

                    collectedSites.AddRange(sites);
                    failedSites.AddRange(siteLists);

                    return null;
                },
                (_, graphError) =>
                {
                    // The message gets a label only when it is present, so an empty message adds
                    // nothing to the log line.
                    var errorMsg = (graphError.Error.Message);
                    errorMsg = String.IsNullOrEmpty(errorMsg) ? errorMsg : "\r\nError message: " + errorMsg;
                    Logger.Debug("Fetching the requested site failed." + errorMsg);
                    var details = new List<LocalizedKeyValuePair>();

                    // The detail has an empty key and a message formatted with the requested site
                    // URL.
                    details.Add(new LocalizedKeyValuePair(String.Empty, Localization.Format(Resources.SiteRetrievalForUrlFailedDetailsFormat, rootSiteUrl)));
                    return DataAdapterMethodError.CreateKnownRuntimeError(Resources.SiteRetrievalFailed, details);
                }, CancellationToken.None);

            // Non-null means the starting site could not be read; callers of ListSites receive it
            // as an exception.
            if (result != null)
            {
                throw new DataAdapterMethodException(result);
            }

            return (collectedSites, failedSites);
        }

        /// <summary>
        /// A siteId of abc gives the sites endpoint followed by abc/sites, the collection of its
        /// direct subsites.
        /// </summary>
        private static string CreateSubSitesUrl(string siteId)
        {
            var relativeUrl = siteId + "/sites";
            return SitesEndpointUrl + relativeUrl;
        }

        /// <summary>
        /// Builds the Graph address of the starting site: empty input selects root, otherwise host
        /// and path are joined with a colon in Graph's site-by-path form. Example: a site URL with
        /// host H and path /sites/Team gives the endpoint followed by H:/sites/Team. A string that
        /// is not an absolute URL makes the Uri constructor throw UriFormatException.
        /// </summary>
        private static string CreateRootListSiteUrl(string siteUrl)
        {
            // If the user didn't input anything - by default the adapter will fetch the root site in this case.
            if (string.IsNullOrEmpty(siteUrl))
            {
                return SitesEndpointUrl + "root";
            }

            var uri = new Uri(siteUrl);
            var builder = new StringBuilder(SitesEndpointUrl);
            builder.Append(uri.Host);
            builder.Append(':');
            builder.Append(uri.AbsolutePath);

            return builder.ToString();
        }

        private static SharepointSiteInfo CreateSharepointSiteInfo(SiteResourceJson jsonSite, bool isRootSharepointSite, string rootSiteId = null, string parentSiteDisplayName = null)
        {
            // The display name falls back to Name when DisplayName is null, empty or whitespace.
            return new SharepointSiteInfo(jsonSite.Id, string.IsNullOrWhiteSpace(jsonSite.DisplayName) ? jsonSite.Name : jsonSite.DisplayName, jsonSite.WebUrl, isRootSharepointSite, rootSiteId, parentSiteDisplayName);
        }


        /// <summary>
        /// Recursively find all sites plus all their subsites starting from the provided root site. Note - to avoid infinite recursion, this allows to repeatedly save the root site in the stored list of sites.
        /// </summary>
        /// <param name="siteId">The ID of a site to get subSites of.</param>
        /// <param name="rootSiteId">The ID of the root site to store in the subSite SiteInfo.</param>
        /// <param name="adapterToken">The adapter token.</param>
        /// <param name="executionContext">The data adapter execution context.</param>
        /// <param name="parentSiteDisplayString">The display string of the site that we're fetching subsites of, to use in the display string of the subsite.</param>
        /// <returns>A list containing the found subsites.</returns>
        private static (List<SharepointSiteInfo>, List<string>) FetchSubSitesRecursively(string siteId, string rootSiteId, 
            AdapterToken adapterToken, IDataAdapterExecutionContext executionContext, string parentSiteDisplayString)
        {
            // Failed site IDs are collected here and in the recursive calls, so the caller gets
            // the failures of the whole subtree.
            var sites = new List<SharepointSiteInfo>();
            var failedSites = new List<string>();

            // A failure is reported only by adding siteId to failedSites; sites gathered from
            // earlier pages stay in the result and the recursion still runs over them.
            ExecuteGraphRequest(CreateSubSitesUrl(siteId), adapterToken, executionContext,
                response =>
                {
                    var body = response.Body;

                    // The cast yields null when the page has no next link, which ends paging.
                    var nextLink = (string)body[NextLinkKey];
                    var siteResources = body["value"].Children();

                    foreach (var siteResource in siteResources)
                    {
                        var jsonSite = siteResource.ToObject<SiteResourceJson>();

                        SharepointSiteInfo siteInfo = CreateSharepointSiteInfo(jsonSite, isRootSharepointSite: false, rootSiteId, parentSiteDisplayString);
                        sites.Add(siteInfo);
                    }

                    return nextLink;
                },
                (_, graphError) =>
                {
                    Logger.DebugFormat("Fetching sub-sites for the requested site {0} failed. Error message: '{1}'.", siteId, graphError.Error.Message);
                    failedSites.Add(siteId);
                    return DataAdapterMethodError.CreateKnownRuntimeError(Resources.InvalidGraphApiRequest);
                }, CancellationToken.None);


            // Iterates a snapshot of the direct subsites because AddRange below grows sites; each
            // direct subsite's call returns its own whole subtree, so deeper sites are not
            // expanded a second time by this loop.
            foreach (var site in sites.ToList())
            {
                var (returnedSites, returnedSiteLists) = FetchSubSitesRecursively(site.Id, rootSiteId, adapterToken, executionContext, site.FormattedDisplayString);
                sites.AddRange(returnedSites);
                failedSites.AddRange(returnedSiteLists);
            }

            return (sites, failedSites);
        }

        /// <summary>
        /// Runs the query and turns an AggregateException into an adapter error. When cancellation
        /// was requested it is rethrown as OperationCanceledException; otherwise the inner
        /// exception's message, or empty text, becomes an unknown external error.
        /// </summary>
        protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken,
            IDictionary<string, string> logContext)
        {
            try
            {
                return ExecuteQueryImpl(query, schema, resultWriter, logContext, cancellationToken);

            }
            catch (AggregateException ex)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Operation was canceled", ex);
                }
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query: '{0}'", query), ex);
                }

                return DataAdapterMethodError.CreateUnknownExternalError(ex.InnerException?.Message ?? string.Empty);
            }
        }

        /// <summary>
        /// Builds SBDF column metadata from the select list and fills types with one lookup entry
        /// per column in the same order, so row values can later be added column by column. Every
        /// select expression is cast to SqlColumnName, so a non-column expression throws
        /// InvalidCastException.
        /// </summary>
        private static StdfTableMetadata GetSbdfTableMetadata(SqlQuery query, QueryInfo queryInfo, IList<(string, Type, DataValueType)> types, Dictionary<string, (string, string)> fullyQualifiedTableNames)
        {
            Logger.Debug("Building SBDF table metadata.");
            var metaDataBuilder = new StdfTableMetadataBuilder();
            foreach (var columnRef in query.SelectClause.Columns)
            {
                var type = columnRef.Expression.ExpectedType;

                var columnName = ((SqlColumnName)columnRef.Expression).Metadata.Name;

                // The marking column, matched case-insensitively, is typed Bool whatever the query
                // expects, in both the SBDF column and the lookup entry.
                if (columnName.Equals("__marking__", StringComparison.OrdinalIgnoreCase))
                {
                    type = DataValueType.Bool;
                }

                var col = new StdfColumnMetadata(columnName, DataValueTypeConverter.ToSbdfValueType(type));
                metaDataBuilder.AddColumn(col);

                var tableName = ((SqlColumnName)columnRef.Expression).TableName;

                // A joined table's columns are prefixed with the second item of that table's entry
                // in fullyQualifiedTableNames and a ¤ separator, which sets them apart from
                // primary columns. Example: if that item is Tasks, the column Title becomes
                // Tasks¤Title. A table missing from the map throws KeyNotFoundException.
                if (tableName != queryInfo.PrimaryTableName)
                {
                    columnName = fullyQualifiedTableNames[tableName].Item2 + "¤" + columnName;
                }

                types.Add((columnName, DataValueTypeConverter.ToRuntimeType(type), type));
            }

            var md = metaDataBuilder.Build();
            return md;
        }

        /// <summary>
        /// Returns a writer that converts the raw value with Convert.ChangeType under the invariant
        /// culture before adding it. A failed conversion throws FormatException,
        /// InvalidCastException or OverflowException, which the row loop catches.
        /// </summary>
        private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type schemaColumnType)
        {
            return value =>
            {
                var typedValue = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
                writer.AddValue(typedValue);
            };
        }

        /// <summary>
        /// Used by both give-up paths of the retry loop: too many attempts, and no usable interval.
        /// </summary>
        private static DataAdapterMethodError CreateThrottlingTimeOutError()
        {
            var details = new List<LocalizedKeyValuePair> { new LocalizedKeyValuePair(String.Empty, Resources.GraphAPIThrottlingTimeOutDetails) };
            return DataAdapterMethodError.CreateKnownRuntimeError(Resources.GraphAPIThrottlingTimeOutMessage, details);
        }

        /// <summary>
        /// Reads the list web-service map through the scoped cache, with GetListWebServices as the
        /// builder, and never returns an error itself; discovery failures surface as
        /// DataAdapterMethodException.
        /// </summary>
        private DataAdapterMethodError GetAdapterSchemaInfoCoreImpl(out SharepointAdapterSchemaInfo info)
        {
            var webServices = this.ExecutionContext.GetService<ExecutionContextScopedCache>().Get(WebServicesCacheKey, GetListWebServices);
            info = new SharepointAdapterSchemaInfo(webServices);
            return null;
        }

        private DataAdapterMethodError ExecuteQueryImpl(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext,
            CancellationToken cancellationToken)
        {
            // The transformation comes before every value derived below, so formatting, table
            // lookup and column metadata all see the transformed query.
            query = SharepointQueryTransformer.Transform(query);

            var schemaInfo = (SharepointAdapterSchemaInfo)schema.AdapterSchemaInfo;
            var queryInfo = SqlQueryUtils.GetQueryInfo(query);
            // The primary table's group names the web service in the schema info; a group not
            // present there throws KeyNotFoundException.
            var applicationServiceName = schema.DataSchema.Tables[queryInfo.PrimaryTableName].Group;
            var applicationService = schemaInfo.WebServices[applicationServiceName];
            var treeSchema = applicationService.TreeSchema.ToMutable();
            var queryFormatter = new SharepointQueryFormatter(applicationService.BuildGetUrl());
            var queryStringUrl = queryFormatter.FormatQuery(query);

            // Get sites from query and try to map the site URL from the SQL query to sites of the adapter, if that fails we log the URL without mapping it to an adapter known URL
            // The URIs of site ids are always https://graph.microsoft.com/v1.0/sites/{site-id}/{relative-url}
            var siteId = applicationService.Endpoint.Segments[3].TrimEnd('/');
            // For an endpoint path /v1.0/sites/X/lists/..., Segments[3] is X/ and TrimEnd drops
            // the slash. A site not among the adapter's sites leaves createTableInfo null, so both
            // attributes below are null.
            var createTableInfo = adapter.SharepointSites.FirstOrDefault(site => site.Id == siteId);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Running Sharepoint query: {0}", queryStringUrl);
            }

            var info = new ReadOnlyAttributes(new Dictionary<string, string> { { "SharepointSite", createTableInfo?.WebUrl }, { "SharepointSiteName", createTableInfo?.DisplayName } });
            var lookup = new ReadOnlyAttributes(new Dictionary<string, string>());

            var executionInfo = new MutableQueryExecutionInfo
            {
                QueryString = queryStringUrl,
                DataSourceType = SharepointAdapterFactory.TypeIdSingleton,
                DataSourceInfo = info,
                KnownKeyLookup = lookup,
                LogContext = new ReadOnlyAttributes(logContext),
            }.AsImmutable();

            // ReSharper disable once LocalFunctionHidesMethod
            return this.ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(executionInfo, executionDiagnostics =>
            {
                // Counts rows for diagnostics and serves as the one-based row number in conversion
                // log messages.
                var recordCount = 0;
                var nameMap = treeSchema.CalculateContextRelativeTableNames(queryInfo.PrimaryTableName, queryInfo.JoinTableNames.ToArray());

                var tableColumnNameMap = new List <(string, Type, DataValueType)>();
                // tableColumnNameMap is filled in the same select-list order as the SBDF columns,
                // which the per-row loop relies on to add exactly one value per column.
                var metaData = GetSbdfTableMetadata(query, queryInfo, tableColumnNameMap, nameMap);
                var sbdfTableWriter = resultWriter.AcquireSbdfTableWriter(metaData);
                var responseWatch = Stopwatch.StartNew();

                (var items, var error) = GetTableContentImpl(queryInfo.PrimaryTableName, applicationService, queryInfo.JoinTableNames, queryStringUrl, cancellationToken);

                // A fetch error is returned before any row is written.
                if (error != null)
                {
                    return error;
                }

                // Keyed by lookup name; two select columns with the same lookup name make Add
                // throw ArgumentException.
                var columnNameToWriter = new Dictionary<string, Action<object>>();
                foreach (var (columnName, columnType, _) in tableColumnNameMap)
                {
                    columnNameToWriter.Add(columnName, CreateValueWriter(sbdfTableWriter, columnType));
                }

                foreach (var row in items)
                {
                    recordCount++;

                    foreach (var (name, expectedType, dataValueType) in tableColumnNameMap)
                    {
                        // A missing key and a null value both become the InvalidValue of the Int
                        // value type.
                        if (!row.TryGetValue(name, out var stringValue) || stringValue == null)
                        {
                            sbdfTableWriter.AddValue(StdfValueType.Int.InvalidValue);
                            continue;
                        }

                        try
                        {
                            // Bool columns accept true or false in any case through bool.TryParse,
                            // plus YES and NO in any case; any other text is written as invalid
                            // instead of throwing.
                            if (expectedType == typeof(bool))
                            {
                                if (bool.TryParse(stringValue, out var result))
                                {
                                    sbdfTableWriter.AddValue(result);
                                }
                                else if (stringValue.ToUpperInvariant() == "YES")
                                {
                                    sbdfTableWriter.AddValue(true);
                                }
                                else if (stringValue.ToUpperInvariant() == "NO")
                                {
                                    sbdfTableWriter.AddValue(false);
                                }
                                else
                                {
                                    sbdfTableWriter.AddValue(StdfValueType.Int.InvalidValue);
                                }
                            }
                            else if (expectedType == typeof(DateTime))
                            {
                                // Text without an offset is taken as UTC, and because
                                // AdjustToUniversal is not set, the parsed value is returned
                                // converted to the machine's local time with Kind Local.
                                var dateTimeResult = DateTime.Parse(stringValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
                                if (dataValueType == DataValueType.Date)
                                {
                                    // Date columns keep only the date part of that local value.
                                    dateTimeResult = dateTimeResult.Date;
                                }

                                sbdfTableWriter.AddValue(dateTimeResult);
                            }
                            else
                            {
                                // All other types go through the converter built for this column's
                                // runtime type.
                                columnNameToWriter[name](stringValue);
                            }
                        }
                        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
                        {
                            // An unconvertible value becomes the invalid marker so the row still
                            // gets one value for this column; exceptions of other types propagate.
                            sbdfTableWriter.AddValue(StdfValueType.Int.InvalidValue);
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug(Localization.FormatInvariant("The value '{0}' for column '{1}' on row {2} failed conversion to data type '{3}'.",
                                    stringValue, name, recordCount, expectedType.Name), e);
                            }
                        }
                    }

                    // Cancellation is checked once per row, after all of its values are written.
                    cancellationToken.ThrowIfCancellationRequested();
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Disposing the writer ends the SBDF table; the diagnostics are filled only after
                // this succeeds.
                sbdfTableWriter.Dispose();

                responseWatch.Stop();
                

                // The column count is taken from the writer map, which holds one entry per select
                // column.
                executionDiagnostics.NumberOfColumns = columnNameToWriter.Count;
                executionDiagnostics.RecordsReturned = recordCount;
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Sharepoint query completed in {0} ms. Retrieved {1} columns and {2} items.",
                        responseWatch.ElapsedMilliseconds, columnNameToWriter.Count, recordCount);
                }

                return null;
            }, cancellationToken);
        }

        /// <summary>
        /// Lists tables from a fresh schema discovery rather than from the cache; on failure it
        /// returns the error with tables set to null.
        /// </summary>
        protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            Logger.Debug("Fetching SharePoint lists.");

            var tablesBuilder = new List<TableIdentifier>();

            var result = CancellationHelper.Execute(cancellationToken, () => GetTablesCoreImpl(tablesBuilder));
            if (result != null)
            {
                tables = null;
                return result;
            }

            tables = tablesBuilder.AsReadOnly();
            return null;
        }

        private DataAdapterMethodError GetTablesCoreImpl(List<TableIdentifier> tablesBuilder)
        {
            Dictionary<string, WebServiceSpecification> webServices;

            try
            {
                webServices = GetListWebServices();
            }
            catch (DataAdapterMethodException ex)
            {
                return ex.Error;
            }

            // Stores the freshly built map under WebServicesCacheKey, the key that the later
            // schema, relation and schema-info methods read.
            ExecutionContext.GetService<ExecutionContextScopedCache>().Set(WebServicesCacheKey, webServices);

            // Each list specification contributes the tables of its own tree schema.
            foreach (var specification in webServices.Values)
            {
                var treeSchema = specification.TreeSchema.ToMutable();
                tablesBuilder.AddRange(treeSchema.GetTables(false));
            }

            return null;
        }


        /// <summary>
        /// Builds one web-service specification per supported list on each configured site, keyed
        /// by the list's display name. Graph errors are thrown as DataAdapterMethodException, so
        /// callers either catch it or let it escape through the cache lookup.
        /// </summary>
        Dictionary<string, WebServiceSpecification> GetListWebServices()
        {
            var emptyParameterDictionary = new Dictionary<string, string>();
            var webServices = new Dictionary <string, WebServiceSpecification>();
            // Sites are processed in the adapter's order; a later list with the same display name,
            // on this site or another, replaces the earlier entry through the indexer below.
            var siteIdList = this.adapter.SharepointSites.Select(x => x.Id).ToList();

            var parser = new SharepointSchemaParser(ExecutionContext);

            foreach (var siteId in siteIdList)
            {
                var listNodes = new List<IDataTreeNode>();
                // expand=columns returns each list with its column definitions, which
                // ParseListSchema needs; all pages are gathered before any parsing.
                var error = ExecuteGraphRequest(SitesEndpointUrl + siteId + "/lists?expand=columns", token,
                    ExecutionContext,
                    response =>
                    {
                        IDataTreeNode body = new JsonNode(response.Body);
                        // When the indexer yields null, the null-conditional gives a null next
                        // link, which ends paging.
                        var nextLink = body[NextLinkKey]?.CastToString();

                        // A missing or non-list value property adds no nodes instead of throwing.
                        var nextListNodes = (body["value"] as JsonListNode)?.Children().ToList()
                            ?? new List<IDataTreeNode>();
                        listNodes.AddRange(nextListNodes);
                        return nextLink;
                    },
                    (_, graphError) => DataAdapterMethodError.CreateUnknownExternalError(Localization.Format(Resources.SchemaRetrievalFailed, this.adapter.SharepointSites.First(siteInfo => siteInfo.Id == siteId).FormattedDisplayString)), CancellationToken.None);

                // The error handler ignores the Graph details and names the site by its formatted
                // display string; the error is thrown, so one failing site stops discovery for
                // every site.
                if (error != null)
                {
                    throw new DataAdapterMethodException(error);
                }

                var listsWithColumns = listNodes;

                foreach (var listWithColumns in listsWithColumns)
                {
                    // The template name comes from the template property inside each list node's
                    // list object, and it is compared against SharepointListTypes.
                    var listTemplateName = listWithColumns["list"]["template"].CastToString();

                    if (!SharepointListTypes.Contains(listTemplateName))
                    {
                        continue;
                    }

                    // Schema parsing receives the connection token and the site ID along with the
                    // list node.
                    var treeSchema = parser.ParseListSchema(listWithColumns, this.token, siteId);

                    var listWithColumnsId = listWithColumns["id"].CastToString();
                    // The stored endpoint is the list's items with fields expanded; its path puts
                    // the site ID at Segments[3], which ExecuteQueryImpl reads back.
                    var url = new Uri(SitesEndpointUrl + siteId + "/lists/" + listWithColumnsId + "/items?expand=fields");
                    var listDisplayName = listWithColumns["displayName"].CastToString();
                    // The key is the list's display name, while the specification takes its name
                    // from the tree schema.
                    webServices[listDisplayName] = new WebServiceSpecification(treeSchema.Name, url,
                        treeSchema.ToImmutable(), emptyParameterDictionary);
                }
            }

            return webServices;
        }

        /// <summary>
        /// Resolves the requested tables against the cached list schemas; on error tableSchemas is
        /// null.
        /// </summary>
        protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            var schemas = new List<DataTableSchema>();
            var result = CancellationHelper.Execute(cancellationToken, () => GetTableSchemasCoreImpl(tables.ToList(), out schemas));

            if (result != null)
            {
                tableSchemas = null;
                return result;
            }

            tableSchemas = schemas.AsReadOnly();
            return null;
        }

        private DataAdapterMethodError GetTableSchemasCoreImpl(IReadOnlyList<TableIdentifier> selectedTables, out List<DataTableSchema> schemas)
        {
            var webServices = this.ExecutionContext.GetService<ExecutionContextScopedCache>().Get(WebServicesCacheKey, this.GetListWebServices);
            var tableSchemas = webServices.Values.SelectMany(service => service.TreeSchema.ToMutable().GetTableSchemas(false, true)).ToList();

            // Each requested table must match exactly one schema by group and name; none or
            // several make Single throw InvalidOperationException. The output follows the order of
            // the requested tables.
            schemas = selectedTables.Select(table => tableSchemas.Single(tableSchema => tableSchema.Group == table.DisplayGroup && tableSchema.Name == table.Name)).ToList();

            return null;
        }

        /// <summary>
        /// Takes the base prompt definitions and removes the Mark and Unmark prompt types from
        /// each, keeping the other types and the order; a base error is returned unchanged.
        /// </summary>
        protected override DataAdapterMethodError GetPromptDefinitionsCore(CancellationToken cancellationToken, AdapterDataSchema schema, out IReadOnlyList<PromptDefinition> promptDefinitions)
        {
            var promptDefinitionListMutated = new List<PromptDefinition>();

            DataAdapterMethodError result = base.GetPromptDefinitionsCore(cancellationToken, schema, out promptDefinitions);

            if (result != null)
            {
                return result;
            }

            foreach (var promptDefinition in promptDefinitions)
            {
                var mutablePromptDefinition = promptDefinition.AsMutable();
                mutablePromptDefinition.PromptTypes.Remove(PromptType.Mark);
                mutablePromptDefinition.PromptTypes.Remove(PromptType.Unmark);
                promptDefinitionListMutated.Add(mutablePromptDefinition.AsImmutable());
            }

            promptDefinitions = promptDefinitionListMutated;

            return null;
        }

        /// <summary>
        /// Collects the relations of each requested table from its list's tree schema; on error
        /// relations is null.
        /// </summary>
        protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive, out IReadOnlyList<DataRelationSchema> relations)
        {
            Logger.Debug("Fetching table relations.");

            var builder = new List<DataRelationSchema>();
            var result = CancellationHelper.Execute(cancellationToken, () => GetTableRelationsCoreImpl(tables.ToList(), builder));

            if (result != null)
            {
                relations = null;
                return result;
            }

            relations = builder;
            return null;
        }

        private DataAdapterMethodError GetTableRelationsCoreImpl(List<TableIdentifier> selectedTables, List<DataRelationSchema> builder)
        {
            var webServices = this.ExecutionContext.GetService<ExecutionContextScopedCache>().Get(WebServicesCacheKey, this.GetListWebServices);

            foreach (var selectedTable in selectedTables)
            {
                // DisplayGroup is used as the key into the list map, so it must equal one of its
                // display-name keys, otherwise KeyNotFoundException is thrown.
                var tableRelations = webServices[selectedTable.DisplayGroup].TreeSchema.ToMutable().GetRelations(selectedTable, false);

                builder.AddRange(tableRelations);
            }

            return null;
        }

        /// <summary>
        /// Runs GetAdapterSchemaInfoCoreImpl through CancellationHelper and returns the list-based
        /// schema info, or null info together with the error.
        /// </summary>
        protected override DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken,
            DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
        {
            SharepointAdapterSchemaInfo info = null;
            DataAdapterMethodError result = CancellationHelper.Execute(cancellationToken, () => GetAdapterSchemaInfoCoreImpl(out info));

            if (result != null)
            {
                adapterSchemaInfo = null;
                return result;
            }

            adapterSchemaInfo = info;
            return null;
        }

        /// <summary>
        /// Returns rows as name-to-text dictionaries together with any error; rows from pages read
        /// before an error are still in the list.
        /// </summary>
        private (List<IDictionary<string, string>>, DataAdapterMethodError) GetTableContentImpl(string tableName, WebServiceSpecification applicationService,
            IEnumerable<string> joinTableNames, string url, CancellationToken cancellationToken)
        {
            Logger.DebugFormat("Getting content for table '{0}'", tableName);

            var result = new List<IDictionary<string, string>>();
            var treeSchema = applicationService.TreeSchema.ToMutable();
            // The primary and joined table names must each match a table's FullyQualifiedName in
            // the tree schema; otherwise First throws InvalidOperationException.
            var primaryListNode = treeSchema.Tables.First(t => t.FullyQualifiedName == tableName);
            var joinListNodes = joinTableNames.Select(n => treeSchema.Tables.First(t => t.FullyQualifiedName == n)).ToArray();
            // Passing null as the error handler makes ExecuteGraphRequest report non-OK responses
            // with its generic error.
            var error = ExecuteGraphRequest(url, this.token, ExecutionContext, response =>
                {
                    IDataTreeNode jsonRow = new JsonNode(response.Body);
                    var nextLink = jsonRow[NextLinkKey]?.CastToString();
                   
                    // Each page is read separately against the same primary and joined list nodes,
                    // and its rows are appended in page order.
                    var resultObject = TreeDataReader.Read(primaryListNode, joinListNodes, jsonRow);
                    result.AddRange(resultObject);
                    
                    return nextLink;
                },
                null, cancellationToken);

            return (result, error);
        }
    }
}
