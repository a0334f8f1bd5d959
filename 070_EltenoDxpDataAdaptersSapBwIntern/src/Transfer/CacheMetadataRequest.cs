/*
 * Carries a request to store serialized cube metadata for a connection handle, catalog and cube.
 * Write emits a command byte and then the fields. The reading constructor starts at the connection
 * handle, so the caller must consume the command byte before passing the reader in. Field order
 * must stay the same in Write and in the reading constructor.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class CacheMetadataRequest
    {
        #region Constants

        public const byte CommandByte = 12;

        #endregion

        public CacheMetadataRequest(Int64 connectionHandle, String catalogName, String cubeName, String keyDate, bool sapBwDimensions, String serializedMetadata)
        {
            ConnectionHandle = connectionHandle;
            CatalogName = catalogName;
            CubeName = cubeName;
            // Blank or whitespace key dates are stored as null. Write turns null into an empty
            // string, and the reader maps that empty string back to null, so "no key date"
            // survives a round trip.
            KeyDate = String.IsNullOrWhiteSpace(keyDate) == true ? null : keyDate;
            SapBwDimensions = sapBwDimensions;
            SerializedMetadata = serializedMetadata;
        }

        public CacheMetadataRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            CatalogName = reader.ReadString();
            CubeName = reader.ReadString();

            String keyDate   = reader.ReadString();
            KeyDate          = String.IsNullOrWhiteSpace(keyDate) == true ? null : keyDate;

            SapBwDimensions    = reader.ReadBoolean();
            SerializedMetadata = reader.ReadString();
        }

        #region Public properties

        public Int64 ConnectionHandle { get; private set; }

        public String CatalogName { get; private set; }

        public String CubeName { get; private set; }
        
        public String KeyDate { get; private set; }
        
        public bool SapBwDimensions { get; private set; }

        public String SerializedMetadata { get; private set; }

        #endregion
        
        public void Write(BinaryWriter writer)
        {
            writer.Write(CacheMetadataRequest.CommandByte);

            writer.Write(ConnectionHandle);
            // Null strings are written as empty because BinaryWriter.Write(string) rejects null.
            // They come back as empty strings, not null.
            writer.Write(CatalogName ?? String.Empty);
            writer.Write(CubeName ?? String.Empty);
            writer.Write(KeyDate ?? String.Empty);
            writer.Write(SapBwDimensions);
            writer.Write(SerializedMetadata ?? String.Empty);
        }
    }
}
