using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for EssInit, to be serialized when service provider is opened on the client side stand-alone process.
    /// </summary>
    internal class IsApiInitializedRequest
    {
        /// <summary>
        /// A character is used as the command byte, and its value must not clash with the numeric
        /// command bytes.
        /// </summary>
        public const byte CommandByte = (byte) '~';

        public IsApiInitializedRequest(int operationTimeout)
        {
            OperationTimeout = operationTimeout;
        }

        public IsApiInitializedRequest(BinaryReader reader)
        {
            // The request body holds only the timeout.
            OperationTimeout = reader.ReadInt32();
        }

        public int OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);

            writer.Write(OperationTimeout);
        }
    }
}
