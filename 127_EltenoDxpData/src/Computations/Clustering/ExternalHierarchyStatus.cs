/*
 * Declares the job delegate that a clustering queue runs and the status codes that the queue
 * reports. The codes have explicit values, zero for success and negative for the two web player
 * element count limits, so reordering the members leaves the stored numbers unchanged.
 */
using Elteno.Dxp.Framework.Persistence;
using System;

namespace Elteno.Dxp.Data.Computations.Clustering
{
	internal delegate void HierarchicalClusteringQueueJob();

	/// <summary>
	/// Test status codes.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal enum HierarchicalClusteringQueueStatus
	{
		QueueSuccess = 0,

		WebPlayerUserElementCountLimitExceeded = -7,
		WebPlayerMaximumElementCountLimitExceeded = -8,
	}
}
