namespace Elteno.Dxp.Data
{
	using System.Collections.Generic;

	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Transformations;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// The data visualizations are associated with this interface.
	/// The actual object can be the DataTable object or a filtered data table.
	/// </summary>
	internal interface IDataTable
	{
		/// <summary>
		/// Gets the name of the table.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets the total number of non-system columns in this table.
		/// </summary>
		/// <remarks>
		/// This number will typically include columns containing calculations, result columns from predictive modeling, etc.
		/// Please note that any columns that are marked with a "IsSystem" property of true will not be included in this count.
		/// </remarks>
		int ColumnCount { get; }

		/// <summary>
		/// Gets the method registry associated with the table.
		/// </summary>
		IMethodRegistry MethodRegistry { get; }

		/// <summary>
		/// Gets the global method registry.
		/// </summary>
		GlobalMethodRegistry GlobalMethodRegistry { get; }

		/// <summary>
		/// Gets the property registry for the table.
		/// </summary>
		IDataPropertyRegistry PropertyRegistry { get; }

		/// <summary>
		/// Gets a value indicating whether queries should not be aggregated.
		/// </summary>
		bool SupportsUnaggregatedQueries { get; }

		/// <summary>
		/// Gets the current CxxSession.
		/// </summary>
		CxxSession CxxSession { get; }

		/// <summary>
		/// Gets the column with the specified name.
		/// </summary>
		/// <param name="name">The name of the column.</param>
		/// <returns>The column, if any matches the name.</returns>
		IDataColumn this[string name] { get; }

		/// <summary>
		/// Gets the column at the specified index.
		/// </summary>
		/// <param name="index">The index of the column.</param>
		/// <returns>The column.</returns>
		IDataColumn this[int index] { get; }

		/// <summary>
		/// Checks if the table contains a column with the specified name.
		/// </summary>
		/// <param name="name">The name of the column.</param>
		/// <returns>True if the column exists.</returns>
		bool Contains(string name);

		/// <summary>
		/// Returns all columns whose name matches the search expression
		/// </summary>
		/// <param name="searchString">The search string to use</param>
		/// <returns>Collection of matching rows</returns>
		/// <remarks>Typedata should be processed by a search expression parser earlier in the pipe....</remarks>
		IEnumerable<IDataColumn> FindAll(string searchString);

		/// <summary>
		/// Creates a preview table on the table, with at most the specified requested number of rows.
		/// </summary>
		/// <param name="requestedRowCountHint">The requested row count. A negative value will request all rows.</param>
		/// <returns>The preview table.</returns>
		PreviewTable CreatePreviewTable(int requestedRowCountHint);

		/// <summary>
		/// Attempts to get the column with the specified name.
		/// </summary>
		/// <param name="name">The name of the column.</param>
		/// <param name="column">The column, if it exists; otherwise, null.</param>
		/// <returns>True if a column with the specified name exists.</returns>
		bool TryGetColumn(string name, out IDataColumn column);

		/// <summary>
		/// Check if a column name is valid. Note that a column name is valid if there is no other
		/// column with the same name, i.e. if a column is calculated from the column with the same name that column will be removed
		/// and then the column name is valid.
		/// </summary>
		/// <param name="name">The name to check.</param>
		/// <returns>True if a column with the specified name can be added to the table.</returns>
		bool IsValidColumnName(string name);
	}
}
