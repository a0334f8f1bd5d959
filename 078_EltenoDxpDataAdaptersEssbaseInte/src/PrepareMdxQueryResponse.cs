using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Response carrying the query handle. Write emits the PrepareMdxQuery header byte and the
    /// Int64 handle, while the reader constructor reads only the handle and expects the header to
    /// be consumed already.
    /// </summary>
    internal class PrepareMdxQueryResponse : Response
    {
        public const byte HeaderByte = (byte)ResponseHeaders.PrepareMdxQuery;

        public PrepareMdxQueryResponse(Int64 handle)
        {
            QueryHandle = handle;
        }

        public PrepareMdxQueryResponse(BinaryReader reader)
        {
            QueryHandle = reader.ReadInt64();
        }

        public Int64 QueryHandle { get; private set; }


        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);
            writer.Write(QueryHandle);
        }
    }
}
