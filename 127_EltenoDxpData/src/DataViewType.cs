namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a table's context in the data engine.
	/// </summary>
	/// <remarks>
	/// Each <see cref="DataTable"/> has a type making it possible to find a table operating in some specific context.
	/// </remarks>
	internal enum DataViewType
	{
		/// <summary>
		/// The table is used as the outer table in a data queries.
		/// </summary>
		Outer = 0,

		/// <summary>
		/// The table is used as the inner table in a data queries.
		/// </summary>
		Inner = 1,

		/// <summary>
		/// The table is used for producing hierarchical data such as actual hierarchies constructed from columns.
		/// </summary>
		HierarchyTable = 2,

		/// <summary>
		/// The table is used for producing hierarchical data such as actual hierarchies constructed from columns,
		/// specifically for over aggregation expressions.
		/// </summary>
		HierarchyTableForOverExpressions = 3,

		/// <summary>
		/// The table is used for rule statistics.
		/// </summary>
		RuleStatistics = 4,

		/// <summary>
		/// The table is used for bar statistics.
		/// </summary>
		BarStatistics = 5,

		/// <summary>
		/// The table is used by a continuous color scale.
		/// </summary>
		ContinuousScaleTable = 6,

		/// <summary>
		/// The table is used to calculate information about the tables in <see cref="Pre50DataView"/> that originated from a statistics service.
		/// Due to the general confusion surfounding the use of outer/inner views this meditative type is used to be able to reason about what is going on.
		/// </summary>
		UnknownOrigin = 7,

		/// <summary>
		/// The table is being used to calculate properties for pre 5.0 outer views based on hierarchies
		/// </summary>
		ExternalHierarchy = 8,

		/// <summary>
		/// The table is being used to calculate properties for pre 5.0 inner views based on statistical output
		/// </summary>
		ExternalInnerView = 9,

		/// <summary>
		/// The table is being used to calculate properties for pre 5.0 outer views based on statistical output
		/// </summary>
		ExternalOuterView = 10,

		/// <summary>
		/// The table is used to maintain some 4.5 data views that can not be transferred to the new runtime in 5.0.
		/// </summary>
		Pre50DataView = 11,

		/// <summary>
		/// The table is a Feature Map view and will be handled by the table manager for scheduling.
		/// </summary>
		FeatureMap = 12
	}
}
