using System;

using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.Clustering
{
	/// <summary>
	/// Result statuses of clustering operations
	/// </summary>
	[Serializable]
	[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
	[PersistenceVersion(6, 0)]
	public enum HierarchicalClusteringStatus
	{
		/// <summary>
		/// Success.
		/// </summary>
		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		Success = 0,
		/// <summary>
		/// Operation canceled.
		/// </summary>
		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		ProgressCancel = 1,
		/// <summary>
		/// Insufficient value count.
		/// </summary>
		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		TooFewRows = -1,
		/// <summary>
		/// Insufficient memory.
		/// </summary>
		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		NotEnoughFreeMemory = -3,

		/// <summary>
		/// Infinite distance found.
		/// </summary>
		[ApiVersion("3.1.0", Status = ScriptApiStatus.Released)]
		InfiniteDistance = -4
	}
}
