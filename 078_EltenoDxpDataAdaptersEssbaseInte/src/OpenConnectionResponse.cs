using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Response holding the connection handle. Write emits the OpenConnection header byte followed
    /// by the Int64 handle, but the reader constructor reads only the handle, so the header must
    /// already be consumed.
    /// </summary>
    internal class OpenConnectionResponse : Response
    {
        public const byte HeaderByte = (byte)ResponseHeaders.OpenConnection;

        public OpenConnectionResponse(Int64 handle)
        {
            ConnectionHandle = handle;
        }

        public OpenConnectionResponse(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
        }

        public Int64 ConnectionHandle { get; private set; }


        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);
            writer.Write(ConnectionHandle);
        }
    }
}
