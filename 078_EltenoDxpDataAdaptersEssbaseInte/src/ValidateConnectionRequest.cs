using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Carries a connection handle and a timeout for validating a connection. Write emits the
    /// ValidateConnection command byte, the Int64 handle and the Int32 timeout. The reader
    /// constructor reads only the handle and the timeout, so the command byte must be consumed
    /// first.
    /// </summary>
    internal class ValidateConnectionRequest
    {
        public const byte CommandByte = (byte)RequestHeaders.ValidateConnection;

        public ValidateConnectionRequest(Int64 connectionHandle, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            OperationTimeout = operationTimeout;
        }

        public ValidateConnectionRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            OperationTimeout = reader.ReadInt32();
        }

        public Int64 ConnectionHandle { get; private set; }
        public Int32 OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(ConnectionHandle);
            writer.Write(OperationTimeout);
        }
    }
}
