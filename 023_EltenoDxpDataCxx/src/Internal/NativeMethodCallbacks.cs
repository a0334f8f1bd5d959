using System.Linq;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// Structure that represents the native <code>CxxDecimal</code> struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct DecimalStruct
	{
		/// <summary>
		/// Underlying decimal.
		/// </summary>
		public decimal Value;
	}

	/// <summary>
	/// Callback to get methods for writing data as needed when running a managed operator in the native code.
	/// </summary>
	/// <param name="tempTable">Table to access.</param>
	/// <param name="writer">Handle to writer to write with.</param>
	/// <param name="properties">The properties required to run this method.</param>
	/// <returns>A value of the enum <code>CxxQueryOperatorStatus</code>.</returns>
	internal delegate uint ColumnOpWorker(TableHandle tempTable, WriterHandle writer, PropertiesWorker[] properties);

	/// <summary>
	/// Callback to get methods for reading and/or writing data as needed when running an iterative
	/// aggregation operator in the native code.
	/// </summary>
	/// <param name="groupCount">The maximum number of groups to iterate.</param>
	/// <param name="tempTable">Table to access.</param>
	/// <param name="dependenciesHandles">The handles to the reader to operate on.</param>
	/// <param name="writer">Handle to writer to write with.</param>
	/// <param name="properties">The properties required to run this method.</param>
	internal delegate uint IterativeAggregationOpWorker(ulong groupCount, TableHandle tempTable,
		ReaderHandle[] dependenciesHandles, WriterHandle writer, PropertiesWorker[] properties);

	/// <summary>
	/// Callback to get methods for reading and/or writing data as needed when running a row operator in the
	/// native code.
	/// </summary>
	/// <param name="reader">Handles to the readers to operate on.</param>
	/// <param name="writer">Handle to writer to write with.</param>
	/// <returns>A value of the enum <code>CxxQueryOperatorStatus</code>.</returns>
	internal delegate uint RowOpWorker(ReaderHandle[] reader, WriterHandle writer);

	/// <summary>
	/// Callback to get methods for reading and/or writing data as needed when running a sorted aggregation
	/// operator in the native code.
	/// </summary>
	/// <param name="reader">Handle to reader to read from.</param>
	/// <param name="valueCount">Maximum number of values to process from input.</param>
	/// <param name="dependenciesHandles">The handles to the reader to operate on.</param>
	/// <param name="writer">Handle to writer to write with.</param>
	/// <param name="properties">The properties required to run this method.</param>
	internal delegate uint SortedAggregationOpWorker(ReaderHandle reader, ulong valueCount,
		ReaderHandle[] dependenciesHandles, WriterHandle writer, PropertiesWorker properties);
}
