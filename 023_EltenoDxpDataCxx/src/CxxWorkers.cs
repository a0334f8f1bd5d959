namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// Managed method to run as a worker for a block formatter.
	/// </summary>
	/// <param name="reader">Native array reader to read from.</param>
	/// <param name="writer">Native array writer to write into.</param>
	internal delegate void BlockFormatterWorker(CxxArrayReader reader, CxxArrayWriter writer);

	/// <summary>
	/// Managed method that exports the order of a custom order comparer.
	/// </summary>
	/// <param name="valuesReader">Native array reader for values.</param>
	/// <param name="indexReader">Native array reader for indexes.</param>
	internal delegate void CustomOrderComparerExporter(CxxArrayReader valuesReader, CxxArrayReader indexReader);

	/// <summary>
	/// Managed method to run as a worker for a pair comparer.
	/// </summary>
	/// <param name="reader">Native array reader holding the pair to compare.</param>
	/// <returns>The result of the comparison.</returns>
	internal delegate int PairComparerWorker(CxxArrayReader reader);

	/// <summary>
	/// Managed method called while a table is being built from a cursor or count projection.
	/// </summary>
	/// <param name="rowsRead">Number of rows read so far.</param>
	/// <param name="tableBuilder">Builder of the table being produced.</param>
	internal delegate void PartialTableCallback(ulong rowsRead, CxxTableBuilder tableBuilder);

	/// <summary>
	/// Managed method to get the properties of an operator.
	/// </summary>
	/// <returns>The wrapped properties.</returns>
	internal delegate CxxPropertiesWrapper PropertiesWorker();
}
