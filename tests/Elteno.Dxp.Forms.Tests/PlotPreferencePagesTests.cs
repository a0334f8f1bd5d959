using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Forms.Application.UserPreferences;
using Elteno.Dxp.Framework.Preferences;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The plot default pages of Tools > Options as its menu item opens it
	/// (<see cref="PreferenceDialog.EditPreferences"/> over the current main window). The application runs
	/// behind the licence check of a server that granted nothing.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class PlotPreferencePagesTests
	{
		private const string Sales = "Category\tSales\r\nA\t10\r\nB\t20\r\n";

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
		/// Opens Tools > Options, chooses <paramref name="page"/> in the list, hands the page to
		/// <paramref name="act"/> and leaves with OK or Cancel, each control taking focus as a click gives it.
		/// </summary>
		private static void Edit(Elteno.Dxp.Application.AnalysisApplication application, string page, Action<Control> act, bool ok, List<string> faults)
		{
			int step = 0;
			using (var timer = new Timer { Interval = 200 })
			{
				timer.Tick += delegate
				{
					PreferenceDialogView view = System.Windows.Forms.Application.OpenForms.OfType<PreferenceDialogView>().FirstOrDefault(f => f.Visible);
					if (view == null)
						return;
					try
					{
						if (step == 0)
						{
							TreeView list = All(view).OfType<TreeView>().Single();
							list.Focus();
							list.SelectedNode = list.Nodes.Cast<TreeNode>().Single(n => n.Text == page);
						}
						else
						{
							timer.Stop();
							try
							{
								act(All(view).Single(c => c.Name == "propertyPanel").Controls.Cast<Control>().Single());
							}
							finally
							{
								var button = (Button)(ok ? view.AcceptButton : view.CancelButton);
								button.Focus();
								button.PerformClick();
							}
						}
					}
					catch (Exception e)
					{
						faults.Add(e.Message);
					}
					step++;
				};
				timer.Start();
				PreferenceDialog.EditPreferences(application);
			}
		}

		/// <summary>
		/// Show connecting lines, cleared on the Waterfall Chart page and left with OK, is still clear when the
		/// dialog opens again; checked again and left with Cancel, it stays clear.
		/// </summary>
		[Fact]
		public void WaterfallChartPage_KeepsAChangeOnOk_AndUndoesItOnCancel()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				var mainWindow = (MainForm)Activator.CreateInstance(typeof(MainForm), true);
				MainFormManager.Singleton.Add(mainWindow);
				WaterfallChartPreferences preferences = application.GetService<PreferenceManager>().GetPreference<WaterfallChartPreferences>();
				var faults = new List<string>();
				var seen = new List<bool>();
				try
				{
					mainWindow.Show();
					Action<Control, bool> set = (page, value) =>
					{
						CheckBox box = All(page).OfType<CheckBox>().Single(c => c.Text == "Show &connecting lines");
						seen.Add(box.Checked);
						box.Focus();
						box.Checked = value;
					};
					Edit(application, "Waterfall Chart", page => set(page, false), true, faults);
					Edit(application, "Waterfall Chart", page => set(page, true), false, faults);
					Edit(application, "Waterfall Chart", page => seen.Add(All(page).OfType<CheckBox>().Single(c => c.Text == "Show &connecting lines").Checked), false, faults);
				}
				finally
				{
					MainFormManager.Singleton.Remove(mainWindow);
					preferences.Reset();
					preferences.Save();
				}
				Assert.Empty(faults);
				Assert.Equal(new[] { true, false, false }, seen);
			});
		}
	}
}
