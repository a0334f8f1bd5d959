/*
 * Similarity and distance measures for hierarchical clustering, numbered 1 to 8 with no zero
 * member, so the default value of the type is not a valid measure. The enum is public, persisted
 * and released to scripts, so its names and numbers must not change.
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
	public enum HierarchicalClusteringSimilarityDistanceMeasure
	{
		/// <summary>
		/// Every member has an explicit number, so reordering the declarations leaves stored values
		/// unchanged, and a new member needs a number that is not yet used.
		/// </summary>
		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		Correlation = 1,

		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		UnsignedCorrelation = 2,

		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		CosineCorrelation = 3,

		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		Tanimoto = 4,

		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		Euclidean = 5,

		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		CityBlock = 6,

		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		SquareEuclidean = 7,

		[ApiVersion("3.0.0", Status = ScriptApiStatus.Released)]
		HalfSquareEuclidean = 8
	}
}
