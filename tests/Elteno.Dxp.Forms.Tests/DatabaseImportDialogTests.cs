using System.Data.Common;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Data.Import.Database;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The database import dialog (File > Open from > Database), opened on saved settings.
	/// </summary>
	public class DatabaseImportDialogTests
	{
		private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;

		/// <summary>The provider saved in the settings is the one selected when the dialog opens.</summary>
		[Fact]
		public void Open_SelectsTheSavedProvider()
		{
			string name = null;
			foreach (System.Data.DataRow row in DbProviderFactories.GetFactoryClasses().Rows)
			{
				if ((string)row["InvariantName"] == "System.Data.OleDb")
					name = (string)row["Name"];
			}
			Assert.NotNull(name);

			using (var dialog = new DatabaseImportDialog(new DatabaseDataSourceSettings("System.Data.OleDb", null, null, false, true)))
			{
				var list = (ListBox)typeof(DatabaseImportDialog).GetField("datasourceListBox", Any).GetValue(dialog);
				Assert.Equal(name, list.SelectedItem);
			}
		}

		/// <summary>
		/// The connection string a provider's setup returns is shown with its password masked, as
		/// the dialog shows it after Configure.
		/// </summary>
		[Fact]
		public void ShownConnectionString_MasksThePassword()
		{
			using (var dialog = new DatabaseImportDialog(new DatabaseDataSourceSettings(null, null, null, false, true)))
			{
				string shown = (string)typeof(DatabaseImportDialog).GetMethod("HidePassword", Any).Invoke(dialog, new object[] { "Data Source=db;Pwd=secret;User=sa" });
				Assert.DoesNotContain("secret", shown);
				Assert.Contains("**********", shown);
			}
		}
	}
}
