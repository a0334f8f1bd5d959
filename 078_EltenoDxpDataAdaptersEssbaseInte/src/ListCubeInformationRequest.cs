/*
 * Serializes a request for one cube's information: command byte 11, connection handle, application
 * name, cube name and timeout. Apart from the command byte, the layout matches the alias table
 * request. The reader constructor reads the body after that byte in the same order.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for EssGetCubeInfo, to be serialized when listing the cube information.
    /// </summary>
    internal class ListCubeInformationRequest
    {
        public const byte CommandByte = 11;

        public ListCubeInformationRequest(long connectionHandle, string applicationName, string cubeName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            // Blank or null names become empty strings, so Write can always hand them to
            // BinaryWriter, which throws on null.
            ApplicationName = string.IsNullOrWhiteSpace(applicationName) ? string.Empty : applicationName;
            CubeName = string.IsNullOrWhiteSpace(cubeName) ? string.Empty : cubeName;
            OperationTimeout = operationTimeout;
        }

        public ListCubeInformationRequest(BinaryReader reader)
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
            // Write emits the command byte itself, but the reader constructor does not read it
            // back.
            writer.Write(CommandByte);

            writer.Write(ConnectionHandle);
            writer.Write(ApplicationName);
            writer.Write(CubeName);
            writer.Write(OperationTimeout);
        }
    }
}
