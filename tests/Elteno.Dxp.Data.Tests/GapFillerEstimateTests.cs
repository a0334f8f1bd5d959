using System.Text;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Producers;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The rows a visual's gap filler would add, as the plot estimates them before it fills the gaps
	/// of a time series, to refuse a fill that would be too large.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class GapFillerEstimateTests
	{
		/// <summary>
		/// Three category columns of 1291 values each give more than two billion combinations; the
		/// estimate stays that large and does not wrap around to a small or negative number.
		/// </summary>
		[Fact]
		public void ManyCategoriesGiveAnEstimateOfBillionsOfRows()
		{
			DataDocument.Run(document =>
			{
				var text = new StringBuilder("When\tA\tB\tC\r\n");
				for (int i = 0; i < 1291; i++)
				{
					text.Append(i % 2 == 0 ? "2024-01-01" : "2024-01-03").Append('\t').Append(i).Append('\t').Append(i).Append('\t').Append(i).Append("\r\n");
				}
				DataTable table = DataTableTests.AddTable(document, "T", DataTableTests.TextSource(text.ToString()));
				var gapFiller = new GapFillerDefinition(new QualifiedName("When", "T"),
					new[] { TimeHierarchyLevel.Year, TimeHierarchyLevel.Month, TimeHierarchyLevel.DayOfMonth }, 0,
					new[] { new QualifiedName("A", "T"), new QualifiedName("B", "T"), new QualifiedName("C", "T") }, new QualifiedName[0], false);

				Assert.True(gapFiller.GetRowEstimate(table) > 2e9);
			});
		}
	}
}
