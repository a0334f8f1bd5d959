namespace Elteno.Dxp.Data.Computations
{
	using Elteno.Dxp.Internal;

	/// <summary>
	///	Enum of the available methods in the aggregation framework
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class DataMethodCategory
	{
		/// <summary>
		/// Aggregation method
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly DataMethodCategory AggregationMethod = new DataMethodCategory();
		/// <summary>
		/// Column method
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly DataMethodCategory ColumnMethod = new DataMethodCategory();
		/// <summary>
		/// Used by the swivel mechanism
		/// </summary>	
		internal static readonly DataMethodCategory NavigationMethod = new DataMethodCategory();
		/// <summary>
		/// Constructor.
		/// </summary>
		private DataMethodCategory()
		{ }
	}
}
