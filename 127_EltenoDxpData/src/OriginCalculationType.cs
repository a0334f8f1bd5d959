using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Records which kind of computation produced a calculated origin. It is not persisted.
	/// </summary>
	[Serializable]
	[NotPersisted]
	internal enum OriginCalculationType
	{
		DataRelationships,
		ExternalDendrogramHierarchy,
		PostAggregatingCategoryIndex,
		/// <summary>
		/// This origin type is for cases where there is no more specific origin, but the
		/// computation uses the "within" keyword.
		/// </summary>
		OverExpressions,
		KMeans,
		LineSimilarity,
		DataCorrelationInsight,
		/// <summary>
		/// This origin type is for cases where there is no more specific origin, but the
		/// computation uses the "within" keyword with a "where" expression of a 2D Plot.
		/// </summary>
		Plot2DPanelWhere,
		DendrogramPruningColumn,
		ParentIdHierarchicalClusteringHierarchy,
		TrellisColumn
	}
}
