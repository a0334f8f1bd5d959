namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A column interface for accessing metadata and data values in a specific column.
	/// This is the interface reading data from the columns and reading metadata, while the IDataColumn is for production.
	/// </summary>
	[ApiVersion("2.0")]
	public interface IDataColumn
	{
		/// <summary>
		/// Gets a new instance of the column's properties.
		/// </summary>
		DataColumnProperties Properties { [ApiVersion("2.0")] get; }

		/// <summary>
		/// Gets the hierarchy associated with the column.
		/// </summary>
		DataHierarchy Hierarchy { [ApiVersion("2.0")] get; }

		/// <summary>
		/// Gets the columns weak enumerable rows.
		/// </summary>
		DataValueCollection RowValues { [ApiVersion("2.0")] get; }
	}
}
