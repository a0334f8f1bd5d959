namespace Elteno.Dxp.Data
{
	using System;

	using Elteno.Dxp.Framework.Persistence;

	/// <summary>
	/// Enum representing different aggregation behavior.
	/// </summary>
	[PersistenceVersion(2, 0)]
	internal enum DataViewAggregationBehavior
	{
		/// <summary>
		/// Use table type and structure information to determine how to act.
		/// </summary>
		Auto,

		/// <summary>
		/// A "real" aggregation is performed.
		/// </summary>
		Aggregate,

		/// <summary>
		/// Aggregation is avoided.
		/// </summary>
		DoNotAggregate,
	}
}
