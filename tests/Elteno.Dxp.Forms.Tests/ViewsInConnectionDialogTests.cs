/*
 * Drives the whole new-connection flow of the PostgreSQL adapter against a live database. A
 * uniquely named table is created, then TrySetUpDataConnection runs while a WinForms timer acts on
 * each modal dialog as it appears, and the dialog steps seen plus the resulting model are compared
 * with the expected sequence. Every 200 ms the timer finds the newest visible modal form and
 * records its title when it changes. It fills and submits the connection dialog once, then in the
 * views dialog adds the table, checks that the table is painted and that its columns fit, and
 * presses Ok, or cancels after 150 ticks. Clicks are posted with BeginInvoke, and the table is
 * dropped in finally.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ModuleHandling;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// A new data connection set up as Manage Data Connections > New > PostgreSQL sets one up
	/// (<see cref="DataAdapterUtilities.TrySetUpDataConnection"/>), with the feature toggles as the
	/// client starts with them, against the PostgreSQL server on 127.0.0.1:5432 (role and database
	/// elteno, password elteno) that CI starts.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class ViewsInConnectionDialogTests
	{
		/// <summary>
		/// ODBC connection string used only to create and drop the test table directly, outside the
		/// program.
		/// </summary>
		private const string Database = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=elteno;Uid=elteno;Pwd=elteno";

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
		/// Single throws if no control of type T has the name, or if more than one does.
		/// </summary>
		private static T Find<T>(Form dialog, string name) where T : Control => All(dialog).OfType<T>().Single(c => c.Name == name);

		private static void Execute(string sql)
		{
			using (var connection = new OdbcConnection(Database))
			using (OdbcCommand command = connection.CreateCommand())
			{
				connection.Open();
				command.CommandText = sql;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>The add-ins of the PostgreSQL module, made as the program's add-in manager makes them.</summary>
		private static IEnumerable<IAddIn> PostgreSqlAddIns()
		{
			// The module document is loaded from its folder beside the application assembly.
			// ModulesService resolves the module's assemblies, and each extension type is created
			// through its parameterless constructor.
			string folder = Path.GetDirectoryName(typeof(Elteno.Dxp.Application.AnalysisApplication).Assembly.Location);
			ClientModule module = ClientModule.Load(Path.Combine(folder, "Elteno.Dxp.Data.Adapters.PostgreSql", ClientModule.DocumentFileName));
			var assemblies = new ModulesService(new[] { module }).GetAvailableAssemblies().ToList();
			return module.Extensions.Select(extension => (IAddIn)Activator.CreateInstance(ModulesService.ResolveType(extension.FullTypeName, assemblies)));
		}

		/// <summary>The modelling view handler and the data dialogs' views, as the Forms part registers them.</summary>
		private sealed class DataForms : Elteno.Dxp.Application.Extension.AddIn
		{
			protected override void RegisterGlobalServices(ServiceRegistrar registrar) => registrar.Register<IModelingViewHandler>(new FormsModelingViewHandler());

			protected override void OnGlobalServicesRegistered(ServiceProvider serviceProvider) => DataFormsServiceRegistryExtensions.UseGlobalServices(serviceProvider);
		}

		/// <summary>Whether the tree view paints anything but its background inside <paramref name="node"/>'s row.</summary>
		private static bool Painted(TreeView tree, TreeNode node)
		{
			// The pixel 4 in from the bottom-right corner is taken as the background. Any other
			// colour in the node's row, 2 pixels in from the sides and below the row's top, counts
			// as painted.
			using (var bitmap = new Bitmap(tree.Width, tree.Height))
			{
				tree.DrawToBitmap(bitmap, new Rectangle(Point.Empty, tree.Size));
				Color background = bitmap.GetPixel(tree.Width - 4, tree.Height - 4);
				for (int x = 2; x < tree.Width - 2; x++)
					for (int y = node.Bounds.Top + 2; y < node.Bounds.Bottom; y++)
						if (bitmap.GetPixel(x, y).ToArgb() != background.ToArgb())
							return true;
			}
			return false;
		}

		/// <summary>
		/// Connect opens the views dialog; the table chosen in the tables list and added shows in the
		/// views list, painted, with its columns in the columns list, and Ok hands back a model with
		/// that view.
		/// </summary>
		[Fact]
		public void NewConnection_ShowsTheViewsDialog_AndAnAddedTableIsAView()
		{
			// Eight hex characters of a GUID keep the table name unique between runs against the
			// same database.
			string table = "views_dialog_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Execute("CREATE TABLE public." + table + " (id integer PRIMARY KEY, city varchar(20), amount numeric(10,2))");
			try
			{
				AnalysisHost.Run(application =>
				{
					var context = new DataAdapterExecutionContext(application);
					DataAdapterFactory factory = application.GetService<GlobalDataAdapterRegistry>().GetDataAdapterFactory(new DataAdapterTypeIdentifier("Elteno.PostgreSqlAdapter"));
					var steps = new List<string>();
					using (var timer = new Timer { Interval = 200 })
					{
						Form shown = null;
						int tick = 0;
						timer.Tick += delegate
						{
							// LastOrDefault picks the most recently opened visible modal form, the
							// one currently waiting for input.
							Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
							if (dialog == null)
								return;
							if (dialog != shown)
							{
								shown = dialog;
								// tick counts the ticks since this dialog appeared, so the
								// connection form is filled on its first tick only and the 150
								// tick limit applies to each dialog separately.
								tick = 0;
								steps.Add(dialog.Text);
							}
							tick++;
							if (dialog.Name == "PostgreSqlConnectionDialog" && tick == 1)
							{
								Find<ComboBox>(dialog, "serverNameComboBox").Text = "127.0.0.1";
								Find<TextBox>(dialog, "usernameTextBox").Text = "elteno";
								Find<TextBox>(dialog, "passwordTextBox").Text = "elteno";
								Find<ComboBox>(dialog, "databasesComboBox").Text = "elteno";
								// BeginInvoke posts the click so that it runs after this handler
								// returns, inside the dialog's own message loop.
								dialog.BeginInvoke((Action)Find<Button>(dialog, "connectButton").PerformClick);
							}
							else if (dialog.Name == "TabularVirtualJoinViewsDialog2")
							{
								VirtualTreeViewModel tables = Find<VirtualTreeView>(dialog, "sourceTablesTreeView").Model;
								var views = Find<TreeView>(dialog, "virtualTablesTreeView");
								var columns = Find<ListView>(dialog, "columnsListView");
								TreeNode view = views.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == table);
								int row = tables.ViewNodes.ToList().FindIndex(n => n.Text == table);
								// The table is selected and added once. After the add the view
								// exists, and a row that is already selected is not selected
								// again.
								if (view == null && row >= 0 && tables.SelectedIndex != row)
								{
									tables.SelectedIndex = row;
									dialog.BeginInvoke((Action)Find<Button>(dialog, "addTablesButton").PerformClick);
								}
								else if (view != null && columns.Items.Count > 0)
								{
									// Ready once the view and its columns appear: the step records
									// the view names, whether the view's row is painted, and
									// whether the last column item ends within the list's client
									// area.
									timer.Stop();
									steps.Add("views: " + string.Join(", ", views.Nodes.Cast<TreeNode>().Select(n => n.Text)) + (Painted(views, view) ? " painted" : " blank"));
									ListViewItem last = columns.Items[columns.Items.Count - 1];
									steps.Add("columns: " + string.Join(", ", columns.Items.Cast<ListViewItem>().Select(i => i.Text))
										+ (last.Bounds.Bottom <= columns.ClientSize.Height ? " shown" : " hidden"));
									dialog.BeginInvoke((Action)Find<Button>(dialog, "okButton").PerformClick);
								}
								else if (tick == 150)
								{
									// After 150 ticks, 30 seconds, the dialog is cancelled, and
									// the still open step makes the final comparison fail.
									timer.Stop();
									steps.Add("still open");
									dialog.BeginInvoke((Action)Find<Button>(dialog, "cancelButton").PerformClick);
								}
							}
						};
						timer.Start();
						VirtualJoinViewsModel model = null;
						try
						{
							// Blocks in the modal dialogs until the timer closes them; an
							// exception is recorded as a step instead of ending the test here.
							model = DataAdapterUtilities.TrySetUpDataConnection(null, factory, context);
						}
						catch (Exception e)
						{
							steps.Add(e.GetBaseException().Message);
						}
						timer.Stop();
						// When no model comes back, the joined steps show how far the flow got.
						Assert.True(model != null, string.Join(" | ", steps));
						steps.Add("model: " + string.Join(", ", model.ModellingBuilder.VirtualJoinViewBuilders.Select(b => b.Name)));
					}
					// The expected steps are the two dialog titles, the views and columns checks,
					// and the model's single view builder named after the table.
					Assert.Equal(new[]
					{
						"PostgreSQL Connection", "Views in Connection",
						"views: " + table + " painted", "columns: id, city, amount shown",
						"model: " + table
					}, steps);
				}, PostgreSqlAddIns().Concat(new IAddIn[] { new DataForms() }).ToArray());
			}
			finally
			{
				// Runs whether or not the test passed, so the table is removed from the database.
				Execute("DROP TABLE IF EXISTS public." + table);
			}
		}
	}
}
