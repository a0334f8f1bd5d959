using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.DataProperties;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// Edit > Column Properties as its menu item opens it: <see cref="DataPropertiesUserAction"/> builds the
	/// dialog on the document's data and shows it over the current main window. The application runs behind
	/// the licence check of a server that granted nothing.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class ColumnPropertiesDialogTests
	{
		private const string Sales = "Category\tRegion\tSales\r\nA\tEast\t10\r\nB\tWest\t20\r\nA\tWest\t30\r\nC\tEast\t40\r\nB\tEast\t50\r\n";

		/// <summary>The data dialogs' preferences (the dialog's visible properties among them), as the Forms part registers them.</summary>
		private sealed class DataForms : Elteno.Dxp.Application.Extension.AddIn
		{
			protected override void OnGlobalServicesRegistered(ServiceProvider serviceProvider) => DataFormsServiceRegistryExtensions.UseGlobalServices(serviceProvider);
		}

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
		/// The dialog opens without a question (a message box shown on the way, as the table selector's
		/// warning is shown, is noted and answered No) and with Apply off.
		/// </summary>
		[Fact]
		public void ColumnProperties_OpensWithoutAQuestion_AndApplyOff()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				var notes = new List<string>();
				// The main window the action shows its dialog over (MainForm.Current), without its web view; it is
				// only unregistered afterwards, as its Dispose tears down the web view it never built.
				var mainWindow = (MainForm)Activator.CreateInstance(typeof(MainForm), true);
				MainFormManager.Singleton.Add(mainWindow);
				try
				{
					using (var timer = new Timer { Interval = 200 })
					{
						timer.Tick += delegate
						{
							Form shown = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != mainWindow && f.Visible);
							if (shown is DataPropertiesDialog)
							{
								timer.Stop();
								notes.Add("opened: apply " + (All(shown).OfType<Button>().Single(b => b.Name == "applyButton" && b.Parent.Parent == shown).Enabled ? "on" : "off"));
								shown.BeginInvoke((Action)shown.CancelButton.PerformClick);
							}
							else if (shown != null)
							{
								notes.Add("asked: " + shown.Text + " " + string.Join(" ", All(shown).Select(c => c.Text).Where(t => !string.IsNullOrEmpty(t))));
								Button no = All(shown).OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.No) ?? All(shown).OfType<Button>().First();
								shown.BeginInvoke((Action)no.PerformClick);
							}
						};
						timer.Start();
						new DataPropertiesUserAction(application).HandleAction();
					}
				}
				finally
				{
					MainFormManager.Singleton.Remove(mainWindow);
				}
				Assert.Equal(new[] { "opened: apply off" }, notes);
			}, addIns: new IAddIn[] { new DataForms() });
		}
	}
}
