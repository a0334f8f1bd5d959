/*
 * Empty reply to a cancel request; its Write puts nothing on the stream, not even a header byte.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    internal class CancelMdxQueryResponse : Response
    {
        public override void Write(BinaryWriter writer) {}
	}
}
