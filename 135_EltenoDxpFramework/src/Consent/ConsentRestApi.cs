/*
 * Stores consent decisions through HTTP calls to a relative REST path, one item id per call,
 * URL-encoded into the query string. Each operation builds a URI and hands it to a delegate that
 * performs the request. The default delegate is TryPerformHttpCall, which wraps a retrying HTTP
 * client and turns the response into a success flag and an optional JSON bundle. Fetches use GET;
 * adds and removals use PUT.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Elteno.Dxp.Internal;
using log4net;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.Consent
{
    internal class ConsentRestApi : IConsentStorage
    {
        /// <summary>
        /// Signature of the routine that performs a request; result receives the response's data
        /// bundle when there is one.
        /// </summary>
        public delegate bool TryPerformHttpCallDelegate(Uri uri, RequestMethod method, string payload, string contentType, string acceptHeader, out JsonBundle result);

        /// <summary>
        /// Lets another request routine replace the default one.
        /// </summary>
        public ConsentRestApi(TryPerformHttpCallDelegate performHttpCallDelegate)
        {
            performHttpCall = performHttpCallDelegate;
        }

        public ConsentRestApi()
            : this(CreateDelegate())
        {
        }

        public bool FetchConsents(string libraryId, out IEnumerable<ConsentDecision> consentDecisions)
        {
            // The output starts empty, so a failed or empty response still yields a usable
            // sequence.
            consentDecisions = Enumerable.Empty<ConsentDecision>();
            string encodedLibraryId = System.Web.HttpUtility.UrlEncode(libraryId);
            Uri uri = new Uri($"{ConsentsUri}?itemId={encodedLibraryId}", UriKind.Relative);
            // The method returns true either way. A failed call leaves the empty sequence, so the
            // manager sees no consents instead of an error.
            if (performHttpCall(uri, RequestMethod.Get, null, null, @"application/json", out JsonBundle result))
            {
                IEnumerable<JsonBundle> consentDecisionsBundles = result.GetBundles(@"consentEntities");
                if (consentDecisionsBundles == null)
                {
                    Log.Debug($"URI '{uri}' responded without a consentEntities key.");
                    return true; // No consent decisions in CodeTrust doesn't have to be an error
                }

                List<ConsentDecision> newDecisions = new List<ConsentDecision>();
                consentDecisions = newDecisions;
                foreach (JsonBundle consentDecisionBundle in consentDecisionsBundles)
                {
                    // Each entity holds a decision as a JSON string that is parsed separately.
                    // Entries that are missing or fail to parse are logged and skipped, and the
                    // rest are kept.
                    if (consentDecisionBundle.TryGet(@"entity", out string consentDecisionJson) &&
                        ConsentDecision.TryFromJson(consentDecisionJson, out ConsentDecision consentDecision))
                    {
                        newDecisions.Add(consentDecision);
                    }
                    else
                    {
                        Log.Error($@"Failed to parse JSON from ZALVINIA to ConsentDecision. JSON: '{consentDecisionJson}'");
                    }
                }
            }
            return true; // This is to alleviate errors reported to the user in the ConsentManager
        }

        public bool PushConsent(string libraryId, ConsentDecision consentId)
        {
            // A single decision goes through the batch endpoint as a one-element array.
            return PushConsents(libraryId, new[] { consentId });
        }

        public bool PushConsents(string libraryId, IEnumerable<ConsentDecision> consentDecisions)
        {
            string encodedLibraryId = System.Web.HttpUtility.UrlEncode(libraryId);
            Uri uri = new Uri($"{AddUri}?itemId={encodedLibraryId}", UriKind.Relative);
            // The body has the form {"consentEntities":[{"entity":"..."}]} and is sent as UTF-8
            // JSON.
            return performHttpCall(uri, RequestMethod.Put, CreatePayload(consentDecisions.ToArray()), JsonContentType, null, out _);
        }

        public bool PushRevokeAllConsents(string libraryId)
        {
            string encodedLibraryId = System.Web.HttpUtility.UrlEncode(libraryId);
            Uri uri = new Uri($"{RemoveAllUri}?itemId={encodedLibraryId}", UriKind.Relative);
            // No payload or content type is given, so the request is sent without a body.
            return performHttpCall(uri, RequestMethod.Put, null, null, null, out _);
        }

        public bool PushRevokeConsent(string libraryId, ConsentDecision consentId)
        {
            string encodedLibraryId = System.Web.HttpUtility.UrlEncode(libraryId);
            Uri uri = new Uri($"{RemoveUri}?itemId={encodedLibraryId}", UriKind.Relative);
            // The removal body is the decision's JSON sent as plain text, not wrapped like the add
            // payload.
            return performHttpCall(uri, RequestMethod.Put, consentId.ToJson(), TextContentType, null, out _);
        }

        private const string BaseUri = @"/elteno/rest/codetrust";
        internal const string AddUri = BaseUri + @"/v3/consent/add";
        internal const string ConsentsUri = BaseUri + @"/v3/query/consent";
        internal const string JsonContentType = @"application/json;charset=UTF-8";
        internal const string RemoveAllUri = BaseUri + @"/v3/item/consent/remove";
        internal const string RemoveUri = BaseUri + @"/v3/consent/remove";
        internal const string TextContentType = @"text/plain";
        private readonly TryPerformHttpCallDelegate performHttpCall;

        private static readonly ILog Log = LogManager.GetLogger(typeof(ConsentRestApi));
        
        internal static bool TryPerformHttpCall(Uri uri, RequestMethod method, string payload, string contentType, string acceptHeader, out JsonBundle result)
        {
            // Retries are allowed to duplicate a request only for GET. result stays null unless
            // the request returns.
            result = null;
            try
            {
                (bool success, JsonBundle json) = EltenoHttpClient.ExecuteRequestOnAnyEltenoServerWithRetry<(bool, JsonBundle)>(
                    uri,
                    EltenoPrincipal.CurrentNotNull,
                    new RetryOptions() { AllowRetryToCauseDuplicateRequests = method == RequestMethod.Get },
                    new RequestOptions() { Method = method },
                    request =>
                    {
                        // Without an explicit accept header, any response type is accepted.
                        request.Accept = string.IsNullOrEmpty(acceptHeader) ? @"*/*" : acceptHeader;

                        // A body is set only for a PUT that has both a content type and a payload,
                        // so the revoke-all call sends none.
                        if (method == RequestMethod.Put && !string.IsNullOrEmpty(contentType) && !string.IsNullOrEmpty(payload))
                        {
                            request.ContentType = contentType;
                            request.SetBody(payload);
                        }
                    },
                    response =>
                    {
                        // For a JSON response, success means the body has a data key, whose bundle
                        // becomes the result; a missing body stream counts as failure.
                        if (response.ContentType != null && response.ContentType.ContainsOrdinal(@"application/json"))
                        {
                            using (Stream stream = response.GetBodyAsStream())
                            {
                                if (stream == null)
                                {
                                    return (false, null);
                                }

                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    return (JsonBundle.Deserialize(reader).TryGet(@"data", out JsonBundle data), data);
                                }
                            }
                        }

                        // Any other response succeeds only on HTTP 200 and carries no bundle.
                        return (response.StatusCode == HttpStatusCode.OK, null);
                    });
                result = json;
                return success;
            }
            catch (Exception exception)
            {
                // Exceptions from the request are logged and reported as false instead of being
                // thrown.
                Log.Error($"ZALVINIA HTTP call to URI '{uri}' failed.", exception);
            }

            return false;
        }

        private static TryPerformHttpCallDelegate CreateDelegate()
        {
            return TryPerformHttpCall;
        }

        private static string CreatePayload(params ConsentDecision[] decisions)
        {
            // Each decision becomes its own entity object that holds the decision's JSON string.
            JsonBundle payloadBundle = new JsonBundle
            {
                [@"consentEntities"] = decisions.Select(cd => new JsonBundle { [@"entity"] = cd.ToJson() }).ToArray()
            };

            return payloadBundle.ToJson();
        }
    }
}
