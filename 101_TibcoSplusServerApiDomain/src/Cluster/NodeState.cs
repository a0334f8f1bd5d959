/*
 * Lists whether a cluster node is started or stopped.
 */
namespace Tibco.SplusServer.Api.Domain.Cluster
{
	public enum NodeState
	{
		Started,
		Stopped
	}
}
