using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Adapters {

	/// <summary>
	/// Categorizes the kind of function that can be applied during a query.
	/// </summary>
	[DataAccessApi]
	public enum DataAdapterMethodCategory {
		/// <summary>
		/// A function that operates on aggregate values (such as SUM) and typically requires a GROUP BY to function.
		/// </summary>
		Aggregation,

		/// <summary>
		/// A function that operates on a single column (such as UPPER) but does not affect the number of rows returned or the position of rows returned.
		/// </summary>
		Column
	}
}
