using System.Linq;
using Elteno.Dxp.Data.Transformations;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Transformations of the transformations dialog, as they change a table: the data layer builds
	/// their queries, the data engine computes them.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class TransformationTests
	{
		private const string Sales = "Category\tRegion\tSales\tUnits\r\nA\tEast\t10\t1\r\nB\tWest\t20\t2\r\nA\tWest\t30\t3\r\nC\tEast\t40\t4\r\nB\tEast\t50\t5\r\n";

		private static DataColumnSignature Column(DataTable table, string name) => new DataColumnSignature(table.Columns[name]);

		private static void Transform(DataDocument document, DataTable table, DataTransformation transformation)
		{
			document.Transactions.ExecuteTransaction(() => table.AddTransformations(new[] { transformation }));
		}

		/// <summary>
		/// A pivot of the sum of Sales by Region for each Category: a row for each category in the
		/// order the table first names it (a partition's first row), a column for each region, no
		/// value where a category has no row in a region.
		/// </summary>
		[Fact]
		public void PivotSumsEachCategorysSalesByRegion()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));
				var pivot = new PivotTransformation
				{
					IdentityColumns = new[] { Column(table, "Category") },
					CategoryColumns = new[] { Column(table, "Region") },
					ValueColumns = new[] { new ColumnAggregation(Column(table, "Sales"), "Sum") },
				};

				Transform(document, table, pivot);

				Assert.Equal(new[] { "Category", "Sum(Sales) for East", "Sum(Sales) for West" }, table.Columns.Select(c => c.Name).ToArray());
				Assert.Equal(new object[] { "A", "B", "C" }, DataTableTests.Values(table, "Category"));
				Assert.Equal(new object[] { 10.0, 50.0, 40.0 }, DataTableTests.Values(table, "Sum(Sales) for East"));
				Assert.Equal(new object[] { 30.0, 20.0, null }, DataTableTests.Values(table, "Sum(Sales) for West"));
			});
		}

		/// <summary>
		/// A pivot with no row identity column: one row for the whole table (the pivot partitions
		/// by All of its category column), the sum of Sales in each region.
		/// </summary>
		[Fact]
		public void PivotWithoutIdentityColumnsSumsEachRegionsSalesInOneRow()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));
				var pivot = new PivotTransformation
				{
					IdentityColumns = new DataColumnSignature[0],
					CategoryColumns = new[] { Column(table, "Region") },
					ValueColumns = new[] { new ColumnAggregation(Column(table, "Sales"), "Sum") },
				};

				Transform(document, table, pivot);

				Assert.Equal(new[] { "Sum(Sales) for East", "Sum(Sales) for West" }, table.Columns.Select(c => c.Name).ToArray());
				Assert.Equal(new object[] { 100.0 }, DataTableTests.Values(table, "Sum(Sales) for East"));
				Assert.Equal(new object[] { 50.0 }, DataTableTests.Values(table, "Sum(Sales) for West"));
			});
		}

		/// <summary>
		/// A column renamed by a name expression of its old name, which the data engine computes over
		/// an inline table; the values stay.
		/// </summary>
		[Fact]
		public void ChangeNameGivesTheColumnTheNameOfItsExpression()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));

				Transform(document, table, new ChangeNameTransformation(new[] { Column(table, "Sales") }, "Concatenate(\"Net \", [%C])"));

				Assert.Equal(new[] { "Category", "Region", "Net Sales", "Units" }, table.Columns.Select(c => c.Name).ToArray());
				Assert.Equal(new object[] { 10, 20, 30, 40, 50 }, DataTableTests.Values(table, "Net Sales"));
			});
		}

		/// <summary>
		/// Normalization by z-score, as the normalization dialog adds it: each row's value less the
		/// mean, in standard deviations, the aggregations computed over all rows and combined with
		/// each row's own value.
		/// </summary>
		[Fact]
		public void ZScoreNormalizationGivesEachRowItsStandardScore()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));
				var normalization = new NormalizationTransformation
				{
					NormalizationMethod = NormalizationMethods.ZScoreCalculation,
					ColumnSelection = new ColumnSelection(new[] { Column(table, "Sales") }),
				};
				normalization.ExpressionTransformation.ColumnAdditions.Add("Normalized Sales",
					NormalizationMethodsInfo.NormalizationExpression(NormalizationMethods.ZScoreCalculation, "[Sales]", null, 0));

				Transform(document, table, normalization);

				Assert.Equal(new[] { -1.265, -0.632, 0, 0.632, 1.265 },
					DataTableTests.Values(table, "Normalized Sales").Select(v => System.Math.Round((double)v, 3)).ToArray());
			});
		}
	}
}
