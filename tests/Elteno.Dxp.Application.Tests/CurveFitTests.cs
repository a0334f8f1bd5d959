using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The curves a scatter plot fits to its points (Lines &amp; Curves) find the parameters of
	/// points that lie on such a curve.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class CurveFitTests
	{
		/// <summary>A table of x = 1..10 and y = f(x).</summary>
		private static string Points(Func<double, double> f)
		{
			var text = new StringBuilder("X\tY\r\n");
			for (int x = 1; x <= 10; x++)
			{
				text.Append(x).Append('\t').Append(f(x).ToString("R", CultureInfo.InvariantCulture)).Append("\r\n");
			}
			return text.ToString();
		}

		/// <summary>The fitted value of the variable, as a scatter plot of Y against X fits the model.</summary>
		private static double Fitted<T>(Func<double, double> f, string variable) where T : FittingModel
		{
			double value = double.NaN;
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Points(f))));
				Document document = application.Document;
				T model = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					ScatterPlot scatter = document.Pages.AddNew("Fit").Visuals.AddNew<ScatterPlot>();
					scatter.Data.DataTableReference = document.Data.Tables.Single();
					scatter.XAxis.Expression = "[X]";
					scatter.YAxis.Expression = "[Y]";
					model = scatter.FittingModels.AddNew<T>();
				});

				CurveFitResult result = model.Results.Single();
				Assert.Empty(result.Errors);
				value = (double)result.Results.Single().GetResult(variable).Value;
			});
			return value;
		}

		/// <summary>A Gaussian curve finds the position of the peak.</summary>
		[Fact]
		public void GaussianCurve_FindsThePositionOfThePeak()
		{
			Assert.Equal(4.3, Fitted<GaussianFittingModel>(x => 5 * Math.Exp(-Math.Pow((x - 4.3) / 2, 2)), "E"), 6);
		}
	}
}
