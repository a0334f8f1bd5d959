using System;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Import;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Data tables as the program builds them: added to a document's data manager from a data source,
	/// their values kept by the data engine and read back through the columns' row values.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class DataTableTests
	{
		/// <summary>A small text file (UTF-8 with its byte order mark), tab separated, with a header row.</summary>
		internal static TextFileDataSource TextSource(string text)
		{
			byte[] bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(text)).ToArray();
			return new TextFileDataSource(new MemoryStream(bytes));
		}

		internal static DataTable AddTable(DataDocument document, string name, DataSource source)
		{
			DataTable table = null;
			document.Transactions.ExecuteTransaction(() => table = document.Data.Tables.Add(name, source));
			return table;
		}

		internal static object[] Values(DataTable table, string column)
		{
			DataValueCollection values = table.Columns[column].RowValues;
			return Enumerable.Range(0, values.Count).Select(i => values.GetValue(i).HasValidValue ? values.GetValue(i).ValidValue : null).ToArray();
		}

		[Fact]
		public void ATableFromTextKeepsItsRowsAndValues()
		{
			DataDocument.Run(document =>
			{
				DataTable table = AddTable(document, "T", TextSource("Name\tCount\tPrice\r\nA\t1\t2.5\r\nB\t2\t3.5\r\nÇé\t\t4.5\r\n"));

				Assert.Equal(3, table.RowCount);
				Assert.Equal(new[] { "Name", "Count", "Price" }, table.Columns.Select(c => c.Name).ToArray());
				Assert.Equal(new object[] { "A", "B", "Çé" }, Values(table, "Name"));
				Assert.Equal(new object[] { 1, 2, null }, Values(table, "Count"));
				Assert.Equal(new object[] { 2.5, 3.5, 4.5 }, Values(table, "Price"));
			});
		}

		/// <summary>
		/// A table of more rows than the engine takes or gives in one block keeps every row, read one
		/// by one and all together; the text has no byte order mark, so the reader guesses its encoding.
		/// </summary>
		[Fact]
		public void ATableOfManyRowsKeepsEveryRow()
		{
			DataDocument.Run(document =>
			{
				const int Rows = 2500;
				var text = new StringBuilder("N\tHalf\r\n");
				for (int i = 0; i < Rows; i++)
				{
					text.Append(i).Append('\t').Append((i * 0.5).ToString(System.Globalization.CultureInfo.InvariantCulture)).Append("\r\n");
				}
				DataTable table = AddTable(document, "T", new TextFileDataSource(new MemoryStream(Encoding.ASCII.GetBytes(text.ToString()))));

				Assert.Equal(Rows, table.RowCount);
				DataValueCollection n = table.Columns["N"].RowValues;
				foreach (int row in new[] { 0, 1023, 1024, Rows - 1 })
				{
					Assert.Equal(row, n.GetValue(row).ValidValue);
				}
				var all = new System.Collections.Generic.List<object>();
				using (var values = table.Columns["Half"].RowValues.GetEnumerator())
				{
					while (values.MoveNext())
					{
						all.Add(values.Current.ValidValue);
					}
				}
				Assert.Equal(Enumerable.Range(0, Rows).Select(i => (object)(i * 0.5)), all);
			});
		}

		/// <summary>An SBDF table as the program's SBDF writer writes it, in slices of two rows.</summary>
		internal static MemoryStream SbdfTable(DateTime when)
		{
			var builder = new StdfTableMetadataBuilder();
			builder.AddColumn(new StdfColumnMetadata("Name", StdfValueType.String));
			builder.AddColumn(new StdfColumnMetadata("Count", StdfValueType.Int));
			builder.AddColumn(new StdfColumnMetadata("Price", StdfValueType.Double));
			builder.AddColumn(new StdfColumnMetadata("When", StdfValueType.DateTime));
			StdfTableMetadata metadata = builder.Build();

			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream, Encoding.UTF8);
			SbdfFileHeader.WriteCurrentVersion(writer);
			metadata.Write(writer);
			using (var tableWriter = new SbdfTableWriter(writer, metadata, 2, null))
			{
				foreach (object value in new object[] { "a", 1, 2.5, when, "b", StdfValueType.Int.InvalidValue, 3.5, when.AddDays(1), "c", 3, 4.5, when.AddDays(2) })
				{
					tableWriter.AddValue(value);
				}
			}
			writer.Flush();
			stream.Position = 0;
			return stream;
		}

		[Fact]
		public void ATableFromSbdfKeepsItsRowsAndValues()
		{
			DataDocument.Run(document =>
			{
				var when = new DateTime(2020, 1, 2, 3, 4, 5);
				DataTable table = AddTable(document, "S", new SbdfFileDataSource(SbdfTable(when)));

				Assert.Equal(3, table.RowCount);
				Assert.Equal(new[] { "Name", "Count", "Price", "When" }, table.Columns.Select(c => c.Name).ToArray());
				Assert.Equal(new object[] { "a", "b", "c" }, Values(table, "Name"));
				Assert.Equal(new object[] { 1, null, 3 }, Values(table, "Count"));
				Assert.Equal(new object[] { 2.5, 3.5, 4.5 }, Values(table, "Price"));
				Assert.Equal(new object[] { when, when.AddDays(1), when.AddDays(2) }, Values(table, "When"));
			});
		}
	}
}
