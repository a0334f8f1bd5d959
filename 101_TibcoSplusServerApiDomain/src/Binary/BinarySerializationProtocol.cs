/*
 * Defines the binary wire format shared by requests and responses: a fixed prefix that marks the
 * stream, followed by parts. Each part is one byte of id length, the id in UTF-8, one
 * SerializationType byte, a four-byte big-endian data length, and then the data. SerializePart
 * writes this layout and ReadArgument reads it back, advancing an offset the caller holds.
 */
using System;
using System.Text;
using System.IO;

namespace Tibco.SplusServer.Api.Domain.Binary
{
    public class BinarySerializationProtocol
    {
	    public static readonly byte[] PREFIX = new byte[] {(byte)0xDA, (byte)0xFE, (byte)0xBC };
	    public const byte PROTOCOL_VERSION = 0x0A;
	    public const String CONTENT_TYPE = "application/x-tibco-statsvcs-serialized";

	    /// <summary>
	    /// Checks only the prefix bytes; nothing after them is validated here.
	    /// </summary>
	    public static Boolean isBinarySerialized(byte[] byteArray)
	    {
		    if (byteArray.Length < PREFIX.Length)
		    {
			    return false;
		    }
		
		    for (int i = 0; i < BinarySerializationProtocol.PREFIX.Length; i++)
		    {
			    if (BinarySerializationProtocol.PREFIX[i] != byteArray[i])
			    {
				    return false;
			    }
		    }
		
		    return true;
	    }

	    internal static BinaryArgument ReadArgument(byte[] byteArray, ref int currentRef)
	    {
		    int offset = currentRef;

		    byte idLength = byteArray[offset++];

		    string id = null;

            // A zero length gives a null id, so a part written with an empty id reads back as
            // null.
            if (idLength > 0)
            {
                id = Encoding.UTF8.GetString(byteArray, offset, idLength);
			    offset += idLength;
    		}

		    SerializationType serializationType = (SerializationType) byteArray[offset++];

		    int length = GetInt(byteArray, offset);
            offset += 4;

            // Copies the data out, so the returned argument does not share the input array.
            byte[] b = new byte[length];

            Array.Copy(byteArray, offset, b, 0, length);

		    offset += length;

		    currentRef = offset;

		    return new BinaryArgument(id, b, serializationType);
	    }

	    /// <summary>
	    /// Reads four bytes, most significant first, e.g. 00 00 01 02 gives 1*256 + 2 = 258.
	    /// </summary>
	    private static int GetInt(byte[] b, int off)
	    {
		    return ((b[off+3] & 0xFF)) +
			    ((b[off+2] & 0xFF) << 8) +
			    ((b[off+1] & 0xFF) << 16) +
			    ((b[off] & 0xFF) << 24);
	    }

        internal static void SerializePart(String id, SerializationType serializationType, byte[] serializedData, MemoryStream outputStream)
	    {
            SerializePartId(outputStream, id);
            outputStream.WriteByte((byte)(int)serializationType);
		    outputStream.Write(intToByteArray(serializedData.Length), 0, 4);
		    outputStream.Write(serializedData, 0, serializedData.Length);
	    }

	    private static void SerializePartId(MemoryStream outputStream,  String id)
        {
            int idLength = 0;
            byte[] idarr = null;
            // Null and empty ids both write length 0 with no id bytes.
            if (!String.IsNullOrEmpty(id))
            {
                idarr = Encoding.UTF8.GetBytes(id);
                idLength = idarr.Length;
            }
            outputStream.WriteByte((byte )idLength);
            if (idLength > 0)
            {
                 outputStream.Write(idarr, 0, idarr.Length); 
            }
        }

	    /// <summary>
	    /// Inverse of GetInt: 258 becomes 00 00 01 02.
	    /// </summary>
	    protected static byte[] intToByteArray(int val) {
		    byte[] b = new byte[4];
		    b[3] = (byte) val;
		    b[2] = (byte) (val >> 8);
		    b[1] = (byte) (val >> 16);
		    b[0] = (byte) (val >> 24);
		    return b;
	    }	
    }
}
