using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object to describe cube outline meta data, to be deserialized when loading outline meta data from ICubeService.
    /// File <see cref="DimensionMetadata"/>, <see cref="GenerationMetadata"/>, and <see cref="OutlineMetadata"/>
    /// are referenced by both the Essbase9 Elteno data adapter for .NET (client) and the JEssbase9 stand-alone process (server-side).
    /// Ensure both versions are kept in sync.
    /// </summary>
    internal class LoadMetadataResponse : Response
    {
        public const byte HeaderByte = 3;

        /// <summary>
        /// Only the writing constructor sets this; a reader-built instance has none, so its Write
        /// fails.
        /// </summary>
        private readonly Action<BinaryWriter> metadataWriter;

        public LoadMetadataResponse(Action<BinaryWriter> metadataWriter)
        {
            this.metadataWriter = metadataWriter;
        }

        public LoadMetadataResponse(BinaryReader reader)
        {
            // NB: very performance-sensitive
            Metadata = new OutlineMetadata(reader);
        }

        public OutlineMetadata Metadata { get; private set; }

        public override void Write(BinaryWriter writer)
        {
            // The header is followed directly by the delegate's output with no length prefix, so
            // the reader must consume exactly that layout.
            writer.Write(HeaderByte);

            // NB: very performance-sensitive
            metadataWriter.Invoke(writer);
        }
    }
}
