/*
 * Asks whether the API is initialized within a timeout, written as the command byte and an Int32
 * timeout. The reading constructor reads only the timeout, so the byte must be consumed before it
 * is called.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class IsApiInitializedRequest
    {
        #region Constants

        public const byte CommandByte = 125;

        #endregion

        public IsApiInitializedRequest(int operationTimeout)
        {
            OperationTimeout = operationTimeout;
        }

        public IsApiInitializedRequest(BinaryReader reader)
        {
            OperationTimeout = reader.ReadInt32();
        }

        #region Public properties

        public int OperationTimeout { get; private set; }

        #endregion
        
        public void Write(BinaryWriter writer)
        {
            writer.Write(IsApiInitializedRequest.CommandByte);
            writer.Write(OperationTimeout);
        }
    }
}
