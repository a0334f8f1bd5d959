using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Forms.Application.UserPreferences;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// Tools > Options as its menu item opens it (<see cref="PreferenceDialog.EditPreferences"/> with the
	/// application as service provider), modal over the main window, with a CSV file open. The application runs
	/// behind the licence check of a server that granted nothing.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class PreferenceDialogTests
	{
		private const string Sales = "Category,Region,Sales\r\nA,East,10\r\nB,West,20\r\nA,West,30\r\nC,East,40\r\n";

		private static IEnumerable<Control> All(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				yield return child;
				foreach (Control grandChild in All(child))
					yield return grandChild;
			}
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

		/// <summary>
		/// Opens Tools > Options over a main window (MainForm.Current, without its web view) and runs
		/// <paramref name="whileOpen"/> on the open dialog from its message loop; <paramref name="whileOpen"/>
		/// closes it (a failure in it closes the dialog and is thrown once it has closed).
		/// </summary>
		private static void ToolsOptions(AnalysisApplication application, Action<PreferenceDialogView> whileOpen)
		{
			var mainWindow = (MainForm)Activator.CreateInstance(typeof(MainForm), true);
			MainFormManager.Singleton.Add(mainWindow);
			Exception failure = null;
			try
			{
				using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
				{
					timer.Tick += delegate
					{
						PreferenceDialogView shown = System.Windows.Forms.Application.OpenForms.OfType<PreferenceDialogView>().FirstOrDefault(f => f.Visible);
						if (shown == null)
							return;
						timer.Stop();
						try
						{
							whileOpen(shown);
						}
						catch (Exception e)
						{
							failure = e;
							shown.DialogResult = DialogResult.Abort;
						}
					};
					timer.Start();
					PreferenceDialog.EditPreferences(application);
				}
			}
			finally
			{
				MainFormManager.Singleton.Remove(mainWindow);
			}
			if (failure != null)
				throw new Exception("While open: " + failure.Message, failure);
		}

		/// <summary>
		/// The dialog opens on its first page, Application, whose language list offers English (United States),
		/// the language the client's resources are written in.
		/// </summary>
		[Fact]
		public void ToolsOptions_OpensOnApplicationPage_ListingEnglish()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				string title = null;
				string[] languages = null;
				ToolsOptions(application, dialog =>
				{
					title = All(dialog).Single(c => c.Name == "LabelTitle").Text;
					ComboBox language = All(dialog).OfType<ComboBox>().Single(c => c.Name == "languageComboBox");
					languages = language.Items.Cast<object>().Select(item => language.GetItemText(item).Trim()).ToArray();
					dialog.CancelButton.PerformClick();
				});
				Assert.Equal("Application", title);
				Assert.Contains("English (United States)", languages);
			});
		}

		/// <summary>
		/// The Formatting page, chosen from the list, shows the number categories of its first data type
		/// (Integer) by name; each category is a control of its own type, which the list box reads through
		/// their common interface. Run in the culture of a user's locale (the currency list keys on it).
		/// </summary>
		[Fact]
		public void FormattingPage_ListsTheNumberCategories()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
				Exception error = null;
				ThreadExceptionEventHandler handler = (sender, e) => error = e.Exception;
				System.Windows.Forms.Application.ThreadException += handler;
				string[] categories = null;
				try
				{
					ToolsOptions(application, dialog =>
					{
						TreeView list = All(dialog).OfType<TreeView>().Single();
						// Chosen from the message loop, as a click on the list chooses it.
						IAsyncResult chosen = list.BeginInvoke((Action)(() => list.SelectedNode = Nodes(list.Nodes).Single(n => n.Text == "Formatting")));
						System.Windows.Forms.Application.DoEvents();
						list.EndInvoke(chosen);
						ListBox categoryList = All(dialog).OfType<ListBox>().Single(c => c.Name == "columnCategoriesListBox");
						categories = categoryList.Items.Cast<object>().Select(categoryList.GetItemText).ToArray();
						dialog.CancelButton.PerformClick();
					});
				}
				finally
				{
					System.Windows.Forms.Application.ThreadException -= handler;
					Thread.CurrentThread.CurrentCulture = culture;
				}
				Assert.Null(error);
				Assert.Equal(new[] { "General", "Currency", "Percentage", "Scientific", "Number", "Custom" }, categories);
			});
		}
	}
}
