using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.WebView;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The Properties dialog of a bar chart as the visual's Properties menu item shows it
	/// (PlotWebViewController's ShowProperties: the controller builds
	/// its dialog and shows the General page over the main window without a modal loop), with the
	/// message filter of the running client in place; the user then chooses each page of the list in
	/// turn. The application runs behind the licence check of a server that granted nothing.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class PropertyDialogTests
	{
		private const string Sales = "Category\tRegion\tSales\r\nA\tEast\t10\r\nB\tWest\t20\r\nA\tWest\t30\r\nC\tEast\t40\r\n";

		/// <summary>Controls whose children are their own parts, not laid out on the page.</summary>
		private static bool IsComposite(Control control)
		{
			return control is UpDownBase || control is DataGridView || control is PropertyGrid || control is ListView
				|| control is TreeView || control is TextBoxBase || control is ComboBox || control is ToolStrip
				|| control is DateTimePicker;
		}

		private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				yield return node;
				foreach (TreeNode child in Nodes(node.Nodes))
					yield return child;
			}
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
		/// The visible controls of <paramref name="parent"/> (and theirs in turn) that lie outside what
		/// its user can see or scroll to: its client area, or all of its scrolled area where it scrolls.
		/// A control docked to fill its parent is laid out within it.
		/// </summary>
		private static void Unreachable(Control parent, string path, List<string> faults)
		{
			if (IsComposite(parent) || parent.ClientSize.Width == 0 || parent.ClientSize.Height == 0)
				return;
			Rectangle area = parent is ScrollableControl scrollable && scrollable.AutoScroll ? scrollable.DisplayRectangle : parent.ClientRectangle;
			foreach (Control child in parent.Controls.Cast<Control>().Where(c => c.Visible))
			{
				string name = path + "/" + (string.IsNullOrEmpty(child.Name) ? child.GetType().Name : child.Name);
				if (!(parent is TabControl) && child.Dock != DockStyle.Fill && !area.Contains(child.Bounds))
					faults.Add(name + " " + child.Bounds + " outside " + area);
				Unreachable(child, name, faults);
			}
		}

		/// <summary>
		/// The dialog shows Close and Help; every page opens when it is chosen in the list, and each
		/// visible control of the page lies where the page area shows it or scrolls to it.
		/// </summary>
		[Fact]
		public void BarChartProperties_OpenEachPage_WithEveryControlInReach()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				BarChart bar = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					Page page = document.Pages.AddNew("Bars");
					page.AutoConfigure(null);
					bar = page.Visuals.AddNew<BarChart>();
					bar.Data.DataTableReference = document.Data.Tables.Single();
					bar.XAxis.Expression = "<[Category]>";
					bar.YAxis.Expression = "Sum([Sales])";
				});

				// The bar chart's web view and its controller, as the main window makes them for the
				// visual on show; the controller builds its dialog, title and icon on first use.
				Type viewType = Type.GetType("Elteno.Dxp.Web.Forms.Visuals.Plots.BarChartWebView, Elteno.Dxp.Web", true);
				const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				var view = (IDisposable)Activator.CreateInstance(viewType, Any, null, new object[] { bar }, null);
				var controller = (BarChartWebViewController)Activator.CreateInstance(typeof(BarChartWebViewController), Any, null, new object[] { view }, null);
				PropertyInfo dialogProperty = null;
				for (Type type = controller.GetType(); dialogProperty == null; type = type.BaseType)
					dialogProperty = type.GetProperty("PropertyDialog", Any | BindingFlags.DeclaredOnly);
				var dialog = (PropertyDialog)dialogProperty.GetValue(controller, null);

				var faults = new List<string>();
				var opened = new List<string>();
				try
				{
					using (new DocumentViewMessageFilter())
					using (var mainWindow = new Form { Size = new Size(1200, 900) })
					{
						mainWindow.Show();
						dialog.ShowPage(Properties.Resources.GeneralPropertyDialogTitle, null, mainWindow);
						System.Windows.Forms.Application.DoEvents();
						PropertyDialogView dialogView = System.Windows.Forms.Application.OpenForms.OfType<PropertyDialogView>().Single();
						Assert.Equal(new[] { "Close", "&Help" }, All(dialogView).OfType<Button>().Where(b => b.Visible && b.Parent.Parent == dialogView).OrderBy(b => b.Left).Select(b => b.Text));
						TreeView list = All(dialogView).OfType<TreeView>().Single();
						Control area = All(dialogView).Single(c => c.Name == "propertyPanel");
						foreach (TreeNode node in Nodes(list.Nodes).ToList())
						{
							// Chosen from the message loop, as a click on the list chooses it.
							IAsyncResult chosen = list.BeginInvoke((Action)(() => list.SelectedNode = node));
							System.Windows.Forms.Application.DoEvents();
							list.EndInvoke(chosen);
							if (area.Controls.Count == 1)
								opened.Add(node.FullPath);
							Unreachable(area, node.FullPath, faults);
						}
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
				Assert.Equal(new[] { "General", "Data", "Appearance", "Formatting", "Fonts", "Category Axis", "Value Axis", "Colors", "Actions",
					"Labels", "Tooltip", "Legend", "Trellis", "Lines & Curves", "Selections", "Rules" }, opened);
				Assert.True(faults.Count == 0, string.Join("\n", faults));
			});
		}
	}
}
