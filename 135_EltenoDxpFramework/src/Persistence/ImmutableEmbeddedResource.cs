using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// This class is immutable and thread-safe.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Instances of this type are thread-safe, meaning that it is always valid to operate on one instance
    /// from multiple threads concurrently.
    /// </para>
    /// </remarks>
    [Serializable]
    [DocumentModel.Immutable]
    [PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
    [ActionModsApi("2.0", ActionModsApproval.Approved, ActionModCapability.Public, "Serialization/deserialization not applicable in scripts.", false, null,
        ActionModsApiAttribute.TransactionMode.Any, null, false, null)]
    public sealed class ImmutableEmbeddedResource : ISerializable
    {
        private readonly EmbeddedResource embeddedResource;
        private readonly string hash;

        /// <summary>
        /// Immutable embedded resource created from properties
        /// </summary>
        /// <param name="name">The name of the embedded resource.</param>
        /// <param name="content">The content (binary data).</param>
        [ApiVersion("3.1.0")]
        public ImmutableEmbeddedResource(string name, Stream content) : this(name, content.CopyTo)
        {
        }

        /// <summary>
        /// Creates an immutable embedded resource from properties
        /// </summary>
        /// <param name="name">The name of the embedded resource.</param>
        /// <param name="contentWriter">A method that writes the content (binary data).</param>
        [ApiVersion("3.3.0")]
        public ImmutableEmbeddedResource(string name, Action<Stream> contentWriter)
        {
            // The name may be null here; Encoding.UTF8.GetBytes below then throws, so only the
            // content writer is checked explicitly.
            Robustness.ValidateArgumentNotNull(nameof(contentWriter), contentWriter);
            embeddedResource = new EmbeddedResource(name);

            // The hash covers the UTF-8 name bytes followed by the content, so equal content under
            // different names gives different hashes.
            using(var hashAlgorithm = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.Sha1))
            {
                var contentName = Encoding.UTF8.GetBytes(name);
                hashAlgorithm.TransformBlock(contentName, 0, contentName.Length, null, 0);

                // The writer sees only the hashing wrapper, so every byte it writes both reaches
                // the embedded stream and is fed to the hash.
                using(Stream embeddedStream = embeddedResource.OpenWrite())
                using(var hashStream = new HashStream(embeddedStream, hashAlgorithm))
                    contentWriter(hashStream);

                // Finalize only after the using blocks have closed the streams, so every written
                // byte is in the hash before Hash is read.
                hashAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

                // SHA-1 gives 20 bytes, formatted as 40 uppercase hex characters.
                hash = FormatBytes(hashAlgorithm.Hash);
            }

            // The content hash becomes the resource's identifier, so resources with the same name
            // and content share an identifier.
            embeddedResource.SetUniqueIdentifier(hash);
        }

        /// <summary>
        /// Creates an immutable embedded resource from a <see cref="System.IO.Stream"/> implemeneted by <paramref name="contentWriter"/>.
        /// </summary>
        /// <param name="contentWriter">A method that writes the content (binary data).</param>
        [ApiVersion("3.3.0")]
        public ImmutableEmbeddedResource(Action<Stream> contentWriter) : this(string.Empty, contentWriter)
        {

        }

        /// <summary>
        /// Shares the same underlying EmbeddedResource; no bytes are copied, which relies on the
        /// content never changing after construction.
        /// </summary>
        private ImmutableEmbeddedResource(ImmutableEmbeddedResource other)
        {
            hash = other.hash;
            embeddedResource = other.embeddedResource;
        }

        private ImmutableEmbeddedResource(SerializationInfo info, StreamingContext context)
        {
            embeddedResource = (EmbeddedResource)info.GetValue("EmbeddedResource", typeof(EmbeddedResource));

            // Older serialized data has no "Hash" entry; the hash is then recomputed the same way
            // as at construction, name bytes first and then content.
            if (HasSerializationEntry(info, "Hash"))
                hash = info.GetString("Hash");
            else
            {
                // Backwards compatibility, hash is generated from embedded stream for existing binaries.
                using(var hashAlgorithm = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.Sha1))
                {
                    var contentName = Encoding.UTF8.GetBytes(embeddedResource.Name);
                    hashAlgorithm.TransformBlock(contentName, 0, contentName.Length, null, 0);

                    using(Stream embeddedStream = embeddedResource.OpenRead())
                    using(var hashStream = new HashStream(null, hashAlgorithm))
                        embeddedStream.CopyTo(hashStream);

                    hashAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

                    hash = FormatBytes(hashAlgorithm.Hash);
                }
            }
        }

        private ImmutableEmbeddedResource(XmlElement xmlElement, Stream content)
        {
            // The name is encoded with XmlStringConvert.Encode when saving and decoded here on
            // reading.
            string name = XmlStringConvert.Decode(xmlElement.GetAttribute("Name"));

            embeddedResource = new EmbeddedResource(name);
            using (var stream = embeddedResource.OpenWrite())
                content.CopyTo(stream);

            // The stored hash is taken as is and is not checked against the content; if the
            // attribute is absent, GetAttribute returns an empty string.
            hash = xmlElement.GetAttribute("Hash");
        }

        /// <summary>
        /// The name.
        /// </summary>
        public string Name
        {
            [ApiVersion("3.1.0")]
            get
            {
                return embeddedResource.Name;
            }
        }

        /// <summary>
        /// The unique hash for the embedded resource.
        /// </summary>
        internal string Hash
        {
            get
            {
                return hash;
            }
        }

        /// <summary>
        /// Opens and returns a read-only stream of the binary content.
        /// </summary>
        [ApiVersion("3.1.0")]
        public Stream OpenRead()
        {
            return embeddedResource.OpenRead();
        }

        /// <summary>
        /// Do NOT call this method, it is only placed here in order to enable serialization. Calling this
        /// method directly may result in undefined behavior.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        [ApiVersion("3.1.0")]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Both entries are written so that the deserialization constructor can skip
            // recomputing the hash.
            info.AddValue("Hash", hash);
            info.AddValue("EmbeddedResource", embeddedResource);
        }

        /// <summary>
        /// Restore an immutable embedded resource from a stream
        /// </summary>
        /// <param name="stream">The stream to read the memory-mapped embedded resource from.</param>
        /// <returns>null of nothing was deserialized, instance otherwise.</returns>
        internal static ImmutableEmbeddedResource Read(Stream stream)
        {
            using (var zipReader = new ZipReader(stream, false))
            {
                XmlDocument metadata = null;

                using (var metastream = zipReader.Stream4Entry("metadata.xml"))
                    metadata = SafeXmlHelper.LoadXmlDocument(metastream);

                var xmlElement = metadata.SelectSingleNode("/EmbeddedResource") as XmlElement;
                // If the root element is not EmbeddedResource, the content entry is never opened
                // and null is returned.
                if (xmlElement != null)
                {
                    using (var contentStream = zipReader.Stream4Entry("content.blob"))
                    {
                        return new ImmutableEmbeddedResource(xmlElement, contentStream);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Duplicates the instance
        /// </summary>
        /// <returns>A new, identical instance</returns>
        internal ImmutableEmbeddedResource Duplicate()
        {
            return new ImmutableEmbeddedResource(this);
        }

        /// <summary>
        /// Save the object to a stream
        /// </summary>
        /// <param name="stream">The stream to save the object into</param>
        internal void Save(Stream stream)
        {
            // Entry names and layout must match what Read expects.
            using (var zipWriter = new ZipWriter(stream))
            {
                using (var metastream = zipWriter.Stream4Entry("metadata.xml"))
                    SaveMetadataToXml(metastream);

                using (var contentStream = zipWriter.Stream4Entry("content.blob"))
                {
                    using (var embeddedStream = OpenRead())
                    {
                        embeddedStream.CopyTo(contentStream);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the blob to a <see cref="Stream"/>.
        /// </summary>
        /// <param name="stream">The stream.</param>
        internal void WriteToStream(Stream stream)
        {
            using (Stream embeddedStream = embeddedResource.OpenRead())
                embeddedStream.CopyTo(stream);
        }

        /// <summary>
        /// Example: bytes { 0x0A, 0xFF } give "0AFF".
        /// </summary>
        private static string FormatBytes(byte[] bytes)
        {
            var result = new StringBuilder();

            for (var i = 0; i < bytes.Length; ++i)
                result.AppendFormat("{0:X2}", bytes[i]);

            return result.ToString();
        }

        /// <summary>
        /// A linear scan over the entries, used because SerializationInfo has no way to test for a
        /// key without throwing.
        /// </summary>
        private static bool HasSerializationEntry(SerializationInfo info, string entryName)
        {
            var enumerator = info.GetEnumerator();

            while (enumerator.MoveNext())
            {
                if (enumerator.Current.Name == entryName)
                    return true;
            }

            return false;
        }

        private void SaveMetadataToXml(Stream stream)
        {
            var settings = new XmlWriterSettings { Indent = true };

            using (var xmlWriter = XmlWriter.Create(stream, settings))
            {
                xmlWriter.WriteStartElement("EmbeddedResource");
                xmlWriter.WriteAttributeString("Name", XmlStringConvert.Encode(Name));
                xmlWriter.WriteAttributeString("Hash", Hash);
                xmlWriter.WriteEndElement();
            }
        }
    }
}
