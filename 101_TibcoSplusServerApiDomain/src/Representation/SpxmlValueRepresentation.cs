/*
 * Wraps an already parsed SplusReturnValue and fixes the SerializationType to SPXML; Value returns
 * that object unchanged, so callers can cast it back.
 */
using Tibco.SplusServer.Api.Domain.Converter;

namespace Tibco.SplusServer.Api.Domain.Representation
{
    public class SpxmlValueRepresentation : AbstractValueRepresentation
    {
	    private SplusReturnValue splusReturnValue;

	    public SpxmlValueRepresentation(SplusReturnValue value) : base(Binary.SerializationType.SPXML)
	    {
		    splusReturnValue = value;
	    }

        public override object Value
        {
            get
            {
                return splusReturnValue;
            }
        }
    }
}
