/*
 * Decodes a binary server response into a BinaryDataResult. The bytes must start with the protocol
 * prefix and give a part count of exactly 2. Next comes a part with Id "SplusDataResult" holding
 * UTF-8 XML, then a part with Id "SerializedResult" holding the payload. Any other layout raises
 * InvalidDataException.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace Tibco.SplusServer.Api.Domain.Binary
{
    public class BinaryResultSerializer
    {
        public static BinaryDataResult Deserialize(byte[] byteArray)
        {
            int offset = 0;

            if (!BinarySerializationProtocol.isBinarySerialized(byteArray))
            {
                throw new InvalidDataException("Invalid Prefix for the serialized stream");
            }

            offset += BinarySerializationProtocol.PREFIX.Length;

            // A response has no result-type byte, unlike a request, so the part count follows the
            // prefix directly.
            byte noOfParts = byteArray[offset++];

            if (noOfParts != 2)
            {
                throw new InvalidDataException("Invalid number of parts - " + noOfParts);
            }

            // ReadArgument moves this offset past each part it reads, so the second call starts
            // where the first one ended.
            int currentPartRef = offset;

            BinaryArgument resultPart = BinarySerializationProtocol.ReadArgument(byteArray, ref currentPartRef);
            if (!"SplusDataResult".Equals(resultPart.Id))
            {
                throw new InvalidDataException("Invalid first part Id - " + resultPart.Id);
            }
            SplusDataResult splusDataResult = DeserializeResponse<SplusDataResult>(new MemoryStream(resultPart.SerializedData));

            BinaryArgument serializedDataPart = BinarySerializationProtocol.ReadArgument(byteArray, ref currentPartRef);

            if (!"SerializedResult".Equals(serializedDataPart.Id))
            {
                throw new InvalidDataException("Invalid second part Id - " + serializedDataPart.Id);
            }

            return new BinaryDataResult(splusDataResult, serializedDataPart.SerializationType, serializedDataPart.SerializedData);
        }

        private static TOut DeserializeResponse<TOut>(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TOut));
            StreamReader reader = new StreamReader(stream, GetEncoding());

            // An empty first part yields default(TOut) instead of an XML parse error.
            if (reader.Peek() == -1)
            {
                return default(TOut);
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            // With DTD processing prohibited and no resolver, a document that carries a DTD is
            // rejected and no external resources are fetched.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return (TOut)serializer.Deserialize(XmlReader.Create(reader, settings));
        }

        private static Encoding GetEncoding()
        {
            return Encoding.GetEncoding("UTF-8");
        }
    }
}
