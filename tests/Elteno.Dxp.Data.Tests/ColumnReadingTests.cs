using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formatters;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// A column's values as a chart's axes read them from the data engine: the value of a row by its
	/// index, and the values as text by the column's formatter.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class ColumnReadingTests
	{
		private const string Sales = "Category\tPrice\tUnits\tDay\r\nA\t1.5\t1200\t2020-01-02\r\nB\t\t-3\t\r\nC\t-2.25\t\t2021-12-31\r\n";

		/// <summary>The value of each row by its index; an empty value is none.</summary>
		[Fact]
		public void AColumnGivesTheValueOfARowByItsIndex()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));
				InternalRowValues price = DataColumn.GetImplementationColumn(table.Columns["Price"]).InternalRowValues;
				InternalRowValues category = DataColumn.GetImplementationColumn(table.Columns["Category"]).InternalRowValues;

				Assert.Equal(new object[] { 1.5, null, -2.25 }, new[] { price[0], price[1], price[2] });
				Assert.Equal(new object[] { "C", "A" }, new[] { category[2], category[0] });
			});
		}

		/// <summary>The column's values formatted, as an axis reads its nodes' texts (none for an empty value).</summary>
		private static List<string> Formatted(DataTable table, string column, bool formatEmptyValues = true)
		{
			CxxDataColumn values = DataColumn.GetImplementationColumn(table.Columns[column]);
			var builder = new DataRowCursorBuilder(values.CursorContext);
			ExpressionCursor<string> cursor = builder.CreateFormatted(values, formatEmptyValues);
			var texts = new List<string>();
			using (DataRowCursor2 rows = builder.Build())
			{
				while (rows.MoveNext())
				{
					texts.Add(cursor.IsCurrentValueValid ? cursor.CurrentValue : null);
				}
			}
			return texts;
		}

		/// <summary>
		/// The values as text, as the column's formatter formats them: numbers by the engine's numeric
		/// formatter that the column's number formatter sets up, dates by the column's own formatter,
		/// which the engine calls back; an empty value as the formatter's text for it, or with no text
		/// where empty values are not formatted.
		/// </summary>
		[Fact]
		public void AColumnGivesItsValuesFormattedByItsFormatter()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));

				IDataFormatter price = table.Columns["Price"].Properties.Formatter, units = table.Columns["Units"].Properties.Formatter;
				Assert.Equal(new[] { price.Format(1.5), price.FormatInvalid(null), price.Format(-2.25) }, Formatted(table, "Price"));
				Assert.Equal(new[] { units.Format(1200), units.Format(-3), units.FormatInvalid(null) }, Formatted(table, "Units"));
				IDataFormatter day = table.Columns["Day"].Properties.Formatter;
				object[] days = DataTableTests.Values(table, "Day");
				Assert.Equal(new[] { day.Format(days[0]), day.FormatInvalid(null), day.Format(days[2]) }, Formatted(table, "Day"));
				Assert.Equal(new[] { day.Format(days[0]), null, day.Format(days[2]) }, Formatted(table, "Day", false));
			});
		}
	}
}
