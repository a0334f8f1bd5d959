namespace Elteno.Dxp.Data
{
	using System.Collections.Generic;

	using Elteno.Dxp.Data.Cursors;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.Hub;
	using Elteno.Dxp.Data.Producers;
	using Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// A column implementation of a tree.
	/// </summary>
	internal interface IHierarchyColumnImpl
	{
		/// <summary>
		/// Gets a value indicating whether the structure of this hierarchy column requires that subinformation
		/// is fetched on demand in a lazy manner.
		/// </summary>
		bool IsPartialHierarchy { get; }

		/// <summary>
		/// Gets the hierarchy meta data information.
		/// </summary>
		IDataHierarchyMetaData MetaData { get; }

		/// <summary>
		/// Gets the expression the hierarchy column was created from (can be null).
		/// </summary>
		string Expression { get; }

		/// <summary>
		/// Gets the cxx hierarchy impl.
		/// </summary>
		CxxDataHierarchyImpl CxxDataHierarchyImpl { get; }

		/// <summary>
		/// Creates a new hierarchy cursor builder.
		/// </summary>
		/// <returns>The builder.</returns>
		IHierarchyCursorBuilder CreateHierarchyCursorBuilder();

		/// <summary>
		/// Builds a mapping between a node id and a path in the hierarchy of distinct data values for which the id leads.
		/// </summary>
		/// <param name="nodeIds">The ids for which to lookup the path.</param>
		/// <returns>The map.</returns>
		Dictionary<HierarchyNodeId, List<DistinctDataValue>> BuildNodeIdToPathMapping(HashSet<HierarchyNodeId> nodeIds);

		/// <summary>
		/// Enqueues a job for fetching the sub hierarchies on the application thread.
		/// </summary>
		/// <param name="nodeIds">Ids of the nodes for which to fetch sub hierarchies.</param>
		void EnqueueJobsToFetchMissingSubHierarchies(IList<HierarchyNodeId> nodeIds);

		/// <summary>
		/// Queries the view for the nodes in the path.
		/// </summary>
		/// <param name="path">The path of rows (one element for each sub-level in the path).</param>
		/// <returns>The view handle from the query.</returns>
		ViewHandle QueryForNodes(List<object> path);

		/// <summary>
		/// Queries the view for the hierarchical information and registers the partial tree structure to the cache.
		/// </summary>
		/// <param name="fetchedForests">The list of already fetched forest fragments.</param>
		void AddPartialHierarchyForests(List<Pair<PartialHierarchyNodeId, PartialHierarchyForest>> fetchedForests);

		/// <summary>
		/// Queries the view for the information necessary for the test, and registers the partial tree structure to the cache.
		/// </summary>
		/// <param name="nodeId">The node to fetch.</param>
		void FetchMissingSubHierarchiesOnApplicationThread(HierarchyNodeId nodeId);

		/// <summary>
		/// Marks the node as scheduled, so that concurrent calls to methods that might synchronously fetch
		/// missing partial structures don't cause repeated fetches.
		/// </summary>
		/// <param name="hierarchyNodeId">Node id to use.</param>
		void MarkNodeAsRetryingAndEnqueueJobToFetchMissingSubHierarchies(HierarchyNodeId hierarchyNodeId);
	}
}
