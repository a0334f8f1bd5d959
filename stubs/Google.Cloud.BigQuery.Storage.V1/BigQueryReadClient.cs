// A stand-in for BigQueryReadClient and BigQueryReadClientBuilder of
// Google.Cloud.BigQuery.Storage.V1, written from the calls of the Google BigQuery adapter. The
// Storage Read API is gRPC only and no gRPC transport runs here, so the client answers every
// call with an Unavailable RpcException; the adapter then reads through its SQL executor.
using Google.Api.Gax.Grpc;
using Google.Apis.Auth.OAuth2;
using Grpc.Core;

namespace Google.Cloud.BigQuery.Storage.V1
{
    /// <summary>Builds a <see cref="BigQueryReadClient"/>.</summary>
    public sealed class BigQueryReadClientBuilder
    {
        /// <summary>The credential the calls would be authorised with.</summary>
        public ICredential Credential { get; set; }

        public BigQueryReadClient Build() => new BigQueryReadClient(this.Credential);
    }

    /// <summary>A client of the BigQuery Storage Read API.</summary>
    public class BigQueryReadClient
    {
        private const string Unavailable = "The BigQuery Storage Read API (gRPC) is not available in this build.";

        public BigQueryReadClient(ICredential credential)
        {
            this.Credential = credential;
        }

        public ICredential Credential { get; }

        /// <summary>Would open a read session on a table; always refused as unavailable.</summary>
        public virtual ReadSession CreateReadSession(CreateReadSessionRequest request)
        {
            throw new RpcException(new Status(StatusCode.Unavailable, Unavailable));
        }

        /// <summary>Would stream the rows of one stream of a session; always refused as unavailable.</summary>
        public virtual ReadRowsStream ReadRows(ReadRowsRequest request)
        {
            throw new RpcException(new Status(StatusCode.Unavailable, Unavailable));
        }

        /// <summary>The server stream of a ReadRows call.</summary>
        public abstract class ReadRowsStream : ServerStreamingBase<ReadRowsResponse>
        {
        }
    }
}
