using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for EssDropConnection, to be serialized when service provider is closed on the client side stand-alone process.
    /// </summary>
    internal class DropConnectionRequest
    {
        /// <summary>
        /// Command byte for dropping a connection; it must stay unique among request types.
        /// </summary>
        public const byte CommandByte = 10;

        public DropConnectionRequest(long connectionHandle, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            OperationTimeout = operationTimeout;
        }

        public DropConnectionRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            OperationTimeout = reader.ReadInt32();
        }

        public long ConnectionHandle { get; private set; }

        public int OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);

            writer.Write(ConnectionHandle);
            writer.Write(OperationTimeout);
        }
    }
}
