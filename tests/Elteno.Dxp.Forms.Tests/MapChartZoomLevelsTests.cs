/*
 * Opens the map chart's Properties dialog on its Zoom Levels page inside a running analysis and
 * checks the order of the heading labels. The web view and its controller are created by
 * reflection, with public or non-public constructors. The PropertyDialog property is read by
 * walking up the base types until one declares it. The dialog is shown with a plain 1200 by 900
 * form as its owner, DoEvents lets it lay out, and the labels are sorted by Left so the assertion
 * follows their order on screen. The dialog, controller and view are disposed in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.WebView;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The map chart's Properties dialog, as the visual's Properties menu item shows it, on its
	/// Zoom Levels page: the heading over the layer rows reads Layer, World level, Street level from left
	/// to right, over the layer names and the two ends of their sliders.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class MapChartZoomLevelsTests
	{
		/// <summary>
		/// Yields every descendant depth first, each parent before its children.
		/// </summary>
		private static IEnumerable<Control> All(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				yield return child;
				foreach (Control grandChild in All(child))
					yield return grandChild;
			}
		}

		[Fact]
		public void ZoomLevelsPage_HeadingReadsLayerWorldLevelStreetLevel()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Name\tX\tY\r\nA\t1\t2\r\n")));
				Document document = application.Document;
				MapChart map = null;
				// The page and the map chart are added inside a transaction on the document.
				document.Transactions.ExecuteTransaction(() =>
				{
					Page page = document.Pages.AddNew("Map");
					map = page.Visuals.AddNew<MapChart>();
				});

				const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				Type viewType = Type.GetType("Elteno.Dxp.Application.WebView.Plots.MapChartWebView, Elteno.Dxp.Application", true);
				var view = (IDisposable)Activator.CreateInstance(viewType, Any, null, new object[] { map }, null);
				var controller = (IDisposable)Activator.CreateInstance(typeof(MapChartWebViewController), Any, null, new object[] { view }, null);
				PropertyInfo dialogProperty = null;
				// DeclaredOnly makes each step look at one class only, so the loop walks base
				// types until one of them declares PropertyDialog.
				for (Type type = controller.GetType(); dialogProperty == null; type = type.BaseType)
					dialogProperty = type.GetProperty("PropertyDialog", Any | BindingFlags.DeclaredOnly);
				var dialog = (PropertyDialog)dialogProperty.GetValue(controller, null);
				try
				{
					using (var mainWindow = new Form { Size = new Size(1200, 900) })
					{
						mainWindow.Show();
						dialog.ShowPage(Properties.Resources.ZoomLevelsPropertyPageTitle, null, mainWindow);
						// Processing pending messages lets the dialog appear and lay out before
						// its controls are searched.
						System.Windows.Forms.Application.DoEvents();
						PropertyDialogView dialogView = System.Windows.Forms.Application.OpenForms.OfType<PropertyDialogView>().Single();
						// Single requires exactly one control named headerPanel anywhere under the
						// dialog view.
						Control header = All(dialogView).Single(c => c.Name == "headerPanel");
						Assert.Equal(new[] { "Layer", "World level", "Street level" },
							All(header).OfType<Label>().OrderBy(l => l.Left).Select(l => l.Text));
						dialog.Close();
						System.Windows.Forms.Application.DoEvents();
					}
				}
				finally
				{
					dialog.Dispose();
					controller.Dispose();
					view.Dispose();
				}
			});
		}
	}
}
