/*
 * Lists the cluster actions that can be requested; Reschedule is the only one.
 */
namespace Tibco.SplusServer.Api.Domain.Cluster
{
	public enum Action
	{
		Reschedule
	}
}
