/*
 * Looks up geocoding endpoints in a map-service description and calls them: a GET autocomplete
 * search that turns free text into place results, and a JSON POST that classifies table columns as
 * geographic. Both public methods first call GetGeocoderInfo, which loads the description's
 * "coder" section and keeps it in two static fields keyed by URL, so repeated calls with the same
 * URL reuse it and a call with another URL replaces it. Requests go through two
 * DeserializeFromJsonUrl overloads that turn an invalid URL, a non-OK status, a missing body, a
 * WebException or a SerializationException into default, so callers see null.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;

using log4net;

using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Util {
    using System;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text.RegularExpressions;

    using log4net;

    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Services.Http;

    using StringExtensions = Elteno.Dxp.Shared.StringExtensions;

    [DoNotUseOutsideAssembly]
    internal static class GeocodingServiceJsonRest {
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(GeocodingServiceJsonRest));
        /// <summary>
        /// Cached "coder" section for the URL in mapServiceUrl; while it is null, the next call
        /// reloads even for the same URL.
        /// </summary>
        private static GeocodingServiceInfo geocodingServiceInfo;
        private static string mapServiceUrl;

        //Classifies:'Column'
        internal static ColumnClassificationResult[] ClassifyGeographicAwareColumns(
            System.Collections.Generic.IEnumerable<ColumnClassificationRequest> requestPayload,
            string mapServiceUrl) {
            // The parameter hides the static field of the same name here; an empty or null value
            // falls back to the default tile-layer URL inside GetGeocoderInfo.
            geocodingServiceInfo = GetGeocoderInfo(mapServiceUrl);
            // Classification needs a service entry of type "geds"; an empty service list also
            // returns null, because All is true when there are no elements.
            if (geocodingServiceInfo == null || geocodingServiceInfo.Services.All(s => s.Type != "geds")) {
                return null;
            }

            // The geds href is used as the POST target as it is, with no placeholder replacement,
            // and the payload is sent as a JSON array of column/values objects.
            var result = DeserializeFromJsonUrl<ColumnClassificationResult[], System.Collections.Generic.IEnumerable<ColumnClassificationRequest>>(
                geocodingServiceInfo.Services.First(s => s.Type == "geds").UrlTemplate,
                requestPayload);

            if (result == null) {
                return null;
            }

            // Entries without a "geocoding" member deserialize with a null
            // ColumnClassificationInfo and are dropped, so the array holds only classified columns
            // and may be empty.
            return result.Where(entry => entry.ColumnClassificationInfo != null).ToArray();
        }

        /// <summary>
        /// Returns null when no service info or no autocomplete entry is available, and an empty
        /// array when nothing is left after cleaning, so callers can tell an unavailable service
        /// from an empty query. searchText must not be null, because Regex.Replace throws on null
        /// input.
        /// </summary>
        internal static GeocodingServiceResult[] GeocodeSearchText(string searchText, string serviceUrl = "") {
            geocodingServiceInfo = GetGeocoderInfo(serviceUrl);

            if (geocodingServiceInfo == null) {
                return null;
            }

            //Replace pattern -> $#`~!@#$%^&*()_+-=[]|{}?<>
            var cleanedSearchText =
                Regex.Replace(
                    searchText,
                    "[$#`~!@#$%^&*()_+\\-=[\\]|{}?<>]", " ").Trim();

            // Example: "(Paris)" becomes " Paris " and is then trimmed to "Paris"; "???" becomes
            // three spaces, trims to empty, and no request is made.
            if (cleanedSearchText.Length == 0) {
                return Array.Empty<GeocodingServiceResult>();
            }

            // A service list without an "autocomplete" entry yields null, like a null service info.
            var service = geocodingServiceInfo.Services.FirstOrDefault(s => s.Type == "autocomplete");
            if (service == null) {
                return null;
            }
            Logger.Debug($"Searching geocoder for '{cleanedSearchText}' from '{service.UrlTemplate}'");
            // The autocomplete href is a template: "{q}" receives the cleaned text and "{x}"
            // receives the literal "10".
            var result = StringExtensions.ReplaceOrdinal(StringExtensions.ReplaceOrdinal(service.UrlTemplate, "{q}", cleanedSearchText), "{x}", "10");

            return DeserializeFromJsonUrl<GeocodingServiceResult[]>(result);
        }

        private static GeocodingServiceInfo GetGeocoderInfo(string serviceUrl) {
            var actualServiceUrl = String.IsNullOrEmpty(serviceUrl)
                ? MapChartPreferences.StandardTileLayerDefaultHttpsServiceUrl
                : serviceUrl;

            // A cache hit needs both a matching URL and non-null info, so a URL whose last load
            // failed is fetched again on every call.
            if (actualServiceUrl == mapServiceUrl && geocodingServiceInfo != null) {
                return geocodingServiceInfo;
            }
            mapServiceUrl = actualServiceUrl;

            Logger.Debug($"Retrieving geocoder information from '{actualServiceUrl}'");
            // On failure null is returned, so no service info from a previously used URL is kept.
            geocodingServiceInfo = null;
            // Because "coder" is a required member, a description without it fails deserialization
            // and leaves geocodingServiceInfo null.
            var mapServices = DeserializeFromJsonUrl<MapServices>(actualServiceUrl);
            if (mapServices != null) {
                geocodingServiceInfo = mapServices.GeocodingServiceInfo;
            }
            return geocodingServiceInfo;
        }

        /// <summary>
        /// Sends a GET without retry and with a 15-second timeout, then deserializes the JSON body
        /// as T. Only WebException and SerializationException are caught; any other exception
        /// reaches the caller.
        /// </summary>
        private static T DeserializeFromJsonUrl<T>(string url) {
            Uri validUri;
          
            if (!Uri.TryCreate(url, UriKind.Absolute, out validUri)) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug("Invalid URI: " + url);
                }

                return default(T);
            }

            try {
                using (var response = EltenoRequest.ExecuteNonEltenoServerRequestWithoutRetry(TimeSpan.FromSeconds(15), validUri)) {
                    // The status is checked before anything is read, so an error body is never
                    // parsed.
                    if (response.StatusCode != HttpStatusCode.OK) {
                        return default(T);
                    }

                    using (var jsonDataStream = response.GetResponseStream()) {
                        if (jsonDataStream == null) {
                            return default(T);
                        }

                        var serializer = new DataContractJsonSerializer(typeof(T));
                        using (var stream = new BomSkippingStream(jsonDataStream)) {
                            // A required member missing from the JSON makes ReadObject throw
                            // SerializationException, which the handler below turns into default.
                            return (T)serializer.ReadObject(stream);
                        }
                    }
                }
            } catch (WebException webException) {
                Logger.Info("Could not create request to " + url, webException);

                return default(T);
            } catch (SerializationException serializationException) {
                Logger.Info("Could not read response from " + url, serializationException);

                return default(T);
            }
        }

        /// <summary>
        /// POST form of the GET overload: the body is postData serialized with
        /// DataContractJsonSerializer for TRequest, the timeout is 60 seconds, and the response is
        /// handled the same way.
        /// </summary>
        private static TResponse DeserializeFromJsonUrl<TResponse, TRequest>(string url, TRequest postData) {
            Uri validUri;

            if (!Uri.TryCreate(url, UriKind.Absolute, out validUri)) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug("Invalid URI: " + url);
                }

                return default(TResponse);
            }

            try {
                using (var response = EltenoRequest.ExecuteNonEltenoServerRequestWithoutRetry(TimeSpan.FromSeconds(60), validUri, request => {
                    request.Method = "POST";
                    request.ContentType = "application/json";

                    // The body is written inside the request-configuration callback, after Method
                    // and ContentType are set.
                    new DataContractJsonSerializer(typeof(TRequest)).WriteObject(request.GetRequestStream(), postData);
                })) {
                    if (response.StatusCode != HttpStatusCode.OK) {
                        return default(TResponse);
                    }

                    using (var jsonDataStream = response.GetResponseStream()) {
                        if (jsonDataStream == null) {
                            return default(TResponse);
                        }

                        var serializer = new DataContractJsonSerializer(typeof(TResponse));
                        using (var stream = new BomSkippingStream(jsonDataStream)) {
                            return (TResponse)serializer.ReadObject(stream);
                        }
                    }
                }
            } catch (WebException webException) {
                Logger.Info("Could not create request to " + url, webException);

                return default(TResponse);
            } catch (SerializationException serializationException) {
                Logger.Info("Could not read response from " + url, serializationException);

                return default(TResponse);
            }
        }
    }

    /// <summary>
    /// One column sent for classification, serialized as an object with "column" and "values"
    /// members.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [DataContract]
    internal class ColumnClassificationRequest {
        [DataMember(Name = "column", IsRequired = true)]
        public string Column { get; set; }

        [DataMember(Name = "values", IsRequired = true)]
        public string[] Values { get; set; }
    }

    [DoNotUseOutsideAssembly]
    [DataContract]
    internal class ColumnClassificationResult {
        [DataMember(Name = "column", IsRequired = true)]
        public string Column { get; set; }

        /// <summary>
        /// Optional, unlike the other members; when it is absent, ClassifyGeographicAwareColumns
        /// filters the entry out.
        /// </summary>
        [DataMember(Name = "geocoding")]
        public ColumnClassificationInfo ColumnClassificationInfo { get; set; }
    }

    /// <summary>
    /// All four members are required, so a single missing one fails the whole response and the
    /// caller gets null.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [DataContract]
    internal class ColumnClassificationInfo {
        [DataMember(Name = "hierarchy", IsRequired = true)]
        public string Hierarchy { get; set; }

        [DataMember(Name = "type", IsRequired = true)]
        public string Type { get; set; }

        [DataMember(Name = "priority", IsRequired = true)]
        public double Priority { get; set; }

        [DataMember(Name = "representation", IsRequired = true)]
        public string Representation { get; set; }
    }

    /// <summary>
    /// One autocomplete hit; City, State, Country, Feature and Location are required, while
    /// BoundingBox is optional and stays null when absent.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [DataContract]
    internal class GeocodingServiceResult {
        [DataMember(Name = "BoundingBox")]
        public BoundingBox BoundingBox { get; set; }

        [DataMember(Name = "City", IsRequired = true)]
        public string City { get; set; }

        [DataMember(Name = "State", IsRequired = true)]
        public string State { get; set; }

        [DataMember(Name = "Country", IsRequired = true)]
        public string Country { get; set; }

        [DataMember(Name = "Feature", IsRequired = true)]
        public Feature Feature { get; set; }

        [DataMember(Name = "Location", IsRequired = true)]
        public Location Location { get; set; }
    }

    [DoNotUseOutsideAssembly]
    [DataContract]
    internal class Feature {
        [DataMember(Name = "Name", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Optional; an absent OrderLevel deserializes as 0.
        /// </summary>
        [DataMember(Name = "OrderLevel")]
        public int OrderLevel { get; set; }

        [DataMember(Name = "Suggestion", IsRequired = true)]
        public string Suggestion { get; set; }
    }

    [DoNotUseOutsideAssembly]
    [DataContract]
    internal class BoundingBox {
        [DataMember(Name = "NorthEast", IsRequired = true)]
        public Location NorthEast { get; set; }

        [DataMember(Name = "SouthWest", IsRequired = true)]
        public Location SouthWest { get; set; }
    }

    [DoNotUseOutsideAssembly]
    [DataContract]
    internal class Location {
        [DataMember(Name = "Latitude", IsRequired = true)]
        public double Latitude { get; set; }

        [DataMember(Name = "Longitude", IsRequired = true)]
        public double Longitude { get; set; }
    }

    /// <summary>
    /// Root of the service description; only its "coder" member is read, and the serializer ignores
    /// any other JSON members.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [DataContract]
    internal class MapServices {
        [DataMember(Name = "coder", IsRequired = true)]
        public GeocodingServiceInfo GeocodingServiceInfo { get; set; }
    }

    [DoNotUseOutsideAssembly]
    [DataContract]
    internal class GeocodingServiceInfo {
        [DataMember(Name = "services", IsRequired = true)]
        public GeocodingServices[] Services { get; set; }
    }

    /// <summary>
    /// One entry of the services list; href holds a URL template for "autocomplete" and the POST
    /// target for "geds".
    /// </summary>
    [DoNotUseOutsideAssembly]
    [DataContract]
    internal class GeocodingServices {
        [DataMember(Name = "type", IsRequired = true)]
        public string Type { get; set; }

        [DataMember(Name = "href", IsRequired = true)]
        public string UrlTemplate { get; set; }
    }
}
