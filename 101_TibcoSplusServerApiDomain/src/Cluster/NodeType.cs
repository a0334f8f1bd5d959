/*
 * Lists the roles a cluster node can take, manager or worker.
 */
namespace Tibco.SplusServer.Api.Domain.Cluster
{
	public enum NodeType
	{
		Manager,
		Worker
	}
}
