using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Application.Library;
using Elteno.Dxp.Forms.Data.InformationDesigner;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Framework;

namespace Elteno.Dxp.Main.Tests
{
	internal static partial class ClientChild
	{
		/// <summary>
		/// Tools &gt; Information Designer, clicked in the main window's page (a POST of
		/// <c>MenuItemClicked</c>): the designer opens over the main window with the server's data
		/// source types. New Folder with nothing selected makes a folder in the model's root. Behind
		/// the licence check that hides the data source and filter items (they call CreateElement
		/// and CreateFilterElement), a PostgreSQL data source is saved into the folder and browsed in
		/// the tree, which shows the server's fault, and a filter is saved there; an information link
		/// made of the filter, as the tree's New makes one, is saved there too. Opened again, the
		/// designer lists them and finds the elements by a search. Then the link is opened as data.
		/// </summary>
		private static void InformationDesigner(Form mainForm, AnalysisApplication application)
		{
			Guid link = Guid.Empty;
			Job("information designer", () =>
			{
				DesignerForm designer = OpenDesigner(mainForm);
				string result = "over " + designer.Owner.GetType().Name + ", types " + string.Join(",", designer.Cache.DataSourceTypes.Select(t => t.TypeName));
				Answer<NewFolderDialog>(dialog =>
				{
					All(dialog).OfType<TextBox>().Single().Text = "Sales";
					All(dialog).OfType<Button>().Single(b => b.Name == "okButton").PerformClick();
				});
				Field<ToolStripMenuItem>(designer, "folderMenuItem").PerformClick();
				CachedFolderElement folder = designer.Cache.Root.Children.OfType<CachedFolderElement>().Single();

				designer.CreateElement(ElementType.DataSource, folder);
				var source = All(designer).OfType<DataSourcePanel>().Single();
				Field<ComboBox>(source, "dataSourceTypeCombo").SelectedItem = designer.Cache.DataSourceTypes.Single(t => t.TypeName == "PostgreSQL");
				Field<TextBox>(source, "urlTextBox").Text = "jdbc:postgresql://127.0.0.1:5432/elteno";
				Save(Field<Button>(source, "saveButton"), folder, "Warehouse");
				Answer<ErrorDialog>(dialog =>
				{
					// The designer's message names the data source; its details, the server's fault.
					string details = Field<TextBox>(dialog, "exceptionText").Text;
					result += "; browsed " + (Field<Label>(dialog, "messageLabel").Text.Contains("Warehouse") ? "Warehouse" : "?") + ": " +
						details.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("InformationModelException", StringComparison.Ordinal)) + " " +
						details.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("The server stand-in", StringComparison.Ordinal));
					dialog.Close();
				});
				Field<NavigatorControl>(designer, "navPanel").ExpandTo(folder.Children.OfType<CachedDataSource>().Single());

				designer.CreateFilterElement(new CachedDataSourceColumn[0], folder);
				var filter = All(designer).OfType<FilterPanelControl>().Single();
				Field<TextBox>(Field<SourceColumnExpressionControl>(filter, "filterControl"), "expressionTextBox").Text = "1 = 1";
				Save(Field<Button>(filter, "saveButton"), folder, "Always");
				designer.CreateInformationLink(folder.Children.OfType<CachedFilterElement>(), new CachedJoinElement[0], null);
				Save(Field<Button>(All(designer).OfType<InformationLinkPanelControl>().Single(), "saveButton"), folder, "Orders");
				designer.Close();

				designer = OpenDesigner(mainForm);
				folder = designer.Cache.Root.Children.OfType<CachedFolderElement>().Single();
				link = folder.Children.OfType<CachedInformationLinkElement>().Single().Id;
				var elements = Field<SearchView>(Field<InfoTreeControl>(Field<NavigatorControl>(designer, "navPanel"), "elementsInfoTreeControl"), "rootNode");
				elements.Search("s");
				result += "; listed " + folder.Name + ": " + string.Join(",", folder.Children.Select(c => c.Name)) + "; found " + string.Join(",", elements.Children.Select(c => c.Name));
				designer.Close();
				return result;
			});
			Job("information link as data", () => application.Open(new InformationLinkDataSource(link)) ? "opened" : "not opened");
		}

		/// <summary>Clicks the menu item in the main window's page, as the page does, and waits for the designer.</summary>
		private static DesignerForm OpenDesigner(Form mainForm)
		{
			object browser = mainForm.GetType().GetMethod("GetCurrentBrowser").Invoke(mainForm, null);
			var address = new Uri((string)browser.GetType().GetProperty("Url").GetValue(browser, null));
			string viewId = address.Query.Substring(address.Query.IndexOf("view=", StringComparison.Ordinal) + 5);
			new Thread(() =>
			{
				using (var client = new WebClient())
				{
					client.Headers[HttpRequestHeader.ContentType] = "application/json";
					client.UploadString(new Uri(address, "/AjaxService.asmx/Modify"),
						"{\"viewId\":\"" + viewId + "\",\"method\":\"MenuItemClicked\",\"args\":\"{\\\"id\\\":\\\"toolsCreateInformationLink\\\"}\"}");
				}
			}) { IsBackground = true }.Start();
			for (int i = 0; i < 600; i++)
			{
				System.Windows.Forms.Application.DoEvents();
				DesignerForm designer = System.Windows.Forms.Application.OpenForms.OfType<DesignerForm>().FirstOrDefault(f => f.Visible);
				if (designer != null)
					return designer;
				Thread.Sleep(50);
			}
			throw new TimeoutException("The designer did not open.");
		}

		/// <summary>Clicks a panel's Save and answers its save dialog: the folder chosen in its tree, the name typed, Save.</summary>
		private static void Save(Button save, CachedFolderElement folder, string name)
		{
			Answer<SaveElementDialog>(dialog =>
			{
				Field<InfoTreeControl>(dialog, "infoTree").ExpandTo(folder);
				Field<TextBox>(dialog, "nameTextBox").Text = name;
				Field<Button>(dialog, "saveButton").PerformClick();
			});
			save.PerformClick();
		}

		/// <summary>Runs <paramref name="answer"/> on the next dialog of type <typeparamref name="T"/> once it shows.</summary>
		private static void Answer<T>(Action<T> answer) where T : Form
		{
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += delegate
			{
				T dialog = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (dialog == null)
					return;
				timer.Dispose();
				dialog.BeginInvoke((Action)(() => answer(dialog)));
			};
			timer.Start();
		}

		/// <summary>The value of a private field of <paramref name="owner"/> or of a base class.</summary>
		private static T Field<T>(object owner, string name)
		{
			Type type = owner.GetType();
			while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) == null)
				type = type.BaseType;
			return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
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
	}
}
