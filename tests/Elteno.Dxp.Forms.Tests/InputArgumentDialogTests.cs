using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Forms.Data.ExternalFunctions;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The input parameter dialog of Register Data Functions, opened on an existing parameter
	/// (Edit...) of a function that has two.
	/// </summary>
	public class InputArgumentDialogTests
	{
		/// <summary>
		/// Renaming a parameter to the name of the other one is refused with a message, and the
		/// dialog stays open.
		/// </summary>
		[Fact]
		public void Edit_RenameToAnotherParametersName_IsRefused()
		{
			var model = new PythonScriptFunctionDefinitionModel();
			model.InputParameters.Add(new InputParameterBuilder("first", ParameterType.Value).Build());
			model.InputParameters.Add(new InputParameterBuilder("second", ParameterType.Value).Build());
			var messages = new List<string>();

			using (var dialog = new InputArgumentDialog(model, model.InputParameters[1]))
			using (var timer = new Timer { Interval = 100 })
			{
				var formsBefore = new List<Form>();
				// The message box, the one form opened over the dialog, is answered as a user answers it.
				timer.Tick += delegate
				{
					Form shown = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != dialog && f.Visible && !formsBefore.Contains(f));
					if (shown != null)
					{
						timer.Stop();
						messages.Add(shown.Text);
						Button button = shown.Controls.OfType<Button>().FirstOrDefault();
						shown.BeginInvoke((Action)(() => { if (button != null) button.PerformClick(); else shown.Close(); }));
					}
				};
				dialog.Show();
				System.Windows.Forms.Application.DoEvents();
				formsBefore.AddRange(System.Windows.Forms.Application.OpenForms.Cast<Form>());
				const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;
				((TextBox)typeof(InputArgumentDialog).GetField("ArgumentNameTextBox", Any).GetValue(dialog)).Text = "first";
				timer.Start();
				((Button)dialog.AcceptButton).PerformClick();
				timer.Stop();

				Assert.Single(messages);
				Assert.Equal(DialogResult.None, dialog.DialogResult);
				Assert.Equal("second", dialog.InputArgument.Name);
				dialog.Close();
			}
		}
	}
}
