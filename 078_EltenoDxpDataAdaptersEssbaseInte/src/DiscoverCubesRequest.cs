/*
 * Serializes a request to list the cubes on one connection: command byte 2, the 64-bit connection
 * handle, then the timeout. The reader constructor starts after the command byte and reads the
 * same two fields in that order.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for cube discovery, to be serialized when calling <see cref="ICubeService.DiscoverCubes"/>.
    /// </summary>
    internal class DiscoverCubesRequest
    {
        public const byte CommandByte = 2;

        public DiscoverCubesRequest(long connectionHandle, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            OperationTimeout = operationTimeout;
        }

        public DiscoverCubesRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            OperationTimeout = reader.ReadInt32();
        }

        public long ConnectionHandle { get; private set; }

        public int OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            // The command byte is written here, but the reader constructor does not read it, so
            // whoever reads the frame must consume it first.
            writer.Write(CommandByte);

            writer.Write(ConnectionHandle);
            writer.Write(OperationTimeout);
        }
    }
}
