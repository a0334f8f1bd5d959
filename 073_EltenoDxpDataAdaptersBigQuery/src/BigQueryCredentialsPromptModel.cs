using Google.Apis.Bigquery.v2;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.GoogleCommon;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
    /// <summary>
    /// Represents a Google BigQuery credentials prompt model instance.
    /// </summary>
    public sealed class BigQueryCredentialsPromptModel : GoogleCredentialsPromptModel
    {
        /// <summary>
        /// Adds no behaviour of its own. It only gives the Google credentials prompt a
        /// BigQuery-specific type.
        /// </summary>
        public BigQueryCredentialsPromptModel(IDataAdapterExecutionContext context, CredentialsPromptOptions options)
            : base(context, options)
        {
        }
    }
}
