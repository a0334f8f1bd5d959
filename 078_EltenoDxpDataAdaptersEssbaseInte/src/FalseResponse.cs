using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Response message that is false-y.
    /// </summary>
    internal class FalseResponse : Response
    {
        /// <summary>
        /// Header byte for a bare negative reply that carries no body.
        /// </summary>
        public const byte HeaderByte = 125;

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);
        }
    }
}
