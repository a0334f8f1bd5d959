// A stand-in for the messages of Google.Cloud.BigQuery.Storage.V1 (read sessions, streams, Arrow
// schema and batches, table names), written from the calls of the Google BigQuery adapter: only
// the fields it sets or reads.
using Google.Protobuf;
using Google.Protobuf.Collections;

namespace Google.Cloud.BigQuery.Storage.V1
{
    /// <summary>The format rows are read in.</summary>
    public enum DataFormat
    {
        Unspecified = 0,
        Avro = 1,
        Arrow = 2,
    }

    /// <summary>A read session on a table: its streams and the Arrow schema of their rows.</summary>
    public sealed class ReadSession
    {
        public string Name { get; set; } = "";
        public string Table { get; set; } = "";
        public DataFormat DataFormat { get; set; }
        public Types.TableReadOptions ReadOptions { get; set; }
        public ArrowSchema ArrowSchema { get; set; }
        public RepeatedField<ReadStream> Streams { get; } = new RepeatedField<ReadStream>();

        public static class Types
        {
            /// <summary>The columns to read and the rows to keep.</summary>
            public sealed class TableReadOptions
            {
                public RepeatedField<string> SelectedFields { get; } = new RepeatedField<string>();
                public string RowRestriction { get; set; } = "";
            }
        }
    }

    /// <summary>One stream of a read session.</summary>
    public sealed class ReadStream
    {
        public string Name { get; set; } = "";
    }

    /// <summary>Asks for a read session.</summary>
    public sealed class CreateReadSessionRequest
    {
        public string Parent { get; set; } = "";
        public ReadSession ReadSession { get; set; }
        public int MaxStreamCount { get; set; }
    }

    /// <summary>Asks for the rows of a stream.</summary>
    public sealed class ReadRowsRequest
    {
        public string ReadStream { get; set; } = "";
        public long Offset { get; set; }
    }

    /// <summary>A batch of rows of a stream.</summary>
    public sealed class ReadRowsResponse
    {
        public ArrowRecordBatch ArrowRecordBatch { get; set; }
        public long RowCount { get; set; }
    }

    /// <summary>An Arrow schema in the Arrow IPC format.</summary>
    public sealed class ArrowSchema
    {
        public ByteString SerializedSchema { get; set; } = ByteString.Empty;
    }

    /// <summary>An Arrow record batch in the Arrow IPC format.</summary>
    public sealed class ArrowRecordBatch
    {
        public ByteString SerializedRecordBatch { get; set; } = ByteString.Empty;
        public long RowCount { get; set; }
    }

    /// <summary>The resource name of a table: projects/{project}/datasets/{dataset}/tables/{table}.</summary>
    public sealed class TableName
    {
        private TableName(string projectId, string datasetId, string tableId)
        {
            this.ProjectId = projectId;
            this.DatasetId = datasetId;
            this.TableId = tableId;
        }

        public string ProjectId { get; }
        public string DatasetId { get; }
        public string TableId { get; }

        public static TableName FromProjectDatasetTable(string projectId, string datasetId, string tableId) => new TableName(projectId, datasetId, tableId);

        public override string ToString() => "projects/" + this.ProjectId + "/datasets/" + this.DatasetId + "/tables/" + this.TableId;
    }
}
