/*
 * Tests whether an element count fits the clustering queue, giving back service options, and runs
 * a job delegate through the queue. Both return a queue status.
 */
namespace Elteno.Dxp.Data.Computations.Clustering
{
	internal interface IHierarchicalClusteringQueueService
	{
		HierarchicalClusteringQueueStatus TestSize(int elementCount, out HierarchicalClusteringOptions serviceOptions);
		HierarchicalClusteringQueueStatus WaitAndExecute(HierarchicalClusteringQueueJob job);
	}
}
