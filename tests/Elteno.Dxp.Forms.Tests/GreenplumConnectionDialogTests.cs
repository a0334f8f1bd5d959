using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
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
	/// The Greenplum connection dialog as a user sets up a new Greenplum data source: the adapter's
	/// view model opened in the dialog that 068's add-in registers for it.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class GreenplumConnectionDialogTests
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

		private static Control Find(Form dialog, string name) => All(dialog).Single(c => c.Name == name);

		/// <summary>
		/// The add-ins of the Greenplum module, made as the program's add-in manager makes them: each
		/// extension its module.xml names, resolved among the modules' assemblies and created.
		/// </summary>
		private static IAddIn[] GreenplumAddIns()
		{
			string folder = Path.GetDirectoryName(typeof(Elteno.Dxp.Application.AnalysisApplication).Assembly.Location);
			ClientModule module = ClientModule.Load(Path.Combine(folder, "Elteno.Dxp.Data.Adapters.Greenplum", ClientModule.DocumentFileName));
			var assemblies = new ModulesService(new[] { module }).GetAvailableAssemblies().ToList();
			return module.Extensions.Select(extension => (IAddIn)Activator.CreateInstance(ModulesService.ResolveType(extension.FullTypeName, assemblies))).ToArray();
		}

		/// <summary>The control's bounds on the dialog.</summary>
		private static Rectangle OnDialog(Control control, Form dialog)
		{
			var bounds = control.Bounds;
			for (Control parent = control.Parent; parent != dialog; parent = parent.Parent)
				bounds.Offset(parent.Location);
			return bounds;
		}

		/// <summary>
		/// The caption's text and where it stands: "beside" left of the box on its row, "above" just over
		/// it, else "away".
		/// </summary>
		private static string Where(Form dialog, string caption, string box)
		{
			Control label = Find(dialog, caption);
			Rectangle c = OnDialog(label, dialog), b = OnDialog(Find(dialog, box), dialog);
			if (c.Right <= b.Left && Math.Abs((c.Top + c.Bottom) - (b.Top + b.Bottom)) <= b.Height)
				return label.Text + " beside";
			if (c.Bottom <= b.Top && b.Top - c.Bottom <= 8 && c.Left < b.Right && b.Left < c.Right)
				return label.Text + " above";
			return label.Text + " away";
		}

		/// <summary>
		/// Opened by <see cref="DataAdapterUtilities.TrySetUpDataSource"/> for the Greenplum adapter, the
		/// dialog reads top to bottom server, user name, password and database, the order the code reads
		/// them in, each caption beside or above the box it names.
		/// </summary>
		[Fact]
		public void Captions_StandBesideTheirBoxes_InTheOrderTheyAreFilled()
		{
			AnalysisHost.Run(application =>
			{
				var context = new DataAdapterExecutionContext(application);
				DataAdapterFactory factory = application.GetService<GlobalDataAdapterRegistry>().GetDataAdapterFactory(new DataAdapterTypeIdentifier("Elteno.GreenplumAdapter"));
				var pairs = new[]
				{
					("serverNameLabel", "serverNameComboBox"), ("usernameLabel", "usernameTextBox"),
					("passwordLabel", "passwordTextBox"), ("databaseLabel", "databasesComboBox")
				};
				var seen = new List<string>();
				using (var timer = new Timer { Interval = 100 })
				{
					timer.Tick += delegate
					{
						Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
						if (dialog == null)
							return;
						timer.Stop();
						seen.AddRange(pairs.OrderBy(pair => OnDialog(Find(dialog, pair.Item2), dialog).Top).Select(pair => Where(dialog, pair.Item1, pair.Item2)));
						dialog.BeginInvoke((Action)((Button)Find(dialog, "cancelButton")).PerformClick);
					};
					timer.Start();
					AdapterCredentials credentials;
					Assert.Null(DataAdapterUtilities.TrySetUpDataSource(null, context, factory, out credentials));
				}
				Assert.Equal(new[] { "Server name: beside", "Username: beside", "Password: beside", "Database: beside" }, seen);
			}, GreenplumAddIns());
		}
	}
}
