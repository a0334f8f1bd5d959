using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Data.Formatter;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The scientific format settings (Decimal places).
	/// </summary>
	public class ScientificDecimalPlacesTests
	{
		/// <summary>
		/// Picking a number of decimal places gives that fixed number of digits, not automatic digits.
		/// </summary>
		[Fact]
		public void PickDecimalPlaces_SetsSpecificMode()
		{
			using (var form = new Form())
			using (var control = new ScientificSettingsControl())
			{
				form.Controls.Add(control);
				control.SetFormatter((DataFormatterBase)DataType.Real.CreateLocalizedFormatter());
				form.Show();
				System.Windows.Forms.Application.DoEvents();

				var combo = (ComboBox)typeof(ScientificSettingsControl).GetField("numericDecimalPlacesComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
				combo.SelectedIndex = 3;

				var formatter = (NumberFormatter)control.GetFormatter();
				Assert.Equal(3, formatter.DecimalDigits);
				Assert.Equal(DecimalDigitsMode.Specific, formatter.DecimalDigitsMode);
				form.Close();
			}
		}
	}
}
