using System;

using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.Clustering
{
	/// <summary>
	/// The weight used to sort hierarchy items when there are children.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
	public enum HierarchicalClusteringOrderingWeight
	{
		/// <summary>
		/// The average rank of the input sorting columns are used when sorting the child nodes.
		/// </summary>
		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		InputAverageRank = 1,

		/// <summary>
		/// The average value of the input sorting columns are used when sorting the child nodes.
		/// </summary>
		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		AverageValue = 2
	}
}
