using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ModuleHandling;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The PostgreSQL connection dialog as a user sets up a new PostgreSQL data source: the adapter's
	/// view model opened in the dialog that 089's add-in registers for it, against the PostgreSQL
	/// server on 127.0.0.1:5432 (role and database elteno, password elteno) that CI starts.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class PostgreSqlConnectionDialogTests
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

		private static T Find<T>(Form dialog, string name) where T : Control => All(dialog).OfType<T>().Single(c => c.Name == name);

		/// <summary>
		/// The add-ins of the PostgreSQL module, made as the program's add-in manager makes them: each
		/// extension its module.xml names, resolved among the modules' assemblies and created.
		/// </summary>
		private static IAddIn[] PostgreSqlAddIns()
		{
			string folder = Path.GetDirectoryName(typeof(Elteno.Dxp.Application.AnalysisApplication).Assembly.Location);
			ClientModule module = ClientModule.Load(Path.Combine(folder, "Elteno.Dxp.Data.Adapters.PostgreSql", ClientModule.DocumentFileName));
			var assemblies = new ModulesService(new[] { module }).GetAvailableAssemblies().ToList();
			return module.Extensions.Select(extension => (IAddIn)Activator.CreateInstance(ModulesService.ResolveType(extension.FullTypeName, assemblies))).ToArray();
		}

		/// <summary>
		/// Runs <see cref="DataAdapterUtilities.TrySetUpDataSource"/> for the PostgreSQL adapter. Once the
		/// dialog shows, <paramref name="fill"/> notes and types, and the button named
		/// <paramref name="button"/> is clicked after the tick returns; a dialog still open after half a
		/// minute notes its error and is cancelled.
		/// </summary>
		private static DataAccessDataSource Show(DataAdapterExecutionContext context, DataAdapterFactory factory, Action<Form> fill, string button, List<string> steps)
		{
			using (var timer = new Timer { Interval = 100 })
			{
				int tick = 0;
				timer.Tick += delegate
				{
					Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
					if (dialog == null)
						return;
					if (++tick == 1)
						fill(dialog);
					else if (tick == 3)
						dialog.BeginInvoke((Action)Find<Button>(dialog, button).PerformClick);
					else if (tick == 300)
					{
						timer.Stop();
						steps.Add("still open: " + Find<AsynchronousTaskStatusIndicator>(dialog, "asynchronousTaskStatusIndicator").DisplayErrorMessage);
						dialog.BeginInvoke((Action)Find<Button>(dialog, "cancelButton").PerformClick);
					}
				};
				timer.Start();
				AdapterCredentials credentials;
				return DataAdapterUtilities.TrySetUpDataSource(null, context, factory, out credentials);
			}
		}

		/// <summary>
		/// The dialog opens with its server box empty and Connect off; with server, user, password and
		/// database typed, Connect opens the connection to the server and closes the dialog with OK, its
		/// view model holding what was typed. Opened again, it lists that server and its elteno database.
		/// </summary>
		[Fact]
		public void Connect_OpensTheTypedDatabase_AndTheViewModelHoldsWhatWasTyped()
		{
			AnalysisHost.Run(application =>
			{
				var context = new DataAdapterExecutionContext(application);
				DataAdapterFactory factory = application.GetService<GlobalDataAdapterRegistry>().GetDataAdapterFactory(new DataAdapterTypeIdentifier("Elteno.PostgreSqlAdapter"));
				var steps = new List<string>();
				DataAdapterViewModel model = null;
				DataAccessDataSource dataSource = Show(context, factory, dialog =>
				{
					model = (DataAdapterViewModel)dialog.GetType().GetField("model", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
					var connect = Find<Button>(dialog, "connectButton");
					steps.Add(dialog.Text + ": server '" + Find<ComboBox>(dialog, "serverNameComboBox").Text + "', " + connect.Text + " " + (connect.Enabled ? "on" : "off"));
					Find<ComboBox>(dialog, "serverNameComboBox").Text = "127.0.0.1";
					Find<TextBox>(dialog, "usernameTextBox").Text = "elteno";
					Find<TextBox>(dialog, "passwordTextBox").Text = "elteno";
					Find<ComboBox>(dialog, "databasesComboBox").Text = "elteno";
					steps.Add("typed: " + connect.Text + " " + (connect.Enabled ? "on" : "off"));
				}, "connectButton", steps);
				Assert.True(dataSource != null, string.Join(" | ", steps));
				var builder = (DatabaseAdapterBuilder)model.GetType().GetProperty("Builder").GetValue(model);
				Assert.Equal("127.0.0.1", builder.GetType().GetProperty("DataSource").GetValue(builder));
				Assert.Equal("elteno", model.CredentialSettings.UserId);
				Assert.Equal("elteno", builder.Database);

				Assert.Null(Show(context, factory, dialog =>
				{
					var databases = Find<ComboBox>(dialog, "databasesComboBox");
					steps.Add("again: server '" + Find<ComboBox>(dialog, "serverNameComboBox").Text + "', databases " + string.Join(",", databases.Items.Cast<object>()) + ", database '" + databases.Text + "'");
				}, "cancelButton", steps));
				Assert.Equal(new[]
				{
					"PostgreSQL Connection: server '', Connect off", "typed: Connect on",
					"again: server '127.0.0.1', databases elteno, database 'elteno'"
				}, steps);
			}, PostgreSqlAddIns());
		}
	}
}
