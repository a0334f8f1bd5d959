/*
 * Frames an object graph as a GZip-compressed, length-prefixed block. Serialize writes the object
 * as XML into memory, compresses it into a second buffer, then writes an 8-byte little-endian
 * length followed by the compressed bytes. Deserialize reads that length and exactly that many
 * bytes, decompresses them and hands the XML to XmlFormatter. Both directions pass the same
 * StreamingContext, which is StreamingContextStates.Other unless one is given.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using SFXML = Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence
{
    internal sealed class NotBinaryFormatter
    {
        private readonly StreamingContext context;

        public NotBinaryFormatter()
        {
            context = new StreamingContext(StreamingContextStates.Other);
        }

        public NotBinaryFormatter(StreamingContext context)
        {
            this.context = context;
        }

        public object Deserialize(Stream serializationStream)
        {
            long length = ReadLengthField(serializationStream);
            // The length must lie between 1 and int.MaxValue, so the (int) cast when copying the
            // bytes keeps the full value.
            if (length > int.MaxValue)
            {
                throw new InvalidOperationException("Length larger than 2 GB not yet implemented");
            }

            if (length < 1)
            {
                throw new InvalidOperationException("Length too small");
            }

            byte[] arr = serializationStream.ReadSpecificLength(length);

            using (var source = new ChunkedMemoryStream())
            {
                source.Write(arr, 0, (int)length);
                source.Seek(0, SeekOrigin.Begin);

                using (var destination = new ChunkedMemoryStream())
                {
                    // leaveOpen is true, so disposing the GZip stream leaves source open; the
                    // outer using block disposes it.
                    using (var gzipStream = new GZipStream(source, CompressionMode.Decompress, true))
                    {
                        gzipStream.CopyTo(destination);
                    }

                    // Rewinds the buffer so XmlFormatter reads from its start.
                    destination.Seek(0, SeekOrigin.Begin);
                    return SFXML.XmlFormatter.Deserialize(destination, context);
                }
            }
        }

        public void Serialize(Stream serializationStream, object value)
        {
            using (var source = new ChunkedMemoryStream())
            {
                SFXML.XmlFormatter.Serialize(source, value, context);
                source.Seek(0, SeekOrigin.Begin);

                using(var destination = new ChunkedMemoryStream())
                {
                    // The GZip stream must be disposed before destination.Length is read, because
                    // disposal writes the final compressed block. leaveOpen keeps destination
                    // usable afterwards.
                    using (var compressStream = new GZipStream(destination, CompressionMode.Compress, true))
                    {
                        source.CopyTo(compressStream);
                    }

                    destination.Seek(0, SeekOrigin.Begin);
                    // The prefix counts the compressed bytes, not the XML bytes.
                    WriteLengthField(serializationStream, destination.Length);
                    destination.CopyTo(serializationStream);
                    serializationStream.Flush();
                }
            }
        }

        /// <summary>
        /// Writes the low byte first. Example: a length of 300 becomes 2C 01 00 00 00 00 00 00.
        /// </summary>
        private static void WriteLengthField(Stream stream, long length)
        {
            var lengthField = new byte[8];

            for (int i = 0; i < lengthField.Length; i++)
            {
                lengthField[i] = (byte)(length & 0xff);
                length >>= 8;
            }

            stream.Write(lengthField, 0, lengthField.Length);
        }

        /// <summary>
        /// Reads the bytes from last to first, shifting each one in. Example: 2C 01 00… gives
        /// 0x012C = 300.
        /// </summary>
        private static long ReadLengthField(Stream stream)
        {
            byte[] arr = stream.ReadSpecificLength(8);
            long value = 0;

            for (int i = arr.Length - 1; i >= 0; i--)
            {
                value <<= 8;
                value |= arr[i];
            }

            return value;
        }
    }
}
