using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for EssMdxQueryCancelStmt, to be serialized when calling cancelQuery method from IMdxQueryService.
    /// </summary>
    internal class CancelMdxQueryRequest
    {
        /// <summary>
        /// The first byte of the message selects the command; each request type needs a distinct
        /// value.
        /// </summary>
        public const byte CommandByte = 8;

        public CancelMdxQueryRequest(long queryHandle, int operationTimeout)
        {
            QueryHandle = queryHandle;
            OperationTimeout = operationTimeout;
        }

        public CancelMdxQueryRequest(BinaryReader reader)
        {
            QueryHandle = reader.ReadInt64();
            OperationTimeout = reader.ReadInt32();
        }

        /// <summary>
        /// The query to cancel.
        /// </summary>
        public long QueryHandle { get; private set; }

        public int OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            // The command byte goes first so the receiver can choose which constructor reads the
            // rest.
            writer.Write(CommandByte);

            writer.Write(QueryHandle);
            writer.Write(OperationTimeout);
        }
    }
}
