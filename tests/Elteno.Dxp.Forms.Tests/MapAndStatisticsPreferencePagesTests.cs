using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Forms.Application.UserPreferences;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// Tools &gt; Options, the Map Chart page, as the preference dialog builds it for the
	/// running application (the page over the map chart preferences and the connectivity service).
	/// The user opens the settings of a default feature layer from the page's layer list.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class MapAndStatisticsPreferencePagesTests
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

		private static T Named<T>(Control parent, string name) where T : Control
		{
			return (T)All(parent).Single(c => c.Name == name);
		}

		/// <summary>
		/// Runs <paramref name="answer"/> on the next form that opens modally, from its own message
		/// loop, as the user answers it.
		/// </summary>
		private static void WhenShown<T>(Action<T> answer) where T : Form
		{
			var timer = new Timer { Interval = 100 };
			timer.Tick += (sender, e) =>
			{
				T form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (form != null)
				{
					timer.Dispose();
					answer(form);
				}
			};
			timer.Start();
		}

		/// <summary>
		/// The feature layer's settings dialog writes its title, library path and color into the
		/// layer on OK only: Cancel leaves the layer of the page's list as it was.
		/// </summary>
		[Fact]
		public void FeatureLayerSettings_CancelKeepsLayer_OkStoresTitlePathAndColor()
		{
			AnalysisHost.Run(application =>
			{
				PreferenceManager preferenceManager = Elteno.Dxp.Framework.Services.Extensions.GetService<PreferenceManager>(application);
				MapChartPreferences preferences = preferenceManager.GetPreference<MapChartPreferences>();
				var layer = new FeatureLayerPreference("Countries", "/geo/countries", Color.Red);
				preferences.DefaultLayers = preferences.DefaultLayers.Concat(new[] { layer }).ToList().AsReadOnly();
				string title = Elteno.Dxp.Application.Visuals.PlotFactory.PlotDefaultTitle(Elteno.Dxp.Application.Visuals.PlotType.MapChart);

				var seen = new List<string>();
				using (var dialog = new PreferenceDialog())
				using (var mainWindow = new Form { Size = new Size(1200, 900) })
				{
					dialog.AddPage(title, new Elteno.Dxp.Forms.Application.UserPreferences.CreatePropertyPageCallback(argument =>
						new MapChartPreferenceDialog(preferences, Elteno.Dxp.Framework.Services.Extensions.GetService<ConnectivityService>(application))));
					mainWindow.Show();
					WhenShown<PreferenceDialogView>(view =>
					{
						ListView list = Named<ListView>(view, "defaultLayersListView");
						ListViewItem item = list.Items.Cast<ListViewItem>().Single(i => i.Tag is FeatureLayerPreference);
						item.Selected = true;
						foreach (bool ok in new[] { false, true })
						{
							WhenShown<FeatureLayerPreferenceDialog>(settings =>
							{
								Named<TextBox>(settings, "titleTextBox").Text = "Map Layer";
								Named<TextBox>(settings, "libraryPathTextBox").Text = "/geo/regions";
								Named<CheckBox>(settings, "useDefaultColorCheckBox").Checked = false;
								Named<Button>(settings, ok ? "okButton" : "cancelButton").PerformClick();
							});
							Named<Button>(view, "settingsButton").PerformClick();
							var edited = (FeatureLayerPreference)list.Items.Cast<ListViewItem>().Single(i => i.Tag is FeatureLayerPreference).Tag;
							seen.Add(edited.Title + " " + edited.LibraryPath + " " + edited.UseDefaultFixedColor + " " + edited.FixedColor.ToArgb().ToString("X"));
						}
						Named<Button>(view, "cancelButton").PerformClick();
					});
					dialog.ShowDialog(title, mainWindow);
				}

				Assert.Equal(new[] { "Countries /geo/countries True FFFF0000", "Map Layer (2) /geo/regions False FFFF0000" }, seen);
			});
		}
	}
}
