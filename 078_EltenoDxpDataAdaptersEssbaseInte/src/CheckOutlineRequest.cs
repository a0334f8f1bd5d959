using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for the Essbase 9.3.1.1 and later behavior of EssCOutlineHandle--checkOutline and checkOutlineAlias--to be serialized when calling checkOutline* from ICubeService
    /// </summary>
    internal class CheckOutlineRequest
    {
        /// <summary>
        /// Command byte identifying this request on the wire; it must stay unique among request
        /// types.
        /// </summary>
        public const byte CommandByte = 12;

        /// <summary>
        /// Creates a request for all dimensions
        /// </summary>
        public CheckOutlineRequest(long connectionHandle, bool useAliases, string aliasTableName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            UseAliases = useAliases;
            // Null is replaced with empty because BinaryWriter cannot write a null string.
            AliasTableName = aliasTableName ?? string.Empty;
            OperationTimeout = operationTimeout;
        }

        public CheckOutlineRequest(BinaryReader reader)
        {
            // The field order must match Write after the command byte has been consumed.
            ConnectionHandle = reader.ReadInt64();
            UseAliases = reader.ReadBoolean();
            AliasTableName = reader.ReadString();
            OperationTimeout = reader.ReadInt32();
        }

        public long ConnectionHandle { get; private set; }

        public bool UseAliases { get; private set; }

        public string AliasTableName { get; private set; }

        public int OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);

            writer.Write(ConnectionHandle);
            writer.Write(UseAliases);
            writer.Write(AliasTableName);
            writer.Write(OperationTimeout);
        }
    }
}
