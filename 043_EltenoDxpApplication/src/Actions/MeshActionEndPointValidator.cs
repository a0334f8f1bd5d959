/*
 * Validates stored Mesh action endpoints and turns them into outgoing HTTP requests.
 * TryBuildRequest first calls TryBuildUri, which rejects missing required arguments and unsafe
 * path values before it assembles the path and query. TryBuildRequest then adds the header
 * arguments, the HTTP method and an optional JSON body. ValidateService compares a stored endpoint
 * with the published service description fetched from the mesh server. Each fetched description,
 * or fetch failure, is kept in a static cache keyed by service id and organization and shared
 * across threads.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services.Http;


namespace Elteno.Dxp.Application.Actions {
	internal static class MeshActionEndPointValidator {
		/// <summary>
		/// Service lookup prefix placed after the mesh server URL; the cache key (service id plus
		/// "?org=" and the organization) follows it to form the lookup URL.
		/// </summary>
		private const string MeshService = "/synergy/gsbc-services/v2/";
		private const string ExtercomPath = "extercom";
		/// <summary>
		/// Age in seconds after which a cached lookup result counts as stale in ValidateService: a
		/// failure younger than this is not retried, while an older entry is dropped and fetched
		/// again.
		/// </summary>
		private const int RetryTimeoutSeconds = 60;

		/// <summary>
		/// Returns false with a null request when the URI cannot be built, or when the endpoint
		/// declares formData parameters but no body parameters. On success the request carries the
		/// header arguments, the upper-cased method and, if body parameters exist, a UTF-8 JSON
		/// body built from the matching arguments.
		/// </summary>
		public static bool TryBuildRequest(MeshActionEndPoint endPoint, ActionArguments arguments, out HttpWebRequest request) {
			string baseUrl   = endPoint.BaseUrl;
			string basePath  = endPoint.BasePath;
			string path      = endPoint.Path;
			string title     = endPoint.Title;
			MeshActionEndPoint.Parameter[] parameters = endPoint.Parameters;
			string method    = endPoint.Method;
			Uri uri;
			if (!TryBuildUri(baseUrl, basePath, path, title, parameters, arguments, out uri)) {
				request = null;
				return false;
			}
			request = EltenoRequest.CreateWithProxyAndDefaultWindowsCredentialsIfAllowed(uri);
			// Only header parameters that have an argument are copied; a missing one is skipped
			// rather than failing the request.
			foreach (var headerParam in parameters.Where(p => p.In.EqualsOrdinal("header"))) {
				ActionArgument headerArg = arguments[headerParam.Name];
				if (headerArg != null)
					request.Headers[headerParam.Name] = headerArg.StringValue;
			}
			if (log.IsDebugEnabled) {
				var headers = request.Headers;
				log.DebugFormat("Executing mesh action '{0}'. Url: '{1}', Headers: '{2}'.", title, uri, string.Join(", ", headers.AllKeys.Select(k => k + "=" + headers[k])));
			}
			
			// Invariant culture keeps the verb stable under any locale, e.g. "post" becomes
			// "POST".
			request.Method = method.ToUpper(CultureInfo.InvariantCulture);
			var bodyParams = parameters.Where(p => p.In.EqualsOrdinal("body")).ToArray();
			var formDataParams = parameters.Where(p => p.In.EqualsOrdinal("formData")).ToArray();
			// Body parameters take precedence: if both body and formData parameters are declared,
			// the formData ones are ignored and the request still succeeds.
			if (bodyParams.Any()) {
				JsonBundle bundle = new JsonBundle();
				// Each argument whose name matches a body parameter adds itself to one shared JSON
				// object, so two body parameters become two members of the same object.
				arguments.Where(a => bodyParams.Any(bp => bp.Name.EqualsOrdinal(a.Name))).ForEach(a => a.AddToBundle(bundle));
				request.ContentType = "application/json; charset=utf-8";
				endPoint.AddBodyToRequest(request, bundle.ToJson(), Encoding.UTF8);
			} else if (formDataParams.Any()) {
				// Add support for formData only if needed due to potentially more complicated logic for handling forms.
				log.ErrorFormat("Unexpected invokation of external action {0} with unsupported for data parameters: {1}.", title, string.Join(", ", formDataParams.Select(p => p.Name)));
				request = null;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the URI in three steps. It refuses when any required, non-hidden parameter lacks
		/// an argument with a value, then substitutes each path parameter into its "{name}"
		/// placeholder, then joins the query parameters that have values. The path is ExtercomPath
		/// + basePath + path, set on a builder seeded from baseUrl, so any path already in baseUrl
		/// is replaced.
		/// </summary>
		public static bool TryBuildUri(string baseUrl, string basePath, string path, string title, MeshActionEndPoint.Parameter[] parameters, ActionArguments arguments, out Uri uri) {
			var builder = new UriBuilder(baseUrl);
			// Only arguments that have a value count as available, for both the required check and
			// the query string.
			var namesOfAvailableArguments = arguments.Where(a => a.HasValue).Select(a => a.Name).ToHashSet();
			var requiredParameters = parameters.Where(p => p.Required && !p.Hidden && !namesOfAvailableArguments.Contains(p.Name)).ToArray();
			if (requiredParameters.Any()) {
				log.ErrorFormat("Mesh action {0} is missing required parameters: {1}.", title, string.Join(", ", requiredParameters.Select(p => p.Name)));
				uri = null;
				return false;
			}
			// Each value is checked after URL-decoding, so an encoded "%2F" or "%2E%2E" is caught
			// just like "/" or "..". Only an exact ".." is refused, so "a..b" passes. The raw
			// value is then path-encoded before it replaces its placeholder.
			foreach (var pathParam in parameters.Where(p => p.In.EqualsOrdinal("path"))) {
				string val = arguments[pathParam.Name].StringValue;
				string decoded = HttpUtility.UrlDecode(val);
				if (decoded.EqualsOrdinal("..") || decoded.ContainsOrdinal("/") || decoded.ContainsOrdinal("\\") || decoded.ContainsOrdinal("?") || decoded.ContainsOrdinal("#")) {
					log.ErrorFormat("Mesh action {0} contains invalid path argument value '{1}'.", title, val);
					uri = null;
					return false;
				}
				path = path.Replace("{" + pathParam.Name + "}", HttpUtility.UrlPathEncode(val));
			}
			builder.Path  = ExtercomPath + basePath + path;
			// Query parameters without an available argument are left out. Both name and value are
			// form-encoded, e.g. name "q" with value "a b" gives "q=a+b".
			builder.Query = string.Join("&", parameters.Where(p => p.In.EqualsOrdinal("query") && namesOfAvailableArguments.Contains(p.Name)).Select(p => HttpUtility.UrlEncode(p.Name) + "=" + HttpUtility.UrlEncode(arguments[p.Name].StringValue)));
			uri = builder.Uri;
			return true;
		}
		private static readonly ConcurrentDictionary<string, Tuple<DateTime, JsonBundle>> serviceCache = new ConcurrentDictionary<string, Tuple<DateTime, JsonBundle>>();
		private static readonly ILog log = LogManager.GetLogger(typeof(MeshActionEndPointValidator));

		/// <summary>
		/// Returns true only when the published service's baseUrl and path equal the stored BaseUrl
		/// and BasePath, and its apiSpec paths contain the stored Path. The organization comes from
		/// Gsbc, or else from the third segment of BasePath. For example, "/x/acme/api" splits into
		/// "", "x", "acme" and "api", which yields "acme".
		/// </summary>
		public static bool ValidateService(MeshActionEndPoint endPoint, string meshServerUrl, string bearerToken) {
			var org = endPoint.Gsbc ?? endPoint.BasePath.Split('/').Skip(2).FirstOrDefault();
			if (string.IsNullOrEmpty(org)) {
				log.Error("Unable to verify Mesh service endpoint " + endPoint.ServiceId + ". The base path '" + endPoint.BasePath + "' does not contain the organization.");
				return false;
			}
			string key = endPoint.ServiceId + "?org=" + org;
			DateTime timeLimit = DateTime.Now.AddSeconds(-RetryTimeoutSeconds);
			// Runs at most two passes, so a stale or failed cache entry can be dropped and fetched
			// once more before the method gives up.
			for (int i = 2; i-- > 0; ) {
				// The server is contacted only on a cache miss. A failed fetch is cached too, as a
				// null bundle with its time, so later calls within the timeout reuse that failure.
				var (updated, bundle) = serviceCache.GetOrAdd(key,
					key => {
						try {
							var request = EltenoRequest.CreateWithProxyAndDefaultWindowsCredentialsIfAllowed(new Uri(meshServerUrl + MeshService + key));
							request.Method = "GET";
							request.Headers.Add("Authorization", "Bearer " + bearerToken);
							using (var response = (HttpWebResponse)request.GetResponse()) {
								// Falls back to UTF-8 when the response names no character set.
								var encoding = Encoding.GetEncoding(string.IsNullOrEmpty(response.CharacterSet) ? "utf-8" : response.CharacterSet);
								using (var sr = new StreamReader(response.GetResponseStream(), encoding)) {
									return Tuple.Create(DateTime.Now, JsonBundle.Deserialize(sr));
								}
							}
						} catch (Exception e) {
							log.Error("Failed to fetch details for external Mesh service " + key + ".", e);
							return Tuple.Create(DateTime.Now, (JsonBundle)null);
						}
					});
				JsonBundle service = bundle;
				// A failure newer than timeLimit ends the loop with false; an older one is removed
				// so the next pass fetches again.
				if (service == null) {
					if (timeLimit < updated)
						break;
					serviceCache.TryRemove(key, out _);
					continue;
				}	
				bool baseUrlIsCorrect = service.GetString("baseUrl",  null).EqualsOrdinal(endPoint.BaseUrl);
				bool basePathIsCorrect = service.GetString("path", null).EqualsOrdinal(endPoint.BasePath);
				bool pathIsCorrect = service.GetBundle("apiSpec")?.GetBundle("paths")?.ContainsKey(endPoint.Path) == true;
				if (baseUrlIsCorrect && basePathIsCorrect && pathIsCorrect)
					return true;
				// A baseUrl mismatch is logged at fatal level and rejected at once, whatever the
				// age of the cached entry, without fetching again.
				if (!baseUrlIsCorrect) { // Potentially an SSRF attack
					log.FatalFormat("Potential SSRF attack detected in Cloud Action. Mesh service endpoint '{0}' has a baseUrl mismatch, stored '{1}' vs '{2}' in published service. Full stored endpoint: {3}.", endPoint.Title, endPoint.BaseUrl, service.GetString("baseUrl",  null), endPoint.ToBundle(null).ToJson());
					return false;
				}
				// On a base path or path mismatch, a stale entry is removed and fetched again on
				// the next pass, so a changed published service is picked up.
				if (timeLimit > updated) {
					serviceCache.TryRemove(key, out _);
					continue;
				}
				// With a fresh entry the mismatches are only logged and the loop moves on; once
				// both passes are used, the method returns false.
				if (!basePathIsCorrect)
					log.ErrorFormat("Base path mismatch in stored Mesh service endpoint '{0}'. Stored base path '{1}' is now '{2}' is the published service.", endPoint.Title, endPoint.BasePath, service.GetString("path", null));
				if(!pathIsCorrect)
					log.ErrorFormat("Path missing in stored Mesh service endpoint '{0}'. Path '{1}' is missing in the published service.", endPoint.Title, endPoint.Path);
			}
			return false;
		}
	}
}
