using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Forms.Visuals.FittingModels;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The settings of a reference curve taken from a data table, as the curves page of a scatter
	/// plot's properties shows them, and the dialog that edits the curve's expression.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class FittingModelControlsTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n";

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
		/// An empty expression is checked as the dialog opens: OK is not offered and the status says
		/// why, as it does once the user clears the text.
		/// </summary>
		[Fact]
		public void EditExpressionDialog_EmptyExpression_IsCheckedOnOpening()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				DataTable table = application.Document.Data.Tables.Single();
				var registry = table.Context.GetService<GlobalMethodRegistry>();

				using (var dialog = new EditExpressionDialog(table, string.Empty, registry))
				{
					Button ok = All(dialog).OfType<Button>().Single(b => b.DialogResult == DialogResult.OK);
					bool valid = CurveExpressionValidator.IsExpressionValid(table, registry, string.Empty, out string message);
					Assert.Equal(valid, ok.Enabled);
					Assert.False(string.IsNullOrEmpty(((TextBox)All(dialog).Single(c => c.Name == "statusTextBox")).Text));
				}
			});
		}

		/// <summary>
		/// A curve from a table in a document that no longer holds a table of its own: the settings
		/// open with no table chosen and report themselves not valid.
		/// </summary>
		[Fact]
		public void CurveFromDataTableControl_NoTable_OpensInvalid()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				ReferenceCurveFittingModel curve = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					ScatterPlot plot = document.Pages.AddNew("Curve").Visuals.AddNew<ScatterPlot>();
					curve = (ReferenceCurveFittingModel)plot.FittingModels.AddNew(FittingModelTypeIdentifiers.ReferenceCurveFromTableFittingModel);
				});
				document.Transactions.ExecuteTransaction(() => document.Data.Tables.Remove(table));
				Assert.Empty(document.Data.Tables);

				using (var control = new CurveFromDataTableControl(curve))
				{
					Assert.False(control.SettingsValid);
				}
			});
		}
	}
}
