// A stand-in for the resource classes of Google.Apis.Bigquery.v2, written from the calls of the
// Google BigQuery adapter and the Google.Cloud.BigQuery.V2 stand-in: only the fields they read
// or send, under their JSON names in the BigQuery API v2.
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.Bigquery.v2.Data
{
    /// <summary>A row of query results: its cells in schema order.</summary>
    public class TableRow
    {
        [JsonProperty("f")] public virtual IList<TableCell> F { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A cell: a string for a scalar, an object with "f" for a record, an array for a repeated field.</summary>
    public class TableCell
    {
        [JsonProperty("v")] public virtual object V { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>The schema of a table or of query results.</summary>
    public class TableSchema
    {
        [JsonProperty("fields")] public virtual IList<TableFieldSchema> Fields { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A field of a schema; a RECORD field holds its nested fields.</summary>
    public class TableFieldSchema
    {
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("mode")] public virtual string Mode { get; set; }
        [JsonProperty("description")] public virtual string Description { get; set; }
        [JsonProperty("fields")] public virtual IList<TableFieldSchema> Fields { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>Names a table.</summary>
    public class TableReference
    {
        [JsonProperty("projectId")] public virtual string ProjectId { get; set; }
        [JsonProperty("datasetId")] public virtual string DatasetId { get; set; }
        [JsonProperty("tableId")] public virtual string TableId { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>The definition of a view.</summary>
    public class ViewDefinition
    {
        [JsonProperty("query")] public virtual string Query { get; set; }
        [JsonProperty("useLegacySql")] public virtual bool? UseLegacySql { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>How a table is partitioned by time.</summary>
    public class TimePartitioning
    {
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("field")] public virtual string Field { get; set; }
        [JsonProperty("expirationMs")] public virtual long? ExpirationMs { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A table, view or other table-like resource.</summary>
    public class Table : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("tableReference")] public virtual TableReference TableReference { get; set; }
        [JsonProperty("friendlyName")] public virtual string FriendlyName { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("view")] public virtual ViewDefinition View { get; set; }
        [JsonProperty("timePartitioning")] public virtual TimePartitioning TimePartitioning { get; set; }
        [JsonProperty("requirePartitionFilter")] public virtual bool? RequirePartitionFilter { get; set; }
        [JsonProperty("schema")] public virtual TableSchema Schema { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }
    }

    /// <summary>A page of the tables of a dataset.</summary>
    public class TableList : IDirectResponseSchema
    {
        [JsonProperty("tables")] public virtual IList<TablesData> Tables { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }

        /// <summary>A listed table, with the fields the list gives.</summary>
        public class TablesData
        {
            [JsonProperty("id")] public virtual string Id { get; set; }
            [JsonProperty("tableReference")] public virtual TableReference TableReference { get; set; }
            [JsonProperty("friendlyName")] public virtual string FriendlyName { get; set; }
            [JsonProperty("type")] public virtual string Type { get; set; }
            [JsonProperty("view")] public virtual ViewDefinition View { get; set; }
            [JsonProperty("timePartitioning")] public virtual TimePartitioning TimePartitioning { get; set; }
        }
    }

    /// <summary>Names a dataset.</summary>
    public class DatasetReference
    {
        [JsonProperty("projectId")] public virtual string ProjectId { get; set; }
        [JsonProperty("datasetId")] public virtual string DatasetId { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A dataset.</summary>
    public class Dataset : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("datasetReference")] public virtual DatasetReference DatasetReference { get; set; }
        [JsonProperty("friendlyName")] public virtual string FriendlyName { get; set; }
        [JsonProperty("location")] public virtual string Location { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }
    }

    /// <summary>A page of the datasets of a project.</summary>
    public class DatasetList : IDirectResponseSchema
    {
        [JsonProperty("datasets")] public virtual IList<DatasetsData> Datasets { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }

        /// <summary>A listed dataset.</summary>
        public class DatasetsData
        {
            [JsonProperty("id")] public virtual string Id { get; set; }
            [JsonProperty("datasetReference")] public virtual DatasetReference DatasetReference { get; set; }
            [JsonProperty("friendlyName")] public virtual string FriendlyName { get; set; }
            [JsonProperty("location")] public virtual string Location { get; set; }
        }
    }

    /// <summary>Names a project.</summary>
    public class ProjectReference
    {
        [JsonProperty("projectId")] public virtual string ProjectId { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A page of the projects the caller can use.</summary>
    public class ProjectList : IDirectResponseSchema
    {
        [JsonProperty("projects")] public virtual IList<ProjectsData> Projects { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }

        /// <summary>A listed project.</summary>
        public class ProjectsData
        {
            [JsonProperty("id")] public virtual string Id { get; set; }
            [JsonProperty("friendlyName")] public virtual string FriendlyName { get; set; }
            [JsonProperty("projectReference")] public virtual ProjectReference ProjectReference { get; set; }
        }
    }

    /// <summary>An error of a job or a request.</summary>
    public class ErrorProto
    {
        [JsonProperty("message")] public virtual string Message { get; set; }
        [JsonProperty("reason")] public virtual string Reason { get; set; }
        [JsonProperty("location")] public virtual string Location { get; set; }
        [JsonProperty("debugInfo")] public virtual string DebugInfo { get; set; }
        public virtual string ETag { get; set; }

        /// <summary>
        /// Gives the reason and the message joined by a colon and a space, for example
        /// "invalidQuery: Syntax error", or just ": " when both are null; the library's generated
        /// ErrorProto has no ToString of its own, so there the call gives the type name instead.
        /// </summary>
        public override string ToString() => Reason + ": " + Message;
    }

    /// <summary>Names a job.</summary>
    public class JobReference
    {
        [JsonProperty("projectId")] public virtual string ProjectId { get; set; }
        [JsonProperty("jobId")] public virtual string JobId { get; set; }
        [JsonProperty("location")] public virtual string Location { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A named query parameter.</summary>
    public class QueryParameter
    {
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("parameterType")] public virtual QueryParameterType ParameterType { get; set; }
        [JsonProperty("parameterValue")] public virtual QueryParameterValue ParameterValue { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>The type of a query parameter.</summary>
    public class QueryParameterType
    {
        [JsonProperty("type")] public virtual string Type { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>The value of a query parameter.</summary>
    public class QueryParameterValue
    {
        [JsonProperty("value")] public virtual string Value { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>The query of a query job.</summary>
    public class JobConfigurationQuery
    {
        [JsonProperty("query")] public virtual string Query { get; set; }
        [JsonProperty("useLegacySql")] public virtual bool? UseLegacySql { get; set; }
        [JsonProperty("parameterMode")] public virtual string ParameterMode { get; set; }
        [JsonProperty("queryParameters")] public virtual IList<QueryParameter> QueryParameters { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>The configuration of a job.</summary>
    public class JobConfiguration
    {
        [JsonProperty("query")] public virtual JobConfigurationQuery Query { get; set; }
        [JsonProperty("dryRun")] public virtual bool? DryRun { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>The statistics of a query job.</summary>
    public class JobStatistics2
    {
        [JsonProperty("totalBytesProcessed")] public virtual long? TotalBytesProcessed { get; set; }
        [JsonProperty("schema")] public virtual TableSchema Schema { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>The statistics of a job.</summary>
    public class JobStatistics
    {
        [JsonProperty("query")] public virtual JobStatistics2 Query { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>The state of a job.</summary>
    public class JobStatus
    {
        [JsonProperty("state")] public virtual string State { get; set; }
        [JsonProperty("errorResult")] public virtual ErrorProto ErrorResult { get; set; }
        [JsonProperty("errors")] public virtual IList<ErrorProto> Errors { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A job.</summary>
    public class Job : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("jobReference")] public virtual JobReference JobReference { get; set; }
        [JsonProperty("configuration")] public virtual JobConfiguration Configuration { get; set; }
        [JsonProperty("statistics")] public virtual JobStatistics Statistics { get; set; }
        [JsonProperty("status")] public virtual JobStatus Status { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }
    }

    /// <summary>The answer to a job cancellation.</summary>
    public class JobCancelResponse : IDirectResponseSchema
    {
        [JsonProperty("job")] public virtual Job Job { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A page of the results of a query job.</summary>
    public class GetQueryResultsResponse : IDirectResponseSchema
    {
        [JsonProperty("schema")] public virtual TableSchema Schema { get; set; }
        [JsonProperty("jobReference")] public virtual JobReference JobReference { get; set; }
        [JsonProperty("totalRows")] public virtual ulong? TotalRows { get; set; }
        [JsonProperty("pageToken")] public virtual string PageToken { get; set; }
        [JsonProperty("rows")] public virtual IList<TableRow> Rows { get; set; }
        [JsonProperty("totalBytesProcessed")] public virtual long? TotalBytesProcessed { get; set; }
        [JsonProperty("jobComplete")] public virtual bool? JobComplete { get; set; }
        [JsonProperty("errors")] public virtual IList<ErrorProto> Errors { get; set; }
        [JsonProperty("cacheHit")] public virtual bool? CacheHit { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }
    }
}
