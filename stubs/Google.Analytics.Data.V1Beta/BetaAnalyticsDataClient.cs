// A stand-in for the client of Google.Analytics.Data.V1Beta, written from the calls of the GA4
// adapter. It sends the requests to the REST (JSON) form of the Data API, signed with the OAuth
// access token of the caller's credential.
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Newtonsoft.Json.Linq;

namespace Google.Analytics.Data.V1Beta
{
    /// <summary>Builds a <see cref="BetaAnalyticsDataClient"/>.</summary>
    public sealed class BetaAnalyticsDataClientBuilder
    {
        /// <summary>The credential whose access token signs the requests.</summary>
        public ICredential Credential { get; set; }

        /// <summary>The address of the service; the public endpoint unless set.</summary>
        public string Endpoint { get; set; } = "https://analyticsdata.googleapis.com/";

        /// <summary>Builds the client.</summary>
        public Task<BetaAnalyticsDataClient> BuildAsync(CancellationToken cancellationToken = default)
        {
            if (this.Credential == null)
            {
                throw new InvalidOperationException("A credential is required.");
            }

            return Task.FromResult(new BetaAnalyticsDataClient(this.Credential, this.Endpoint));
        }

        /// <summary>Builds the client.</summary>
        public BetaAnalyticsDataClient Build()
        {
            return this.BuildAsync().GetAwaiter().GetResult();
        }
    }

    /// <summary>The client of the Google Analytics 4 Data API (v1beta).</summary>
    public sealed class BetaAnalyticsDataClient
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly ICredential credential;
        private readonly Uri endpoint;

        internal BetaAnalyticsDataClient(ICredential credential, string endpoint)
        {
            this.credential = credential;
            this.endpoint = new Uri(endpoint.EndsWith("/", StringComparison.Ordinal) ? endpoint : endpoint + "/");
        }

        /// <summary>Runs a report of a property.</summary>
        public async Task<RunReportResponse> RunReportAsync(RunReportRequest request, CancellationToken cancellationToken = default)
        {
            var body = new JObject
            {
                ["dateRanges"] = new JArray(request.DateRanges.Select(d => new JObject { ["startDate"] = d.StartDate, ["endDate"] = d.EndDate })),
                ["dimensions"] = Names(request.Dimensions.Select(d => d.Name)),
                ["metrics"] = Names(request.Metrics.Select(m => m.Name)),
            };
            JObject json = await this.SendAsync(HttpMethod.Post, request.Property + ":runReport", body, cancellationToken).ConfigureAwait(false);

            var response = new RunReportResponse { RowCount = (int?)json["rowCount"] ?? 0 };
            foreach (JToken header in Items(json, "dimensionHeaders"))
            {
                response.DimensionHeaders.Add(new DimensionHeader { Name = (string)header["name"] ?? "" });
            }

            foreach (JToken header in Items(json, "metricHeaders"))
            {
                response.MetricHeaders.Add(new MetricHeader { Name = (string)header["name"] ?? "", Type = ParseMetricType((string)header["type"]) });
            }

            foreach (JToken item in Items(json, "rows"))
            {
                var row = new Row();
                row.DimensionValues.Add(Items(item, "dimensionValues").Select(v => new DimensionValue { Value = (string)v["value"] }));
                row.MetricValues.Add(Items(item, "metricValues").Select(v => new MetricValue { Value = (string)v["value"] }));
                response.Rows.Add(row);
            }

            return response;
        }

        /// <summary>Gets the dimensions and metrics of a property.</summary>
        public async Task<Metadata> GetMetadataAsync(GetMetadataRequest request, CancellationToken cancellationToken = default)
        {
            JObject json = await this.SendAsync(HttpMethod.Get, request.Name, null, cancellationToken).ConfigureAwait(false);

            var metadata = new Metadata { Name = (string)json["name"] ?? request.Name };
            metadata.Dimensions.Add(Items(json, "dimensions").Select(ReadDimension));
            metadata.Metrics.Add(Items(json, "metrics").Select(ReadMetric));
            return metadata;
        }

        /// <summary>Lists the dimensions and metrics that can be used with the ones given.</summary>
        public async Task<CheckCompatibilityResponse> CheckCompatibilityAsync(CheckCompatibilityRequest request, CancellationToken cancellationToken = default)
        {
            var body = new JObject
            {
                ["dimensions"] = Names(request.Dimensions.Select(d => d.Name)),
                ["metrics"] = Names(request.Metrics.Select(m => m.Name)),
            };
            if (request.CompatibilityFilter != Compatibility.Unspecified)
            {
                body["compatibilityFilter"] = request.CompatibilityFilter == Compatibility.Compatible ? "COMPATIBLE" : "INCOMPATIBLE";
            }

            JObject json = await this.SendAsync(HttpMethod.Post, request.Property + ":checkCompatibility", body, cancellationToken).ConfigureAwait(false);

            var response = new CheckCompatibilityResponse();
            response.DimensionCompatibilities.Add(Items(json, "dimensionCompatibilities").Select(c => new DimensionCompatibility
            {
                DimensionMetadata = ReadDimension(c["dimensionMetadata"] ?? new JObject()),
                Compatibility = ParseCompatibility((string)c["compatibility"]),
            }));
            response.MetricCompatibilities.Add(Items(json, "metricCompatibilities").Select(c => new MetricCompatibility
            {
                MetricMetadata = ReadMetric(c["metricMetadata"] ?? new JObject()),
                Compatibility = ParseCompatibility((string)c["compatibility"]),
            }));
            return response;
        }

        /// <summary>
        /// Reads a metric type as the API writes it ("TYPE_INTEGER") into its enum member
        /// (<see cref="MetricType.TypeInteger"/>); an unknown name is <see cref="MetricType.Unspecified"/>.
        /// </summary>
        public static MetricType ParseMetricType(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return MetricType.Unspecified;
            }

            string pascal = string.Concat(value.Split('_').Where(p => p.Length > 0)
                .Select(p => p.Substring(0, 1).ToUpperInvariant() + p.Substring(1).ToLowerInvariant()));
            return Enum.TryParse(pascal, false, out MetricType type) ? type : MetricType.Unspecified;
        }

        private static Compatibility ParseCompatibility(string value)
        {
            switch (value)
            {
                case "COMPATIBLE": return Compatibility.Compatible;
                case "INCOMPATIBLE": return Compatibility.Incompatible;
                default: return Compatibility.Unspecified;
            }
        }

        private static DimensionMetadata ReadDimension(JToken token)
        {
            return new DimensionMetadata
            {
                ApiName = (string)token["apiName"] ?? "",
                UiName = (string)token["uiName"] ?? "",
                Description = (string)token["description"] ?? "",
                Category = (string)token["category"] ?? "",
            };
        }

        private static MetricMetadata ReadMetric(JToken token)
        {
            return new MetricMetadata
            {
                ApiName = (string)token["apiName"] ?? "",
                UiName = (string)token["uiName"] ?? "",
                Description = (string)token["description"] ?? "",
                Category = (string)token["category"] ?? "",
                Type = ParseMetricType((string)token["type"]),
            };
        }

        private static JArray Names(System.Collections.Generic.IEnumerable<string> names)
        {
            return new JArray(names.Select(n => new JObject { ["name"] = n }));
        }

        private static System.Collections.Generic.IEnumerable<JToken> Items(JToken token, string name)
        {
            return token[name] as JArray ?? new JArray();
        }

        private async Task<JObject> SendAsync(HttpMethod method, string path, JObject body, CancellationToken cancellationToken)
        {
            string accessToken = await ((ITokenAccess)this.credential).GetAccessTokenForRequestAsync(this.endpoint.ToString(), cancellationToken).ConfigureAwait(false);
            using (var message = new HttpRequestMessage(method, new Uri(this.endpoint, "v1beta/" + path)))
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                if (body != null)
                {
                    message.Content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
                }

                using (HttpResponseMessage response = await Http.SendAsync(message, cancellationToken).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        string detail = text;
                        try
                        {
                            detail = (string)JObject.Parse(text)["error"]?["message"] ?? text;
                        }
                        catch (Newtonsoft.Json.JsonException)
                        {
                        }

                        throw new HttpRequestException(string.Format(CultureInfo.InvariantCulture, "The Analytics Data API answered {0:d} ({0}): {1}", response.StatusCode, detail));
                    }

                    return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                }
            }
        }
    }
}
