/*
 * Response with header byte 9. The sender supplies a callback that writes the outline body after
 * the header, and the receiver parses that body with OutlineMetadata. Each instance uses only one
 * of the two paths.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// The response message that a consumer of this API can expect when requeslting load DAD.
    /// </summary>
    internal class LoadDesignatedAccountDimensionResponse : Response
    {
        public const byte HeaderByte = 9;

        private readonly Action<BinaryWriter> metadataWriter;

        public LoadDesignatedAccountDimensionResponse(Action<BinaryWriter> metadataWriter)
        {
            this.metadataWriter = metadataWriter;
        }

        public LoadDesignatedAccountDimensionResponse(BinaryReader reader)
        {
            Metadata = new OutlineMetadata(reader);
        }

        public OutlineMetadata Metadata { get; private set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            // On an instance built from a reader, metadataWriter is null, so call Write only on
            // one built with a callback.
            metadataWriter.Invoke(writer);
        }
    }
}
