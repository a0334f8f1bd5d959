/*
 * Holds one named, already-serialized value to send to the server: the raw bytes, the
 * SerializationType tag that says how to read them, and an optional Id.
 */
namespace Tibco.SplusServer.Api.Domain.Binary
{
    public class BinaryArgument : DataRequestArgument
    {
	    private byte[] serializedData;
        private SerializationType serializationType;

        public BinaryArgument(string id, byte[] serializedData, SerializationType serializationType)
        {
		    this.Id = id;
		    this.serializedData = serializedData;
		    this.serializationType = serializationType;
        }

        /// <summary>
        /// Leaves Id null; the protocol writes a null id as a zero-length name, so it reads back as
        /// null.
        /// </summary>
        public BinaryArgument(byte[] serializedData, SerializationType serializationType)
            : this(null, serializedData, serializationType)
        {
        }

        public byte[] SerializedData
        {
            get
            {
                return serializedData;
            }
        }

	    public SerializationType SerializationType
	    {
            get
            {
		        return serializationType;
            }
	    }

        public string Id
        {
            get;
		    set;
        }
    }
}
