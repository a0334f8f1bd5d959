// A stand-in for the service and request classes of Google.Apis.Bigquery.v2, written from the
// calls of the Google BigQuery adapter and of the Google.Cloud.BigQuery.V2 stand-in. The
// requests run on the Google.Apis client library (ClientServiceRequest) against the REST paths
// of the BigQuery API v2.
using System.Collections.Generic;
using Google.Apis.Bigquery.v2.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Bigquery.v2
{
    /// <summary>The BigQuery API v2.</summary>
    public class BigqueryService : BaseClientService
    {
        /// <summary>
        /// Only four resources are built in this stub, while the library's service also has
        /// Tabledata, Models and Routines, among others.
        /// </summary>
        public BigqueryService(Initializer initializer)
            : base(initializer)
        {
            this.Projects = new ProjectsResource(this);
            this.Datasets = new DatasetsResource(this);
            this.Tables = new TablesResource(this);
            this.Jobs = new JobsResource(this);
        }

        public override IList<string> Features => new string[0];

        public override string Name => "bigquery";

        public override string BaseUri => "https://bigquery.googleapis.com/bigquery/v2/";

        public override string BasePath => "bigquery/v2/";

        public override string BatchUri => "https://bigquery.googleapis.com/batch/bigquery/v2";

        public override string BatchPath => "batch/bigquery/v2";

        /// <summary>The OAuth scopes of the API.</summary>
        public class Scope
        {
            /// <summary>View and manage your data in Google BigQuery.</summary>
            public static string Bigquery = "https://www.googleapis.com/auth/bigquery";
        }

        public virtual ProjectsResource Projects { get; }

        public virtual DatasetsResource Datasets { get; }

        public virtual TablesResource Tables { get; }

        public virtual JobsResource Jobs { get; }
    }

    /// <summary>A request on a REST path of the API, with its path and query parameters.</summary>
    public class BigqueryRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        private readonly string methodName;
        private readonly string httpMethod;
        private readonly string restPath;
        private readonly string[] pathParameters;
        private readonly string[] queryParameters;
        private readonly object body;

        public BigqueryRequest(IClientService service, string methodName, string httpMethod, string restPath, string[] pathParameters, string[] queryParameters, object body = null)
            : base(service)
        {
            this.methodName = methodName;
            this.httpMethod = httpMethod;
            this.restPath = restPath;
            this.pathParameters = pathParameters;
            this.queryParameters = queryParameters ?? new string[0];
            this.body = body;
            this.InitParameters();
        }

        public override string MethodName => this.methodName;

        public override string HttpMethod => this.httpMethod;

        public override string RestPath => this.restPath;

        protected override object GetBody() => this.body;

        /// <summary>
        /// Only the parameters each subclass names are registered, while the library's
        /// BigqueryBaseServiceRequest also registers standard query parameters such as fields, key,
        /// prettyPrint and quotaUser for every request.
        /// </summary>
        protected override void InitParameters()
        {
            base.InitParameters();
            foreach (string name in this.pathParameters ?? new string[0])
            {
                this.RequestParameters.Add(name, Param(name, "path", true));
            }

            foreach (string name in this.queryParameters ?? new string[0])
            {
                this.RequestParameters.Add(name, Param(name, "query", false));
            }
        }

        private static Parameter Param(string name, string type, bool required)
        {
            return new Parameter { Name = name, IsRequired = required, ParameterType = type, DefaultValue = null, Pattern = null };
        }
    }

    /// <summary>The projects the caller can use.</summary>
    public class ProjectsResource
    {
        private readonly IClientService service;

        public ProjectsResource(IClientService service) { this.service = service; }

        public virtual ListRequest List() => new ListRequest(this.service);

        public class ListRequest : BigqueryRequest<ProjectList>
        {
            /// <summary>
            /// The library's request also takes maxResults, which is not registered in this stub.
            /// </summary>
            public ListRequest(IClientService service)
                : base(service, "list", "GET", "projects", null, new[] { "pageToken" })
            {
            }

            [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }
        }
    }

    /// <summary>The datasets of a project.</summary>
    public class DatasetsResource
    {
        private readonly IClientService service;

        public DatasetsResource(IClientService service) { this.service = service; }

        public virtual ListRequest List(string projectId) => new ListRequest(this.service, projectId);

        public class ListRequest : BigqueryRequest<DatasetList>
        {
            /// <summary>
            /// Only pageToken is registered here, while the library's request also takes all,
            /// filter and maxResults.
            /// </summary>
            public ListRequest(IClientService service, string projectId)
                : base(service, "list", "GET", "projects/{+projectId}/datasets", new[] { "projectId" }, new[] { "pageToken" })
            {
                this.ProjectId = projectId;
            }

            [RequestParameter("projectId", RequestParameterType.Path)] public virtual string ProjectId { get; private set; }
            [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }
        }
    }

    /// <summary>The tables of a dataset.</summary>
    public class TablesResource
    {
        private readonly IClientService service;

        public TablesResource(IClientService service) { this.service = service; }

        public virtual ListRequest List(string projectId, string datasetId) => new ListRequest(this.service, projectId, datasetId);

        public virtual GetRequest Get(string projectId, string datasetId, string tableId) => new GetRequest(this.service, projectId, datasetId, tableId);

        public class ListRequest : BigqueryRequest<TableList>
        {
            public ListRequest(IClientService service, string projectId, string datasetId)
                : base(service, "list", "GET", "projects/{+projectId}/datasets/{+datasetId}/tables", new[] { "projectId", "datasetId" }, new[] { "pageToken" })
            {
                this.ProjectId = projectId;
                this.DatasetId = datasetId;
            }

            [RequestParameter("projectId", RequestParameterType.Path)] public virtual string ProjectId { get; private set; }
            [RequestParameter("datasetId", RequestParameterType.Path)] public virtual string DatasetId { get; private set; }
            [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }
        }

        public class GetRequest : BigqueryRequest<Table>
        {
            /// <summary>
            /// No query parameters are registered here, while the library's request also takes
            /// selectedFields and view.
            /// </summary>
            public GetRequest(IClientService service, string projectId, string datasetId, string tableId)
                : base(service, "get", "GET", "projects/{+projectId}/datasets/{+datasetId}/tables/{+tableId}", new[] { "projectId", "datasetId", "tableId" }, null)
            {
                this.ProjectId = projectId;
                this.DatasetId = datasetId;
                this.TableId = tableId;
            }

            [RequestParameter("projectId", RequestParameterType.Path)] public virtual string ProjectId { get; private set; }
            [RequestParameter("datasetId", RequestParameterType.Path)] public virtual string DatasetId { get; private set; }
            [RequestParameter("tableId", RequestParameterType.Path)] public virtual string TableId { get; private set; }
        }
    }

    /// <summary>The jobs of a project.</summary>
    public class JobsResource
    {
        private readonly IClientService service;

        public JobsResource(IClientService service) { this.service = service; }

        public virtual InsertRequest Insert(Job body, string projectId) => new InsertRequest(this.service, body, projectId);

        public virtual CancelRequest Cancel(string projectId, string jobId) => new CancelRequest(this.service, projectId, jobId);

        public virtual GetQueryResultsRequest GetQueryResults(string projectId, string jobId) => new GetQueryResultsRequest(this.service, projectId, jobId);

        public class InsertRequest : BigqueryRequest<Job>
        {
            public InsertRequest(IClientService service, Job body, string projectId)
                : base(service, "insert", "POST", "projects/{+projectId}/jobs", new[] { "projectId" }, null, body)
            {
                this.ProjectId = projectId;
            }

            [RequestParameter("projectId", RequestParameterType.Path)] public virtual string ProjectId { get; private set; }
        }

        public class CancelRequest : BigqueryRequest<JobCancelResponse>
        {
            public CancelRequest(IClientService service, string projectId, string jobId)
                : base(service, "cancel", "POST", "projects/{+projectId}/jobs/{+jobId}/cancel", new[] { "projectId", "jobId" }, new[] { "location" })
            {
                this.ProjectId = projectId;
                this.JobId = jobId;
            }

            [RequestParameter("projectId", RequestParameterType.Path)] public virtual string ProjectId { get; private set; }
            [RequestParameter("jobId", RequestParameterType.Path)] public virtual string JobId { get; private set; }
            [RequestParameter("location", RequestParameterType.Query)] public virtual string Location { get; set; }
        }

        public class GetQueryResultsRequest : BigqueryRequest<GetQueryResultsResponse>
        {
            /// <summary>
            /// startIndex, which the library's request also takes, is not registered in this stub.
            /// </summary>
            public GetQueryResultsRequest(IClientService service, string projectId, string jobId)
                : base(service, "getQueryResults", "GET", "projects/{+projectId}/queries/{+jobId}", new[] { "projectId", "jobId" }, new[] { "location", "pageToken", "timeoutMs", "maxResults" })
            {
                this.ProjectId = projectId;
                this.JobId = jobId;
            }

            [RequestParameter("projectId", RequestParameterType.Path)] public virtual string ProjectId { get; private set; }
            [RequestParameter("jobId", RequestParameterType.Path)] public virtual string JobId { get; private set; }
            [RequestParameter("location", RequestParameterType.Query)] public virtual string Location { get; set; }
            [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }
            [RequestParameter("timeoutMs", RequestParameterType.Query)] public virtual long? TimeoutMs { get; set; }
            [RequestParameter("maxResults", RequestParameterType.Query)] public virtual long? MaxResults { get; set; }
        }
    }
}
