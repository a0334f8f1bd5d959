// A stand-in for BigQueryClient of Google.Cloud.BigQuery.V2, written from the calls of the Google
// BigQuery adapter: project, dataset and table listing (all pages), table lookup, query jobs and
// their cancellation, each one request of the BigQuery REST API through BigqueryService.
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Bigquery.v2;
using Google.Apis.Bigquery.v2.Data;

namespace Google.Cloud.BigQuery.V2
{
    /// <summary>A client of the BigQuery API for one billing project.</summary>
    public class BigQueryClient : IDisposable
    {
        public BigQueryClient(string projectId, BigqueryService service)
        {
            this.ProjectId = projectId;
            this.Service = service;
        }

        /// <summary>The project that jobs run (and are billed) in.</summary>
        public virtual string ProjectId { get; }

        /// <summary>The REST service the client sends its requests through.</summary>
        public virtual BigqueryService Service { get; }

        /// <summary>The projects the caller can use, read page by page as enumerated.</summary>
        public virtual IEnumerable<CloudProject> ListProjects()
        {
            string pageToken = null;
            do
            {
                var request = this.Service.Projects.List();
                request.PageToken = pageToken;
                var page = request.Execute();
                foreach (var project in page.Projects ?? Enumerable.Empty<ProjectList.ProjectsData>())
                {
                    yield return new CloudProject(project);
                }

                pageToken = page.NextPageToken;
            }
            while (pageToken != null);
        }

        /// <summary>The datasets of a project, read page by page as enumerated.</summary>
        public virtual IEnumerable<BigQueryDataset> ListDatasets(string projectId)
        {
            string pageToken = null;
            do
            {
                var request = this.Service.Datasets.List(projectId);
                request.PageToken = pageToken;
                var page = request.Execute();
                foreach (var dataset in page.Datasets ?? Enumerable.Empty<DatasetList.DatasetsData>())
                {
                    yield return new BigQueryDataset(this, new Dataset
                    {
                        Id = dataset.Id,
                        DatasetReference = dataset.DatasetReference,
                        FriendlyName = dataset.FriendlyName,
                        Location = dataset.Location
                    });
                }

                pageToken = page.NextPageToken;
            }
            while (pageToken != null);
        }

        /// <summary>The tables of a dataset, read page by page as enumerated.</summary>
        public virtual IEnumerable<BigQueryTable> ListTables(DatasetReference datasetReference)
        {
            string pageToken = null;
            do
            {
                var request = this.Service.Tables.List(datasetReference.ProjectId, datasetReference.DatasetId);
                request.PageToken = pageToken;
                var page = request.Execute();
                foreach (var table in page.Tables ?? Enumerable.Empty<TableList.TablesData>())
                {
                    yield return new BigQueryTable(this, new Table
                    {
                        Id = table.Id,
                        TableReference = table.TableReference,
                        FriendlyName = table.FriendlyName,
                        Type = table.Type,
                        View = table.View,
                        TimePartitioning = table.TimePartitioning
                    });
                }

                pageToken = page.NextPageToken;
            }
            while (pageToken != null);
        }

        /// <summary>Reads a table with its schema.</summary>
        public virtual BigQueryTable GetTable(string projectId, string datasetId, string tableId)
        {
            return new BigQueryTable(this, this.Service.Tables.Get(projectId, datasetId, tableId).Execute());
        }

        /// <summary>Starts a standard SQL query job in the client's project.</summary>
        public virtual BigQueryJob CreateQueryJob(string sql, IEnumerable<BigQueryParameter> parameters, QueryOptions options = null)
        {
            var query = new JobConfigurationQuery
            {
                Query = sql,
                UseLegacySql = options?.UseLegacySql ?? false
            };
            var parameterList = parameters?.ToList();
            if (parameterList != null && parameterList.Count > 0)
            {
                query.ParameterMode = "NAMED";
                query.QueryParameters = parameterList.Select(p => p.ToQueryParameter()).ToList();
            }

            var job = new Job
            {
                JobReference = new JobReference { ProjectId = this.ProjectId, JobId = "job_" + Guid.NewGuid().ToString("N") },
                Configuration = new JobConfiguration { Query = query, DryRun = options?.DryRun }
            };
            return new BigQueryJob(this, this.Service.Jobs.Insert(job, this.ProjectId).Execute());
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Service?.Dispose();
            }
        }
    }
}
