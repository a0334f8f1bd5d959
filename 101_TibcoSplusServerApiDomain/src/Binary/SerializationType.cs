/*
 * Lists the serialization formats that a data request or value representation can declare.
 */
namespace Tibco.SplusServer.Api.Domain.Binary
{
	public enum SerializationType
	{
		RSerialize, SPXML, SBDF, DaldatroSerialize
	}
}
