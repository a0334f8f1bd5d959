using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Forms.Visuals.Export.Pdf;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The filter value list of the PDF export settings, filled in the background as it is when the
	/// user picks one filter and then another before the first one's values have loaded.
	/// </summary>
	public class PdfExportFilterValuesTests
	{
		private static FilterValueCollection Values(string prefix, int count)
		{
			var values = new FilterValueCollection();
			for (int i = 0; i < count; i++)
				values.Add(new ItemFilterValueInfo(i, prefix + i, prefix + i));
			return values;
		}

		[Fact]
		public void ValuesPickedWhileLoadingReplaceTheEarlierOnes()
		{
			using (var form = new Form())
			{
				var control = new CheckedFilterValueControl { AsynchronMode = true, Dock = DockStyle.Fill };
				form.Controls.Add(control);
				form.Show();
				int completed = 0;
				control.AsyncOperationCompleted += (sender, e) => completed++;

				control.PopulateFilterValues(Values("first", 200));
				control.PopulateFilterValues(Values("second", 3));

				var watch = Stopwatch.StartNew();
				while ((completed == 0 || control.IsLoading) && watch.Elapsed < TimeSpan.FromSeconds(30))
				{
					System.Windows.Forms.Application.DoEvents();
					System.Threading.Thread.Sleep(1);
				}
				// Lets a load that is still queued show itself.
				for (int i = 0; i < 50; i++)
				{
					System.Windows.Forms.Application.DoEvents();
					System.Threading.Thread.Sleep(1);
				}

				var shown = new FilterValueCollection();
				control.FillSettingsFilterValues(shown);
				Assert.Equal(1, completed);
				Assert.False(control.IsLoading);
				Assert.Equal(new[] { "second0", "second1", "second2" }, shown.Select(v => v.FilterValue).ToArray());
				form.Close();
			}
		}
	}
}
