using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Response with no payload: Write emits only the True header byte.
    /// </summary>
    internal class TrueResponse : Response
    {
        public const byte HeaderByte = (byte)ResponseHeaders.True;

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);
        }
    }
}
