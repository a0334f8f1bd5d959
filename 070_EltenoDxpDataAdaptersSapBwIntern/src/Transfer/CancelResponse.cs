/*
 * A response made only of its header byte, with no payload after it on the stream.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class CancelResponse : Response
    {
        #region Constants

        public const byte HeaderByte = 126;

        #endregion

        public override void Write(BinaryWriter writer)
        {
            writer.Write(CancelResponse.HeaderByte);
        }
    }
}
