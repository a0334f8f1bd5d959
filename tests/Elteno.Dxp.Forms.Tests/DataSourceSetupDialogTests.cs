using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.DraraNorLdm;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Framework.AddIn;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// A new data source set up as the library's data access page sets one up: the adapter's view
	/// model opened in the dialog an add-in registers for it, shown modally, and turned into a data
	/// source on OK. The DraraNor LDM connection dialog comes from Elteno.Dxp.Forms.Data.Access's
	/// add-in, which the program loads by name from its add-in list.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class DataSourceSetupDialogTests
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

		/// <summary>The add-in as the add-in manager makes it from its configured type name.</summary>
		private static IAddIn DataAccessFormsAddIn()
		{
			Type type = Assembly.Load("Elteno.Dxp.Forms.Data.Access").GetType("Elteno.Dxp.Forms.Data.Access.DataAccessFormsAddIn", true);
			return (IAddIn)Activator.CreateInstance(type, true);
		}

		/// <summary>
		/// Runs <see cref="DataAdapterUtilities.TrySetUpDataSource"/> for the DraraNor LDM adapter. Once
		/// the dialog shows, its state is noted, <paramref name="server"/> is typed when given, and the
		/// button named <paramref name="button"/> is clicked after the tick returns (a timer does not
		/// tick again while its own handler runs).
		/// </summary>
		private static DataAccessDataSource SetUp(DataAdapterExecutionContext context, DataAdapterFactory factory, string server, string button, List<string> steps)
		{
			using (var timer = new Timer { Interval = 100 })
			{
				int tick = 0;
				timer.Tick += delegate
				{
					Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
					if (dialog == null)
						return;
					switch (++tick)
					{
						case 1:
							var serverBox = All(dialog).OfType<ComboBox>().Single(c => c.Name == "serverComboBox");
							var ok = All(dialog).OfType<Button>().Single(b => b.Name == "okButton");
							var cancel = All(dialog).OfType<Button>().Single(b => b.Name == "cancelButton");
							steps.Add(dialog.GetType().Name + ": server '" + serverBox.Text + "', ok " + (ok.Enabled ? "on" : "off") + ", cancel " + (cancel.Enabled ? "on" : "off"));
							if (server != null)
							{
								serverBox.Text = server;
								steps.Add("typed: ok " + (ok.Enabled ? "on" : "off"));
							}
							break;
						case 3:
							timer.Stop();
							dialog.BeginInvoke((Action)All(dialog).OfType<Button>().Single(b => b.Name == button).PerformClick);
							break;
					}
				};
				timer.Start();
				AdapterCredentials credentials;
				return DataAdapterUtilities.TrySetUpDataSource(null, context, factory, out credentials);
			}
		}

		/// <summary>
		/// The connection dialog opens with its server box and OK and Cancel, OK off while the server is
		/// empty; a typed server and OK give a data source whose adapter points at that server; Cancel
		/// gives no data source.
		/// </summary>
		[Fact]
		public void ConnectionDialog_HandsBackTheTypedServer_AndCancelGivesNone()
		{
			AnalysisHost.Run(application =>
			{
				var context = new DataAdapterExecutionContext(application);
				DataAdapterFactory factory = application.GetService<GlobalDataAdapterRegistry>().GetDataAdapterFactory(DraraNorLdmAdapterFactory.TypeIdentifier);

				var steps = new List<string>();
				DataAccessDataSource dataSource = SetUp(context, factory, "lv://ldm.example:10080", "okButton", steps);
				Assert.NotNull(dataSource);
				Assert.Equal("lv://ldm.example:10080", ((DraraNorLdmAdapter)dataSource.DataSourceLink.DataAdapter).Server);

				Assert.Null(SetUp(context, factory, null, "cancelButton", steps));

				Assert.Equal(new[]
				{
					"DraraNorLdmConnectionDialog: server '', ok off, cancel on", "typed: ok on",
					"DraraNorLdmConnectionDialog: server '', ok off, cancel on"
				}, steps);
			}, new[] { DataAccessFormsAddIn() });
		}
	}
}
