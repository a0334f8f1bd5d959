using DocumentFormat.OpenXml.Spreadsheet;
using Elteno.Dxp.Application.Export.Excel;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The Excel export freezes a table's header rows and columns with <see cref="PaneBuilder"/>.
	/// </summary>
	public class PaneBuilderTests
	{
		private static string TopLeftCellOfView(int frozenRowCount, int frozenColumnCount)
		{
			var worksheet = new Worksheet(new SheetViews(new SheetView { WorkbookViewId = 0 }));
			new PaneBuilder(worksheet, frozenRowCount, frozenColumnCount).Build();
			return worksheet.SheetViews.GetFirstChild<SheetView>().TopLeftCell.Value;
		}

		[Fact]
		public void Build_ScrollsPastFrozenLinesBeyondTheLimit_WhenTheOtherAxisHasNone()
		{
			// 25 frozen rows and no frozen column: the view starts on row 6 of column A.
			Assert.Equal("A6", TopLeftCellOfView(25, 0));
			// 12 frozen columns and no frozen row: the view starts on column C of row 1.
			Assert.Equal("C1", TopLeftCellOfView(0, 12));
		}
	}
}
