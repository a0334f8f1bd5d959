using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A fitting model's reference point is named by its custom display name, or by its automatic
	/// name where no custom one is set.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class ReferencePointTests
	{
		private const string Sales = "Dose\tResponse\r\n1\t0.1\r\n2\t0.4\r\n3\t0.8\r\n";

		[Fact]
		public void DisplayName_WithoutACustomName_IsTheAutomaticName()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				ReferencePoint point = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					ScatterPlot scatter = document.Pages.AddNew("Fit").Visuals.AddNew<ScatterPlot>();
					scatter.Data.DataTableReference = document.Data.Tables.Single();
					point = scatter.FittingModels.AddNew<LogisticRegressionFittingModel>().Points.Single();
					point.CustomDisplayName = null;
				});

				Assert.Equal(point.AutoDisplayName, point.DisplayName);
				Assert.False(string.IsNullOrEmpty(point.DisplayName));
			});
		}
	}
}
