using Xunit;

namespace Elteno.Dxp.Main.Tests
{
	public partial class ClientJobsTests
	{
		/// <summary>
		/// The designer opens from its menu item over the main window with the server's data source
		/// types; browsing the saved data source shows the server's fault in the designer's error
		/// dialog; the folder made with nothing selected, the data source, the filter and the
		/// information link are listed when it opens again, and its search finds the elements.
		/// </summary>
		[Fact]
		public void InformationDesigner_KeepsWhatItSaves_AndShowsTheServersFaultOnBrowsing()
		{
			string[] steps = run.Result("information designer").Split(new[] { "; " }, System.StringSplitOptions.None);
			Assert.Equal("over MainForm, types MySQL,PostgreSQL", steps[0]);
			Assert.StartsWith("browsed Warehouse: InformationModelException at Elteno.Dxp.Data: The server stand-in reaches no database", steps[1]);
			Assert.Equal(new[] { "listed Sales: Orders,Always,Warehouse", "found Orders,Always" }, new[] { steps[2], steps[3] });
		}

		/// <summary>The saved information link opened as data: the import reports the server's fault.</summary>
		[Fact]
		public void InformationLink_OpenedAsData_EndsInTheServersFault()
		{
			Assert.StartsWith("error: ImportException: Failed to execute data query: The server stand-in reaches no database", run.Result("information link as data"));
		}
	}
}
