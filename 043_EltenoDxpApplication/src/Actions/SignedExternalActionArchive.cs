/*
 * Holds an external action both as deserialized content and as the raw zip bytes that are hashed
 * and signed. Create(action) builds the zip: one content entry for the current version, one for
 * each compatibility version the action's endpoint supports, and a metadata.xml listing the
 * entries and saved versions. Create(pm, bytes, version) reverses this by reading metadata.xml,
 * picking a saved version no later in the supported order than the requested one, and
 * deserializing that entry. The trust hash covers the full zip bytes and is computed once, on
 * first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Xml;
using log4net;

namespace Elteno.Dxp.Application.Actions
{
    [Serializable]
    [NotPersisted]
    internal class SignedExternalActionArchive : ISerializable
    {
        internal const string ArchiveElementTypeExternalAction = "ExternalAction";

        private const string MetadataEntryName = "metadata.xml";

        private readonly SignedExternalActionContent signedExternalActionContent;
        /// <summary>
        /// The exact bytes the trust hash and signature cover.
        /// </summary>
        private readonly ChunkedArray<byte> contentBytes;
        /// <summary>
        /// Lazy so the hash over possibly large content is computed once and only when needed; it
        /// is not persisted, and the deserializing constructor recomputes it from the restored
        /// bytes.
        /// </summary>
        private readonly Lazy<Hash> trustHash;
        private readonly string fileFormatVersion;

        public SignedExternalActionArchive(SignedExternalActionContent signedExternalActionContent, ChunkedArray<byte> contentBytes, string fileFormatVersion)
        {
            this.signedExternalActionContent = signedExternalActionContent;
            this.contentBytes = contentBytes;
            trustHash = new Lazy<Hash>(ComputeTrustHash);
            this.fileFormatVersion = fileFormatVersion;
        }

        private SignedExternalActionArchive(SerializationInfo info, StreamingContext context)
        {
            signedExternalActionContent = (SignedExternalActionContent)info.GetValue("SignedExternalActionContent", typeof(SignedExternalActionContent));
            // Bytes are persisted as one flat array and re-chunked here.
            contentBytes = ChunkedArray<byte>.FromArray((byte[])info.GetValue("ContentBytes", typeof(byte[])));
            trustHash = new Lazy<Hash>(ComputeTrustHash);
            fileFormatVersion = info.GetString("FileFormatVersion");
        }

        public ExternalActionEntityMetaData GetTrustMetadata()
        {
            return new ExternalActionEntityMetaData(
                signedExternalActionContent.Name,
                ExternalAction.ActionIcon.IconTypeToSvg(signedExternalActionContent.IconType),  
                signedExternalActionContent.Description);
        }

        private Hash ComputeTrustHash()
        {
            return Hash.Compute(contentBytes);
        }

        public static SignedExternalActionArchive Create(PersistenceManager pm, ChunkedArray<byte> contentBytes, string fileFormatVersion)
        {
            using var stream = new ChunkedMemoryStream(contentBytes);
            // Reading has to start at the first byte of the zip.
            stream.Position = 0;
            using var zipFile = new ZipReader(stream);
            // Without a metadata entry the bytes are not treated as an archive and null is
            // returned.
            if (zipFile.ContainsEntry(MetadataEntryName))
            {
                using Stream metadataStream = zipFile.Stream4Entry(MetadataEntryName);
                FileMetadata metadata = (FileMetadata)SafeXmlHelper.Deserialize(
                    metadataStream,
                    DxpDocumentFileReader.GetMetadataSerializer());
                // Picks which saved format version to read; when none fits, this throws rather
                // than returning null.
                string validSignatureVersion = GetValidSignatureVersion(
                    metadata.CompatibilityVersion,
                    fileFormatVersion, FileMetadata.AllValidActionSignatureVersions);
                if (validSignatureVersion != null)
                {
                    // Locates the content entry for the chosen version through the metadata
                    // entries that SerializeMetaData wrote.
                    string externalActionEntryPath = metadata.FindEntry(
                        ArchiveElementTypeExternalAction,
                        validSignatureVersion,
                        "external_action.xml");
                    using (Stream externalActionStream = zipFile.Stream4Entry(externalActionEntryPath))
                    {
                        SignedExternalActionContent contentValue = (SignedExternalActionContent)
                            pm.DeserializePersistedGraph(externalActionStream, new DeserializationContext { State = 0 });
                        // The archive records the version actually read, which can be older than
                        // the one requested.
                        return new SignedExternalActionArchive(contentValue, contentBytes, validSignatureVersion);
                    }
                }
            }

            return null;
        }

        internal static string GetValidSignatureVersion(string availableVersions, string desiredVersion, List<string> orderedSupportedVersions)
        {
            // Only versions up to and including the desired one in the ordered list are
            // considered; if the desired version is absent, IndexOf gives -1, nothing is
            // considered and the method throws.
            var versionsToConsider = orderedSupportedVersions.Take(orderedSupportedVersions.IndexOf(desiredVersion) + 1);
            var suportedVersions =  new HashSet<string>(availableVersions.Split(';'));
            
            // Example: with ordered list A, B, C, D, desired C and available "A;D", the versions
            // A, B and C are considered and only A is available, so A is returned; with available
            // "A;C;D" the result is C.
            string validVersion = versionsToConsider.LastOrDefault(version => suportedVersions.Contains(version));
            if (string.IsNullOrEmpty(validVersion))
            {
                throw new ArgumentException("Can't find a valid signature version");
            }
            return validVersion;
        }

        public static SignedExternalActionArchive Create(ExternalAction action)
        {
            // Writes one content entry per compatibility version, each built for that version;
            // TrySerialize skips versions the endpoint cannot serialize to, so they are absent
            // from the saved list.
            void SerializeCompatibilityVersions(
                ExternalAction externalAction,
                List<string> savedVersions,
                List<Content> contents,
                ZipWriter zipWriter)
            {
                foreach (var kvPair in PersistenceVersionAttribute.CompatibilityVersions)
                {
                    var version = kvPair.Value;
                    var fileFormatVersion = kvPair.Key;
                    var externalActionContent = externalAction.CreateSignedExternalActionContent(version, fileFormatVersion);
                    externalActionContent.TrySerialize(fileFormatVersion, version, savedVersions, contents, zipWriter);
                }
            }

            using var ms = new ChunkedMemoryStream();
            // The current-version content is the one kept in memory; it is also written first, so
            // it heads the saved-version list.
            var signedExternalActionContent = action.CreateSignedExternalActionContent(PersistenceVersionAttribute.Current, FileMetadata.CurrentFileFormatVersion);
            ChunkedArray<byte> contentBytes;
            // leaveOpen keeps the memory stream usable after the writer is disposed; the bytes are
            // taken only after this block ends, so everything the writer emits on disposal is
            // included.
            using (var zipWriter = new ZipWriter(ms, leaveOpen: true))
            {
                var savedVersions = new List<string>();
                var contents = new List<Content>();
                signedExternalActionContent.TrySerialize(
                    FileMetadata.CurrentFileFormatVersion, 
                    PersistenceVersionAttribute.Current,
                    savedVersions,
                    contents,
                    zipWriter);
                SerializeCompatibilityVersions(action, savedVersions, contents, zipWriter);
                // Metadata goes last because it lists every content entry and version collected by
                // the preceding writes.
                SerializeMetaData(contents, savedVersions, zipWriter);
            }

            contentBytes = ms.ToChunkedArray();
            return new SignedExternalActionArchive(signedExternalActionContent, contentBytes, FileMetadata.CurrentFileFormatVersion);
        }

        public static void SerializeMetaData(
            List<Content> contentList,
            List<string> savedVersions,
            ZipWriter zipWriter)
        {
            XmlSerializer metaDataSerializer = DxpDocumentFileReader.GetMetadataSerializer();
            FileMetadata fileMetadata = new FileMetadata
            {
                Contents = contentList.ToArray(),
                CompatibilityVersion = string.Join(";", savedVersions)
            };

            using Stream metadataStream = zipWriter.Stream4Entry(MetadataEntryName);
            metaDataSerializer.Serialize(metadataStream, fileMetadata);
        }

        #region ISerializable

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("SignedExternalActionContent", signedExternalActionContent);
            info.AddValue("ContentBytes", contentBytes.ToArray());
            info.AddValue("FileFormatVersion", fileFormatVersion);
        }

        #endregion

        public ITrustSignature CreateSignature(SigningService signingService)
        {
            // The signature covers a manifest holding the archive's digest under the container
            // entry name, so any change to the zip bytes changes what the signature must match.
            AsicManifest asicManifest = AsicManifest.FromDigestValue(TrustHash.DigestValue, SignedExternalAction.AsiceContainerEntryExternalAction);
            return signingService.CreateSignature(asicManifest);
        }

        public Hash TrustHash
        {
            get { return trustHash.Value; }
        }
        public ChunkedArray<byte> ContentBytes
        {
            get { return contentBytes; }
        }
        public SignedExternalActionContent SignedExternalActionContent
        {
            get { return signedExternalActionContent; }
        }

        public string FileFormatVersion
        {
            get { return fileFormatVersion; }
        }
    }
}
