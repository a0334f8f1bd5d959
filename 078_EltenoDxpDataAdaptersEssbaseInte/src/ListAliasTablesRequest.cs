/*
 * Serializes a request for the alias tables of one cube: command byte 9, connection handle,
 * application name, cube name and timeout. The reader constructor starts after the command byte
 * and reads the four body fields in the same order.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for EssListAliasTables, to be serialized when listing the alias tables of a cube.
    /// </summary>
    internal class ListAliasTablesRequest
    {
        public const byte CommandByte = 9;

        public ListAliasTablesRequest(long connectionHandle, string applicationName, string cubeName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            // A null, empty or whitespace-only name is sent as an empty string, so Write never
            // passes null to BinaryWriter; for example, a name of three spaces goes out empty.
            ApplicationName = string.IsNullOrWhiteSpace(applicationName) ? string.Empty : applicationName;
            CubeName = string.IsNullOrWhiteSpace(cubeName) ? string.Empty : cubeName;
            OperationTimeout = operationTimeout;
        }

        public ListAliasTablesRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            ApplicationName = reader.ReadString();
            CubeName = reader.ReadString();
            OperationTimeout = reader.ReadInt32();
        }

        public long ConnectionHandle { get; private set; }

        public string ApplicationName { get; private set; }

        public string CubeName { get; private set; }

        public int OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);

            writer.Write(ConnectionHandle);
            writer.Write(ApplicationName);
            writer.Write(CubeName);
            writer.Write(OperationTimeout);
        }
    }
}
