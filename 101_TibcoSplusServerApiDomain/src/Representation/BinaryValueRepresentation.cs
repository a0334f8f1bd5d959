/*
 * Wraps raw result bytes with the SerializationType they were encoded with; Value returns the
 * stored array as it is, without decoding it.
 */
using Tibco.SplusServer.Api.Domain.Binary;
using Tibco.SplusServer.Api.Domain.Converter;

namespace Tibco.SplusServer.Api.Domain.Representation
{
    public class BinaryValueRepresentation : AbstractValueRepresentation
    {
	    private byte[] value;

	    public BinaryValueRepresentation(SerializationType serializationType, byte[] value) : base(serializationType)
	    {
		    this.value = value;
	    }

        public override object Value
        {
            get
            {
                return value;
            }
        }
    }
}
