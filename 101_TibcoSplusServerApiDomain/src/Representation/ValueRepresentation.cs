/*
 * Pairs a value object with the SerializationType that tells how the value is encoded.
 */
using Tibco.SplusServer.Api.Domain.Binary;

namespace Tibco.SplusServer.Api.Domain.Representation
{
    public interface ValueRepresentation
    {
		SerializationType SerializationType { get; }
 		object Value { get; }
    }
}
