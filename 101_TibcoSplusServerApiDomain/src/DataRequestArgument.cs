/*
 * Gives each request argument a string Id.
 */
namespace Tibco.SplusServer.Api.Domain
{
	public interface DataRequestArgument
	{
		string Id { get; }
	}
}
