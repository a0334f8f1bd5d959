/*
 * Round-trips the messages exchanged between the BW adapter and its client process through a
 * BinaryWriter and a BinaryReader over one MemoryStream. Every message first writes a leading
 * command or header byte. The test reads that byte itself and then hands the reader to the
 * message's reading constructor, which reads only the body. Checking the stream position against
 * its length proves the reader consumes exactly what the writer produced. Query results are
 * checked both in the cell layout written by the BAPI path and in the layout written by the ODBO
 * provider's private writer.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Tests
{
	/// <summary>
	/// The messages between the SAP BW adapter and its client process: what one side writes the
	/// other reads back field for field.
	/// </summary>
	public class TransferTests
	{
		/// <summary>
		/// Runs the writer callback into a fresh memory stream, flushes it, and rewinds to position
		/// 0. The returned reader starts at the first written byte.
		/// </summary>
		private static BinaryReader Sent(Action<BinaryWriter> write)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			write(writer);
			writer.Flush();
			stream.Position = 0;
			return new BinaryReader(stream);
		}

		[Fact]
		public void ExecuteMdxQueryRequestReachesTheClientAsWritten()
		{
			// Connection handle 42, a null catalog, and an operation timeout of 5000.
			var request = new ExecuteMdxQueryRequest(42L, QueryInterfaceEnum.RsrMdx, QueryExecutionModeEnum.Flattening,
				"SELECT [Measures].MEMBERS ON COLUMNS FROM [$0D_DECU]", null, "$0D_DECU", 5000);

			var reader = Sent(request.Write);

			// The reading constructor expects this leading byte to be consumed already, so it is
			// read off here first.
			Assert.Equal(ExecuteMdxQueryRequest.CommandByte, reader.ReadByte());
			var received = new ExecuteMdxQueryRequest(reader);
			Assert.Equal(42L, received.ConnectionHandle);
			Assert.Equal(QueryInterfaceEnum.RsrMdx, received.QueryInterface);
			Assert.Equal(QueryExecutionModeEnum.Flattening, received.ExecutionMode);
			Assert.Equal(request.MdxQuery, received.MdxQuery);
			// A null catalog travels as the empty string.
			Assert.Equal(string.Empty, received.CatalogName);
			Assert.Equal("$0D_DECU", received.CubeName);
			Assert.Equal(5000, received.OperationTimeout);
			// Position equal to length means the body was read to its end, with no field left over
			// or read twice.
			Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
		}

		[Fact]
		public void BapiQueryResultBecomesATypedTableWithNullsForMaskedCells()
		{
			// The layout BapiProvider writes: transport 0, rows, columns, the columns (name, ABAP type),
			// the cell count, then each cell's mask followed only by the strings it does not mark missing.
			var response = new ExecuteMdxQueryResponse(w =>
			{
				w.Write((byte)0);
				w.Write(2);
				w.Write(2);
				w.Write("Country"); w.Write("CHAR");
				w.Write("Amount"); w.Write("CURR");
				// 2 rows by 2 columns gives 4 cells, taken row by row: DE, 12.5/EUR, FR, and the
				// empty cell.
				w.Write(4);
				w.Write((byte)(MdxCell.MaskValues.ValueTypeIsMissing | MdxCell.MaskValues.CurrencyIsMissing | MdxCell.MaskValues.UnitIsMissing));
				w.Write("DE");
				// CurrencyIsMissing is left off here, so two strings follow: the value and its
				// currency.
				w.Write((byte)(MdxCell.MaskValues.ValueTypeIsMissing | MdxCell.MaskValues.UnitIsMissing));
				w.Write("12.5"); w.Write("EUR");
				w.Write((byte)(MdxCell.MaskValues.ValueTypeIsMissing | MdxCell.MaskValues.CurrencyIsMissing | MdxCell.MaskValues.UnitIsMissing));
				w.Write("FR");
				// An empty cell still carries its value string, but reads as null.
				w.Write((byte)(MdxCell.MaskValues.IsEmpty | MdxCell.MaskValues.ValueTypeIsMissing | MdxCell.MaskValues.CurrencyIsMissing | MdxCell.MaskValues.UnitIsMissing));
				w.Write("0");
			});

			var reader = Sent(response.Write);

			Assert.Equal(ExecuteMdxQueryResponse.HeaderByte, reader.ReadByte());
			DataTable table = new ExecuteMdxQueryResponse(reader).Result;
			// The column types come from the ABAP types sent with each column: CHAR gives string,
			// CURR gives decimal.
			Assert.Equal(typeof(string), table.Columns["Country"].DataType);
			Assert.Equal(typeof(decimal), table.Columns["Amount"].DataType);
			Assert.Equal(2, table.Rows.Count);
			Assert.Equal("DE", table.Rows[0]["Country"]);
			Assert.Equal(12.5m, table.Rows[0]["Amount"]);
			Assert.Equal("FR", table.Rows[1]["Country"]);
			// The fourth cell is Amount of row 1. Its IsEmpty flag turns it into DBNull, and its
			// "0" is ignored.
			Assert.Equal(DBNull.Value, table.Rows[1]["Amount"]);
			Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
		}

		[Fact]
		public void OdboQueryResultTravelsAsADataTable()
		{
			var table = new DataTable("result");
			table.Columns.Add("[0CALMONTH].[LEVEL01]", typeof(string));
			table.Columns.Add("[Measures].[Revenue]", typeof(double));
			table.Rows.Add("2024.01", 3.25);
			table.Rows.Add("2024.02", DBNull.Value);
			// The ODBO provider's own writer, as its ExecuteMdxQuery response calls it.
			var writeQueryResult = typeof(OdboProvider).GetMethod("WriteQueryResult", BindingFlags.NonPublic | BindingFlags.Static);
			var response = new ExecuteMdxQueryResponse(w => writeQueryResult.Invoke(null, new object[] { table, w }));

			var reader = Sent(response.Write);

			Assert.Equal(ExecuteMdxQueryResponse.HeaderByte, reader.ReadByte());
			DataTable received = new ExecuteMdxQueryResponse(reader).Result;
			Assert.Equal(2, received.Rows.Count);
			// The double column keeps its type through the transfer, and DBNull survives as
			// DBNull.
			Assert.Equal(typeof(double), received.Columns[1].DataType);
			Assert.Equal("2024.01", received.Rows[0][0]);
			Assert.Equal(3.25, received.Rows[0][1]);
			Assert.Equal(DBNull.Value, received.Rows[1][1]);
		}

		[Fact]
		public void ErrorResponseKeepsItsCategoryAndRejectsAnUnknownOne()
		{
			var error = new ErrorResponse(ErrorCategory.LoginError, 7, "Name or password is incorrect");

			var reader = Sent(error.Write);

			Assert.Equal(ErrorResponse.HeaderByte, reader.ReadByte());
			var received = new ErrorResponse(reader);
			Assert.Equal(ErrorCategory.LoginError, received.Category);
			Assert.Equal(7, received.ErrorCode);
			Assert.Equal("Name or password is incorrect", received.ErrorMessage);
			// The fourth field was written as false.
			Assert.False(received.InvalidClient);

			// A body with no header byte whose category, int.MaxValue, is not a defined
			// ErrorCategory. The reading constructor rejects it with IOException instead of
			// keeping an unknown value.
			var corrupt = Sent(w => { w.Write(int.MaxValue); w.Write(0); w.Write("x"); w.Write(false); });
			Assert.Throws<IOException>(() => new ErrorResponse(corrupt));
		}
	}
}
