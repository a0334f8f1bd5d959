using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for EssMdxQueryExecStmt, to be serialized when calling execute method from IMdxQueryService.
    /// </summary>
    internal class ExecuteMdxQueryRequest
    {
        /// <summary>
        /// Command byte for running a query; it must stay unique among request types.
        /// </summary>
        public const byte CommandByte = 7;

        public ExecuteMdxQueryRequest(long queryHandle, int operationTimeout)
        {
            QueryHandle = queryHandle;
            OperationTimeout = operationTimeout;
        }

        public ExecuteMdxQueryRequest(BinaryReader reader)
        {
            // Handle then timeout, matching Write.
            QueryHandle = reader.ReadInt64();
            OperationTimeout = reader.ReadInt32();
        }

        /// <summary>
        /// The query to execute.
        /// </summary>
        public long QueryHandle { get; private set; }

        public int OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);

            writer.Write(QueryHandle);
            writer.Write(OperationTimeout);
        }
    }
}
