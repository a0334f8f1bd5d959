/*
 * Base for a result value paired with the SerializationType that says how it is encoded.
 * Subclasses return the value itself through Value, which is typed as object so the binary and
 * SPXML forms share one interface.
 */
using Tibco.SplusServer.Api.Domain.Binary;
using Tibco.SplusServer.Api.Domain.Converter;

namespace Tibco.SplusServer.Api.Domain.Representation
{
    public abstract class AbstractValueRepresentation : ValueRepresentation
    {
        private SerializationType serializationType;

        protected AbstractValueRepresentation(SerializationType  serializationType)
        {
            this.serializationType = serializationType;
        }

        public SerializationType SerializationType
        {
            get
            {
                return serializationType;
            }
        }

        public abstract object Value
        {
            get;
        }
    }
}
