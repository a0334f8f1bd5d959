using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Visuals.Plots;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The Line Connection page of a scatter plot's properties, as the plot's Properties dialog
	/// builds it.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class ScatterPlotLineConnectionPageTests
	{
		private static IEnumerable<Control> All(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				yield return child;
				foreach (Control grandChild in All(child))
					yield return grandChild;
			}
		}

		/// <summary>
		/// A line width the plot allows (1 to 10) but wider than the page's box goes to (6): the page
		/// opens, shows the box's widest value and leaves the plot's width as it is.
		/// </summary>
		[Fact]
		public void LineConnectionPage_LineWiderThanTheBox_OpensAtTheWidest()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Category\tValue\r\nA\t1\r\nB\t2\r\n")));
				Document document = application.Document;
				ScatterPlot plot = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					plot = document.Pages.AddNew("Lines").Visuals.AddNew<ScatterPlot>();
					plot.LineConnection.Width = 8;
				});

				using (var page = new ScatterPlotLineConnectionPropertyPage(plot.ScatterLayer, "107019"))
				{
					var width = (NumericUpDown)All(page).Single(c => c.Name == "widthNumericUpDown");
					Assert.Equal(6m, width.Value);
					Assert.Equal(8f, plot.LineConnection.Width);
				}
			});
		}
	}
}
