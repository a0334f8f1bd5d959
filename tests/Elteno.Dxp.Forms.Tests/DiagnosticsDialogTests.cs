using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Forms.Application;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// Help > Support Diagnostics, as its menu item creates the dialog (FormsMenuItems'
	/// SupportDiagnostics), behind the licence check.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class DiagnosticsDialogTests
	{
		/// <summary>
		/// The Product tab's list of loaded assemblies holds the client's own, with their file and
		/// assembly versions.
		/// </summary>
		[Fact]
		public void SupportDiagnostics_ProductTab_ListsClientAssemblies()
		{
			AnalysisHost.Run(application =>
			{
				using (var dialog = new DiagnosticsDialog(application))
				{
					var fileListView = (ListView)typeof(DiagnosticsDialog).GetField("fileListView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
					ListViewItem forms = fileListView.Items.Cast<ListViewItem>().Single(item => item.Text == "Elteno.Dxp.Forms.dll");
					Assert.StartsWith("14.6.", forms.SubItems[1].Text);
					Assert.Equal(typeof(DiagnosticsDialog).Assembly.GetName().Version.ToString(), forms.SubItems[2].Text);
				}
			});
		}
	}
}
