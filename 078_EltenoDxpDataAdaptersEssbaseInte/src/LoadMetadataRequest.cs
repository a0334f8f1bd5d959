/*
 * Serializes a request to load a cube outline: command byte 5, connection handle, the alias flag,
 * the alias table name and the timeout. The reader constructor starts after the command byte and
 * reads the four body fields in that order.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for loading cube meta data, to be serialized when calling <see cref="ICubeService.LoadMetadata"/>.
    /// </summary>
    internal class LoadMetadataRequest
    {
        public const byte CommandByte = 5;

        public LoadMetadataRequest(long connectionHandle, bool useAliases, string aliasTableName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            UseAliases = useAliases;
            // A null alias table name is sent as empty because BinaryWriter throws on null
            // strings. Unlike the list requests, this request keeps a whitespace-only name as
            // given.
            AliasTableName = aliasTableName ?? string.Empty;
            OperationTimeout = operationTimeout;
        }

        public LoadMetadataRequest(BinaryReader reader)
        {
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
