namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Interface to be used by sbdf and stdf data readers that also can read error values for each column.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IErrorProviderDataReader
	{
		/// <summary>
		/// Gets the error string for a column in the current row.
		/// </summary>
		/// <param name="columnIndex">The index of the column for which to retrieve the error message.</param>
		/// <returns>A string representing the error for the given column.</returns>
		string GetError(int columnIndex);
	}
}
