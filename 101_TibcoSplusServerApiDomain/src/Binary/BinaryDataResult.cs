/*
 * Carries a decoded binary response: the SplusDataResult read from the XML first part, plus the
 * raw bytes of the second part and the SerializationType needed to read them.
 * BinaryResultSerializer.Deserialize builds it and leaves the bytes undecoded.
 */
namespace Tibco.SplusServer.Api.Domain.Binary
{
    public class BinaryDataResult
    {
        private SplusDataResult splusDataResult;
        private SerializationType serializationType;
        private byte[] serializedData;

	    public BinaryDataResult(SplusDataResult splusDataResult, SerializationType serializationType, byte[] serializedData)
	    {
		    this.splusDataResult = splusDataResult;
		    this.serializationType = serializationType;
		    this.serializedData = serializedData;
	    }

        public SplusDataResult SplusDataResult
        {
            get
            {
                return splusDataResult;
            }
        }

        public SerializationType SerializationType
        {
            get
            {
                return serializationType;
            }
        }

        public byte[] SerializedData
        {
            get
            {
                return serializedData;
            }
        }

    }
}
