// A stand-in for the service and request classes of Google.Apis.Analytics.v3, written from the
// calls of the Google Analytics adapter. The requests run on the Google.Apis client library
// (ClientServiceRequest) against the REST paths of the Analytics API v3.
using System.Collections.Generic;
using Google.Apis.Analytics.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Analytics.v3
{
    /// <summary>The Google Analytics API v3.</summary>
    public class AnalyticsService : BaseClientService
    {
        public AnalyticsService(Initializer initializer)
            : base(initializer)
        {
            this.Data = new DataResource(this);
            this.Management = new ManagementResource(this);
            this.Metadata = new MetadataResource(this);
        }

        public override IList<string> Features => new string[0];

        public override string Name => "analytics";

        public override string BaseUri => "https://www.googleapis.com/analytics/v3/";

        public override string BasePath => "analytics/v3/";

        public override string BatchUri => "https://www.googleapis.com/batch/analytics/v3";

        public override string BatchPath => "batch/analytics/v3";

        /// <summary>The OAuth scopes of the API.</summary>
        public class Scope
        {
            /// <summary>View your Google Analytics data.</summary>
            public static string AnalyticsReadonly = "https://www.googleapis.com/auth/analytics.readonly";
        }

        public virtual DataResource Data { get; }

        public virtual ManagementResource Management { get; }

        public virtual MetadataResource Metadata { get; }
    }

    /// <summary>The base of the requests of the API, with the parameters that every request takes.</summary>
    public abstract class AnalyticsBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected AnalyticsBaseServiceRequest(IClientService service)
            : base(service)
        {
        }

        /// <summary>Attributes the request to a user for the per-user quota.</summary>
        [RequestParameter("quotaUser", RequestParameterType.Query)]
        public virtual string QuotaUser { get; set; }

        /// <summary>
        /// Only quotaUser is registered in this stub, while the library's
        /// AnalyticsBaseServiceRequest also registers alt, fields, key, oauth_token, prettyPrint
        /// and userIp for every request.
        /// </summary>
        protected override void InitParameters()
        {
            base.InitParameters();
            this.RequestParameters.Add("quotaUser", Param("quotaUser", "query", false));
        }

        /// <summary>
        /// Pattern is always null in this stub, so no value is checked against a pattern before a
        /// request is sent, while the library gives some parameters, such as the ids of a report
        /// request, a pattern that the client library checks.
        /// </summary>
        internal static Parameter Param(string name, string type, bool required)
        {
            return new Parameter { Name = name, IsRequired = required, ParameterType = type, DefaultValue = null, Pattern = null };
        }
    }

    /// <summary>A GET request on a REST path with path parameters.</summary>
    public abstract class AnalyticsGetRequest<TResponse> : AnalyticsBaseServiceRequest<TResponse>
    {
        private readonly string restPath;
        private readonly string[] pathParameters;

        protected AnalyticsGetRequest(IClientService service, string restPath, params string[] pathParameters)
            : base(service)
        {
            this.restPath = restPath;
            this.pathParameters = pathParameters;
            this.InitParameters();
        }

        public override string MethodName => "list";

        public override string HttpMethod => "GET";

        public override string RestPath => this.restPath;

        /// <summary>
        /// Only the path parameters are registered here, while the library's management list
        /// requests also take the optional max-results and start-index query parameters.
        /// </summary>
        protected override void InitParameters()
        {
            base.InitParameters();
            foreach (string name in this.pathParameters ?? new string[0])
            {
                this.RequestParameters.Add(name, Param(name, "path", true));
            }
        }
    }

    /// <summary>The reporting resources.</summary>
    public class DataResource
    {
        /// <summary>
        /// Only Ga is built in this stub, while the library's DataResource also exposes Mcf and
        /// Realtime.
        /// </summary>
        public DataResource(IClientService service)
        {
            this.Ga = new GaResource(service);
        }

        public virtual GaResource Ga { get; }

        /// <summary>The Core Reporting API.</summary>
        public class GaResource
        {
            private readonly IClientService service;

            public GaResource(IClientService service)
            {
                this.service = service;
            }

            /// <summary>Asks for report data of a view.</summary>
            public virtual GetRequest Get(string ids, string startDate, string endDate, string metrics)
            {
                return new GetRequest(this.service, ids, startDate, endDate, metrics);
            }

            /// <summary>A report request.</summary>
            public class GetRequest : AnalyticsBaseServiceRequest<GaData>
            {
                public GetRequest(IClientService service, string ids, string startDate, string endDate, string metrics)
                    : base(service)
                {
                    this.Ids = ids;
                    this.StartDate = startDate;
                    this.EndDate = endDate;
                    this.Metrics = metrics;
                    this.InitParameters();
                }

                [RequestParameter("ids", RequestParameterType.Query)] public virtual string Ids { get; private set; }
                [RequestParameter("start-date", RequestParameterType.Query)] public virtual string StartDate { get; private set; }
                [RequestParameter("end-date", RequestParameterType.Query)] public virtual string EndDate { get; private set; }
                [RequestParameter("metrics", RequestParameterType.Query)] public virtual string Metrics { get; private set; }
                [RequestParameter("dimensions", RequestParameterType.Query)] public virtual string Dimensions { get; set; }
                [RequestParameter("segment", RequestParameterType.Query)] public virtual string Segment { get; set; }
                [RequestParameter("max-results", RequestParameterType.Query)] public virtual int? MaxResults { get; set; }
                [RequestParameter("start-index", RequestParameterType.Query)] public virtual int? StartIndex { get; set; }

                public override string MethodName => "get";

                public override string HttpMethod => "GET";

                public override string RestPath => "data/ga";

                /// <summary>
                /// Of the library's optional report parameters, only dimensions, segment,
                /// max-results and start-index are registered here, while filters, sort,
                /// samplingLevel, output and include-empty-rows are not.
                /// </summary>
                protected override void InitParameters()
                {
                    base.InitParameters();
                    foreach (string name in new[] { "ids", "start-date", "end-date", "metrics" })
                    {
                        this.RequestParameters.Add(name, Param(name, "query", true));
                    }

                    foreach (string name in new[] { "dimensions", "segment", "max-results", "start-index" })
                    {
                        this.RequestParameters.Add(name, Param(name, "query", false));
                    }
                }
            }
        }
    }

    /// <summary>The management resources.</summary>
    public class ManagementResource
    {
        /// <summary>
        /// Only these seven resources are built in this stub, while the library's
        /// ManagementResource has many more, such as Filters and Uploads.
        /// </summary>
        public ManagementResource(IClientService service)
        {
            this.Accounts = new AccountsResource(service);
            this.Webproperties = new WebpropertiesResource(service);
            this.Profiles = new ProfilesResource(service);
            this.Segments = new SegmentsResource(service);
            this.Goals = new GoalsResource(service);
            this.CustomMetrics = new CustomMetricsResource(service);
            this.CustomDimensions = new CustomDimensionsResource(service);
        }

        public virtual AccountsResource Accounts { get; }
        public virtual WebpropertiesResource Webproperties { get; }
        public virtual ProfilesResource Profiles { get; }
        public virtual SegmentsResource Segments { get; }
        public virtual GoalsResource Goals { get; }
        public virtual CustomMetricsResource CustomMetrics { get; }
        public virtual CustomDimensionsResource CustomDimensions { get; }

        public class AccountsResource
        {
            private readonly IClientService service;
            public AccountsResource(IClientService service) { this.service = service; }
            public virtual ListRequest List() => new ListRequest(this.service);
            public class ListRequest : AnalyticsGetRequest<Accounts>
            {
                public ListRequest(IClientService service) : base(service, "management/accounts") { }
            }
        }

        public class WebpropertiesResource
        {
            private readonly IClientService service;
            public WebpropertiesResource(IClientService service) { this.service = service; }
            public virtual ListRequest List(string accountId) => new ListRequest(this.service, accountId);
            public class ListRequest : AnalyticsGetRequest<Webproperties>
            {
                public ListRequest(IClientService service, string accountId)
                    : base(service, "management/accounts/{accountId}/webproperties", "accountId")
                {
                    this.AccountId = accountId;
                }

                [RequestParameter("accountId", RequestParameterType.Path)] public virtual string AccountId { get; private set; }
            }
        }

        public class ProfilesResource
        {
            private readonly IClientService service;
            public ProfilesResource(IClientService service) { this.service = service; }
            public virtual ListRequest List(string accountId, string webPropertyId) => new ListRequest(this.service, accountId, webPropertyId);
            public class ListRequest : AnalyticsGetRequest<Profiles>
            {
                public ListRequest(IClientService service, string accountId, string webPropertyId)
                    : base(service, "management/accounts/{accountId}/webproperties/{webPropertyId}/profiles", "accountId", "webPropertyId")
                {
                    this.AccountId = accountId;
                    this.WebPropertyId = webPropertyId;
                }

                [RequestParameter("accountId", RequestParameterType.Path)] public virtual string AccountId { get; private set; }
                [RequestParameter("webPropertyId", RequestParameterType.Path)] public virtual string WebPropertyId { get; private set; }
            }
        }

        public class SegmentsResource
        {
            private readonly IClientService service;
            public SegmentsResource(IClientService service) { this.service = service; }
            public virtual ListRequest List() => new ListRequest(this.service);
            public class ListRequest : AnalyticsGetRequest<Segments>
            {
                public ListRequest(IClientService service) : base(service, "management/segments") { }
            }
        }

        public class GoalsResource
        {
            private readonly IClientService service;
            public GoalsResource(IClientService service) { this.service = service; }
            public virtual ListRequest List(string accountId, string webPropertyId, string profileId) => new ListRequest(this.service, accountId, webPropertyId, profileId);
            public class ListRequest : AnalyticsGetRequest<Goals>
            {
                public ListRequest(IClientService service, string accountId, string webPropertyId, string profileId)
                    : base(service, "management/accounts/{accountId}/webproperties/{webPropertyId}/profiles/{profileId}/goals", "accountId", "webPropertyId", "profileId")
                {
                    this.AccountId = accountId;
                    this.WebPropertyId = webPropertyId;
                    this.ProfileId = profileId;
                }

                [RequestParameter("accountId", RequestParameterType.Path)] public virtual string AccountId { get; private set; }
                [RequestParameter("webPropertyId", RequestParameterType.Path)] public virtual string WebPropertyId { get; private set; }
                [RequestParameter("profileId", RequestParameterType.Path)] public virtual string ProfileId { get; private set; }
            }
        }

        public class CustomMetricsResource
        {
            private readonly IClientService service;
            public CustomMetricsResource(IClientService service) { this.service = service; }
            public virtual ListRequest List(string accountId, string webPropertyId) => new ListRequest(this.service, accountId, webPropertyId);
            public class ListRequest : AnalyticsGetRequest<CustomMetrics>
            {
                public ListRequest(IClientService service, string accountId, string webPropertyId)
                    : base(service, "management/accounts/{accountId}/webproperties/{webPropertyId}/customMetrics", "accountId", "webPropertyId")
                {
                    this.AccountId = accountId;
                    this.WebPropertyId = webPropertyId;
                }

                [RequestParameter("accountId", RequestParameterType.Path)] public virtual string AccountId { get; private set; }
                [RequestParameter("webPropertyId", RequestParameterType.Path)] public virtual string WebPropertyId { get; private set; }
            }
        }

        public class CustomDimensionsResource
        {
            private readonly IClientService service;
            public CustomDimensionsResource(IClientService service) { this.service = service; }
            public virtual ListRequest List(string accountId, string webPropertyId) => new ListRequest(this.service, accountId, webPropertyId);
            public class ListRequest : AnalyticsGetRequest<CustomDimensions>
            {
                public ListRequest(IClientService service, string accountId, string webPropertyId)
                    : base(service, "management/accounts/{accountId}/webproperties/{webPropertyId}/customDimensions", "accountId", "webPropertyId")
                {
                    this.AccountId = accountId;
                    this.WebPropertyId = webPropertyId;
                }

                [RequestParameter("accountId", RequestParameterType.Path)] public virtual string AccountId { get; private set; }
                [RequestParameter("webPropertyId", RequestParameterType.Path)] public virtual string WebPropertyId { get; private set; }
            }
        }
    }

    /// <summary>The metadata resources.</summary>
    public class MetadataResource
    {
        public MetadataResource(IClientService service)
        {
            this.Columns = new ColumnsResource(service);
        }

        public virtual ColumnsResource Columns { get; }

        public class ColumnsResource
        {
            private readonly IClientService service;
            public ColumnsResource(IClientService service) { this.service = service; }
            public virtual ListRequest List(string reportType) => new ListRequest(this.service, reportType);
            public class ListRequest : AnalyticsGetRequest<Columns>
            {
                public ListRequest(IClientService service, string reportType)
                    : base(service, "metadata/{reportType}/columns", "reportType")
                {
                    this.ReportType = reportType;
                }

                [RequestParameter("reportType", RequestParameterType.Path)] public virtual string ReportType { get; private set; }
            }
        }
    }
}
