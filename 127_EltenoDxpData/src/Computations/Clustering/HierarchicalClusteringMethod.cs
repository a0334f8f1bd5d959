/*
 * Linkage methods for hierarchical clustering, numbered from 1 so that no member has the default
 * value 0. The enum is public, persisted and released to scripts, so its names and numbers must
 * stay as they are.
 */
using System;

using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.Clustering
{
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
	public enum HierarchicalClusteringMethod
	{
		/// <summary>
		/// Because 0 is not assigned, default(HierarchicalClusteringMethod) names no method.
		/// </summary>
		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		UPGMA = 1,

		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		WPGMA = 2,

		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		WardsMethod = 3,

		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		SingleLinkage = 4,

		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		CompleteLinkage = 5
	}
}
