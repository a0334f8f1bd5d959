namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Identifies that kind of table. The table has a type regardless of its <see cref="DataViewType"/>.
	/// </summary>
	internal enum DataTableType
	{
		/// <summary>
		/// An ordinary, imported table in the data pipeline.
		/// </summary>
		Imported = 0,

		/// <summary>
		/// An aggregated table in the data pipeline.
		/// </summary>
		Aggregated = 1,

		/// <summary>
		/// A calculated table in the data pipeline.
		/// </summary>
		Calculated = 2,

		/// <summary>
		/// A table that is external to the data pipeline, for example a statistical model.
		/// </summary>
		External = 3
	}
}
