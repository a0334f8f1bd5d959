/*
 * A response made only of its header byte, with no payload; the byte itself is the whole message.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class FalseResponse : Response
    {
        #region Constants

        public const byte HeaderByte = 124;

        #endregion

        public override void Write(BinaryWriter writer)
        {
            writer.Write(FalseResponse.HeaderByte);
        }
    }
}
