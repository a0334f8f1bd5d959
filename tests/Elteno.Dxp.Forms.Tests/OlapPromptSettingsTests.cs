using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Forms.Data.Access.Olap;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The prompt settings of a cube's views in connection dialog.
	/// </summary>
	public class OlapPromptSettingsTests
	{
		/// <summary>
		/// A prompt for several values with no minimum (a minimum of 0, as a saved prompt without
		/// one reads) is shown with 0 selections required.
		/// </summary>
		[Fact]
		public void MultiplePromptWithNoMinimum_SettingsShowZero()
		{
			var template = new PromptDefinition("Region", "Region", "Sales", DataValueType.String, "where",
				new[] { PromptType.Multiple }, PromptType.Multiple, 0, null, string.Empty,
				0, 0, true, false, false, new PromptValue[0], new string[0]);
			var vjv = new VirtualJoinViewBuilder("Sales", "Sales", null);

			using (var control = new PromptSettingsControl(vjv, template))
			{
				var upDown = (NumericUpDown)control.Controls.Find("minSelectionsUpDown", true)[0];
				Assert.Equal(0m, upDown.Value);
			}
		}
	}
}
