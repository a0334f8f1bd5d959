// A stand-in for BigQueryClientBuilder of Google.Cloud.BigQuery.V2, written from the calls of the
// Google BigQuery adapter: builds a client over the BigQuery REST service with the given
// credential and billing project.
using Google.Apis.Bigquery.v2;
using Google.Apis.Http;
using Google.Apis.Services;

namespace Google.Cloud.BigQuery.V2
{
    /// <summary>Builds a <see cref="BigQueryClient"/>.</summary>
    public sealed class BigQueryClientBuilder
    {
        /// <summary>The project jobs run and are billed in.</summary>
        public string ProjectId { get; set; }

        /// <summary>The credential every request is authorised with.</summary>
        public IConfigurableHttpClientInitializer Credential { get; set; }

        /// <summary>The name the requests carry in their user agent.</summary>
        public string ApplicationName { get; set; }

        public BigQueryClient Build()
        {
            var service = new BigqueryService(new BaseClientService.Initializer
            {
                HttpClientInitializer = this.Credential,
                ApplicationName = this.ApplicationName
            });
            return new BigQueryClient(this.ProjectId, service);
        }
    }
}
