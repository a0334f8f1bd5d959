using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Visuals.Plots.Miniatures;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The settings dialog of the action a KPI or miniature performs on a click (Actions page,
	/// Settings...).
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class PlotActionSettingsTests
	{
		/// <summary>
		/// Opening the dialog, which starts on its Action link type, and cancelling it leaves the
		/// action without a link.
		/// </summary>
		[Fact]
		public void Cancel_LeavesTheActionWithoutALink()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Name\tX\r\nA\t1\r\n")));
				Document document = application.Document;
				KpiContent kpi = null;
				document.Transactions.ExecuteTransaction(() =>
					kpi = document.Pages.AddNew("KPI").Visuals.AddNew<KpiChart>().KpiCollection.AddNew());
				PlotAction action = kpi.Visualization.Actions.SingleClickAction;

				using (var dialog = new PlotActionDialog(action))
				{
					dialog.Show();
					System.Windows.Forms.Application.DoEvents();
					dialog.Close();
				}

				Assert.Null(action.ActionLink);
			});
		}
	}
}
