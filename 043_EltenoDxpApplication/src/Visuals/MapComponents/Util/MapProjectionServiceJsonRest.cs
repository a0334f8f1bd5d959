/*
 * Converts projection WKT text into a CRS code or proj4 definition by POSTing it as plain text to
 * the "prj2epsg" endpoint listed under the "elteno" section of a map-service description. Each
 * instance caches that section together with its URL, so the description is downloaded again only
 * when the URL changes or no earlier load has succeeded.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

using log4net;

using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Util {
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization;

    using log4net;

    using Elteno.Dxp.Application.UserPreferences;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Services.Http;

    [DoNotUseOutsideAssembly]
    internal class MapProjectionServiceJsonRest {
        private readonly ILog logger = LogManager.GetLogger(typeof(MapProjectionServiceJsonRest));
        private MapServicesInfo storedMapServicesInfo;
        private string storedServiceUrl;

        /// <summary>
        /// Returns string.Empty when the service description cannot be loaded, and null for every
        /// later failure: blank projText, no prj2epsg entry, an invalid href, a non-OK status, a
        /// missing body or a blank body. The description is loaded before projText is checked, so a
        /// blank text can still trigger a download.
        /// </summary>
        internal string GetCrsCodeOrProj4DefinitionFromWKt(string projText, string serviceUrl) {
            var requestServices = GetMapServicesInfo(serviceUrl);
            if (requestServices == null) {
                return string.Empty;
            }

            var crsCodeService =
                requestServices.Services.FirstOrDefault(s => s.Type == "prj2epsg");

            if (string.IsNullOrWhiteSpace(projText) || crsCodeService == null) {
                return null;
            }

            Uri validUri;
            // TryCreate leaves validUri null on failure, and the null check below relies on that.
            Uri.TryCreate(crsCodeService.URL, UriKind.Absolute, out validUri);
            if (validUri == null) {
                return null;
            }

            var postGetCrsCodeWebRequest = new Action<HttpWebRequest>(request => {
                request.Method = "POST";
                request.ContentType = "text/plain";

                using (var writer = new StreamWriter(request.GetRequestStream())) {
                    writer.Write(projText);
                }
            });
            var retryOptions = new RetryOptions() { AllowRetryToCauseDuplicateRequests = true }; //Retry in case the Geo server takes a while to spin up

            // Goes through ExecuteNonEltenoServerRequestWithRetry with no explicit timeout; any
            // exception it throws is not caught in this method.
            using (var response = EltenoRequest.ExecuteNonEltenoServerRequestWithRetry(validUri, postGetCrsCodeWebRequest, retryOptions)) {
                if (response.StatusCode == HttpStatusCode.OK) {
                    using (var dataStream = response.GetResponseStream()) {
                        if (dataStream != null) {
                            using (var reader = new StreamReader(dataStream)) {
                                // The body is returned exactly as received, without trimming,
                                // whenever it contains any non-whitespace text.
                                string crsCodeOrProj4Def = reader.ReadToEnd();
                                if (!string.IsNullOrWhiteSpace(crsCodeOrProj4Def)) {
                                    return crsCodeOrProj4Def;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        private MapServicesInfo GetMapServicesInfo(string serviceUrl) {
            var actualServiceUrl = String.IsNullOrEmpty(serviceUrl)
                ? MapChartPreferences.StandardTileLayerDefaultHttpsServiceUrl
                : serviceUrl;

            // A hit requires stored info, and that info is only ever written together with the URL
            // it was loaded from.
            if (actualServiceUrl == storedServiceUrl && storedMapServicesInfo != null) {
                return storedMapServicesInfo;
            }

            Uri validUri;
            Uri.TryCreate(actualServiceUrl, UriKind.Absolute, out validUri);
            if (validUri == null) {
                if (logger.IsDebugEnabled) {
                    logger.Debug("Invalid URI: " + actualServiceUrl);
                }

                return null;
            }

            // The root JSON object must carry a required "elteno" member that holds the services
            // list.
            var mapServices = MapTileServiceJsonRest.LoadJsonRequest<EltenoMapServices>(validUri);

            // URL and info are stored only on success, so a failed load leaves the earlier pair
            // and returns null.
            if (mapServices != null) {
                storedServiceUrl = actualServiceUrl;
                storedMapServicesInfo = mapServices.MapServicesInfo;
            } else {
                return null;
            }

            return storedMapServicesInfo;
        }

        [DataContract]
        [DoNotUseOutsideAssembly]
        internal class EltenoMapServices {
            [DataMember(Name = "elteno", IsRequired = true)]
            public MapServicesInfo MapServicesInfo { get; set; }
        }

        [DataContract]
        [DoNotUseOutsideAssembly]
        internal class MapServicesInfo {
            [DataMember(Name = "services", IsRequired = true)]
            public MapService[] Services { get; set; }
        }
        
        [DataContract]
        [DoNotUseOutsideAssembly]
        internal class MapService {
            [DataMember(Name = "type", IsRequired = true)]
            public string Type { get; set; }

            [DataMember(Name = "href", IsRequired = true)]
            public string URL { get; set; }
        }
    }
}
