/*
 * Requests the API version within a timeout, sent as the command byte followed by an Int32
 * timeout. The reading constructor reads only the timeout, so the command byte must be consumed
 * already.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class GetApiVersionRequest
    {
        #region Constants

        public const byte CommandByte = 124;

        #endregion

        public GetApiVersionRequest(int operationTimeout)
        {
            OperationTimeout = operationTimeout;
        }

        public GetApiVersionRequest(BinaryReader reader)
        {
            OperationTimeout = reader.ReadInt32();
        }

        #region Public properties

        public int OperationTimeout { get; private set; }

        #endregion
        
        public void Write(BinaryWriter writer)
        {
            writer.Write(GetApiVersionRequest.CommandByte);
            writer.Write(OperationTimeout);
        }
    }
}
