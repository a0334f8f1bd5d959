using Elteno.Dxp.Application;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using Elteno.Dxp.Web.Forms.Visuals.Configuration;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// Settings of several visuals edited at once: their where clause shown as one text, and the
	/// lists of individual scales when no scale axis is among the selected properties.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class MultiSelectedVisualsExpressionTests
	{
		[Fact]
		public void SameWhereClauseThatDoesNotParseIsShownAsItIs()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Category\tValue\r\nEast\t1\r\n")));
				Document document = application.Document;
				TablePlot first = null, second = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					Page page = document.Pages.AddNew("Tables");
					first = page.Visuals.AddNew<TablePlot>();
					second = page.Visuals.AddNew<TablePlot>();
					// The condition is still being typed on both.
					first.Data.WhereClauseExpression = "[Value] >";
					second.Data.WhereClauseExpression = "[Value] >";
				});

				var both = MultiSelectExpressionAdapter.Create(a => "Table", new WhereClauseExpressionAdapter(first), new WhereClauseExpressionAdapter(second));

				Assert.Equal("[Value] >", both.Expression);
			});
		}

		[Fact]
		public void IndividualScaleListsAreEmptyWithoutAScaleAxis()
		{
			var collections = new ScaleIdentifierCollection[]
			{
				new UnConfiguredScaleIdentifierCollection(new ScaleAxisConfiguration[0]),
				new DockedScaleIdentifierCollection(ScaleDock.Far, new ScaleAxisConfiguration[0]),
			};

			Assert.All(collections, c => Assert.Equal(0, c.GetCount()));
			Assert.All(collections, c => Assert.Null(c.GetSlice(0, 10, "")));
		}
	}
}
