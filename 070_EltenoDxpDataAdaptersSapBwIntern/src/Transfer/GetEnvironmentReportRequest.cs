/*
 * Requests an environment report within a timeout, written as the command byte and an Int32
 * timeout. The reading constructor starts at the timeout. The same byte value, 126, is
 * CancelResponse's header, so it identifies this message only when a request is expected.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class GetEnvironmentReportRequest
    {
        #region Constants

        public const byte CommandByte = 126;

        #endregion

        public GetEnvironmentReportRequest(int operationTimeout)
        {
            OperationTimeout = operationTimeout;
        }

        public GetEnvironmentReportRequest(BinaryReader reader)
        {
            OperationTimeout = reader.ReadInt32();
        }

        #region Public properties

        public int OperationTimeout { get; private set; }

        #endregion
        
        public void Write(BinaryWriter writer)
        {
            writer.Write(GetEnvironmentReportRequest.CommandByte);
            writer.Write(OperationTimeout);
        }
    }
}
