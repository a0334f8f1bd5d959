/*
 * Describes a request whose arguments are read by index and which names the serialization format
 * wanted for its result.
 */
using Tibco.SplusServer.Api.Domain.Binary;

namespace Tibco.SplusServer.Api.Domain
{
	public interface DataRequest
	{
		/// <summary>
		/// Valid indexes run from zero to ArgumentCount minus one.
		/// </summary>
		DataRequestArgument getArgument(int index);

	    int ArgumentCount { get; }

		SerializationType ResultSerializationType { get; }

	}
}
