/*
 * Turns a BinaryDataRequest into the byte stream sent to the server. The stream holds the protocol
 * prefix, one byte for the result SerializationType, one byte for the argument count, and then
 * each argument as a part in list order.
 */
using System;
using System.IO;

namespace Tibco.SplusServer.Api.Domain.Binary
{
    public class BinaryRequestSerializer
    {
        public static byte[] Serialize(BinaryDataRequest request)
        {
            MemoryStream outputStream = new MemoryStream();
            try
            {
                outputStream.Write(BinarySerializationProtocol.PREFIX, 0, BinarySerializationProtocol.PREFIX.Length);
                outputStream.WriteByte((byte)(int)request.ResultSerializationType);
                outputStream.WriteByte((byte)request.Arguments.Count);
                foreach (BinaryArgument argument in request.Arguments)
                {
                    SerializeArgument(argument, outputStream);
                }
                return outputStream.ToArray();
            }
            catch (IOException e)
            {
                throw new InvalidDataException("Unable to deserialize the object", e);
            }
        }

        /// <summary>
        /// Each part goes through the shared BinarySerializationProtocol.SerializePart, so request
        /// parts and response parts use one layout.
        /// </summary>
        protected static void SerializeArgument(BinaryArgument arg, MemoryStream outputStream)
        {
                BinarySerializationProtocol.SerializePart(arg.Id, arg.SerializationType, arg.SerializedData, outputStream);
        }
    }
}
