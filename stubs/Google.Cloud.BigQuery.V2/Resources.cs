// A stand-in for the resource wrappers of Google.Cloud.BigQuery.V2 (BigQueryTable,
// BigQueryDataset, BigQueryJob, CloudProject), written from the calls of the Google BigQuery
// adapter: each holds the REST resource it was read as; ids are "project.dataset.table" as the
// adapter splits them.
using Google.Apis.Bigquery.v2.Data;

namespace Google.Cloud.BigQuery.V2
{
    /// <summary>A table read through a client.</summary>
    public sealed class BigQueryTable
    {
        private readonly BigQueryClient client;

        public BigQueryTable(BigQueryClient client, Table resource)
        {
            this.client = client;
            this.Resource = resource;
        }

        public Table Resource { get; }

        public TableReference Reference => this.Resource.TableReference;

        public TableSchema Schema => this.Resource.Schema;

        /// <summary>"project.dataset.table".</summary>
        public string FullyQualifiedId => this.Reference.ProjectId + "." + this.Reference.DatasetId + "." + this.Reference.TableId;
    }

    /// <summary>A dataset read through a client.</summary>
    public sealed class BigQueryDataset
    {
        private readonly BigQueryClient client;

        public BigQueryDataset(BigQueryClient client, Dataset resource)
        {
            this.client = client;
            this.Resource = resource;
        }

        public Dataset Resource { get; }

        public DatasetReference Reference => this.Resource.DatasetReference;

        /// <summary>"project.dataset".</summary>
        public string FullyQualifiedId => this.Reference.ProjectId + "." + this.Reference.DatasetId;
    }

    /// <summary>A job started through a client.</summary>
    public sealed class BigQueryJob
    {
        private readonly BigQueryClient client;

        public BigQueryJob(BigQueryClient client, Job resource)
        {
            this.client = client;
            this.Resource = resource;
        }

        public Job Resource { get; }

        public JobReference Reference => this.Resource.JobReference;

        public JobStatistics Statistics => this.Resource.Statistics;

        /// <summary>Asks the service to cancel the job; answers the job as the service gives it back.</summary>
        public BigQueryJob Cancel()
        {
            var request = this.client.Service.Jobs.Cancel(this.Reference.ProjectId, this.Reference.JobId);
            request.Location = this.Reference.Location;
            return new BigQueryJob(this.client, request.Execute().Job);
        }
    }

    /// <summary>A project the caller can use.</summary>
    public sealed class CloudProject
    {
        public CloudProject(ProjectList.ProjectsData resource)
        {
            this.Resource = resource;
        }

        public ProjectList.ProjectsData Resource { get; }

        public string ProjectId => this.Resource.ProjectReference?.ProjectId ?? this.Resource.Id;

        public string FriendlyName => this.Resource.FriendlyName;
    }

    /// <summary>Options of a query job.</summary>
    public sealed class QueryOptions
    {
        /// <summary>Validate and estimate only, without running.</summary>
        public bool? DryRun { get; set; }

        public bool? UseLegacySql { get; set; }
    }

    /// <summary>A named query parameter, sent with its BigQuery type name and its value as text.</summary>
    public sealed class BigQueryParameter
    {
        public BigQueryParameter(string name, string type, object value)
        {
            this.Name = name;
            this.Type = type;
            this.Value = value;
        }

        public string Name { get; }

        public string Type { get; }

        public object Value { get; }

        internal QueryParameter ToQueryParameter() => new QueryParameter
        {
            Name = this.Name,
            ParameterType = new QueryParameterType { Type = this.Type },
            ParameterValue = new QueryParameterValue { Value = System.Convert.ToString(this.Value, System.Globalization.CultureInfo.InvariantCulture) }
        };
    }
}
