using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The fixed values of a text area's property control (Property Control dialog, Fixed values).
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class PropertyControlFixedValuesTests
	{
		/// <summary>
		/// Pasting a value that is no number into the values of an integer property marks it as
		/// an error and keeps the dialog from accepting it, instead of Save dropping it.
		/// </summary>
		[Fact]
		public void Paste_ValueOfTheWrongType_IsReportedInvalid()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Name\tX\r\nA\t1\r\n")));
				Document document = application.Document;
				PropertyControl control = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					document.Data.Properties.AddProperty(DataPropertyClass.Document, DataProperty.CreateCustomPrototype("Count", DataType.Integer,
						DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPersistent));
					control = new PropertyControl();
					document.Pages.AddNew("Text").Visuals.AddNew<HtmlTextArea>().Controls.Add(control);
					control.DataProperty = document.DataPropertyContainer.GetManagedDataProperty("Count");
					control.RenderType = RenderType.DropDown;
					control.ValueProvider = new FixedValuesProvider { HasExpressionValues = false };
				});

				using (var form = new Form())
				{
					var settings = new FixedValuesProviderControl { FixedValuesControl = (FixedValuesProvider)control.ValueProvider };
					form.Controls.Add(settings);
					form.Show();
					typeof(FixedValuesProviderControl).GetMethod("Paste", BindingFlags.Instance | BindingFlags.NonPublic)
						.Invoke(settings, new object[] { "Low\t1\nHigh\tmany" });

					Assert.False(settings.IsValid);
					form.Close();
				}
			});
		}
	}
}
