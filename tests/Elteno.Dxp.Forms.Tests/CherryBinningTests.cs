using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.Ncfe;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The list of chosen-value bins in the binning dialog (Specific values).
	/// </summary>
	public class CherryBinningTests
	{
		/// <summary>
		/// Remove with two of three bins selected removes both of them.
		/// </summary>
		[Fact]
		public void Remove_TwoBinsSelected_RemovesBoth()
		{
			const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;
			var bins = new Dictionary<string, List<string>>
			{
				{ "Low", new List<string> { "A" } },
				{ "Mid", new List<string> { "B" } },
				{ "High", new List<string> { "C" } },
			};
			using (var form = new Form())
			{
				var control = new EditCherryBinningControl();
				form.Controls.Add(control);
				// No column to subscribe to: the buttons stay off, the list is filled from the bins.
				control.DisabledButtons = true;
				control.Initialize(bins, null, null, null);
				form.Show();
				var list = (ListView)typeof(EditCherryBinningControl).GetField("binListView", Any).GetValue(control);
				list.Items[0].Selected = true;
				list.Items[2].Selected = true;

				typeof(EditCherryBinningControl).GetMethod("RemoveButton_Click", Any).Invoke(control, new object[] { null, System.EventArgs.Empty });

				Assert.Equal(new[] { "Mid" }, control.Bins.Keys);
				Assert.Single(list.Items);
				form.Close();
			}
		}
	}
}
