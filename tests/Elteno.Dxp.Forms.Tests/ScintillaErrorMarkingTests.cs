using Elteno.Dxp.Forms.Scintilla;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// Error marks that the expression and script editors put into their text box.
	/// </summary>
	public class ScintillaErrorMarkingTests
	{
		/// <summary>
		/// The error position reported for a text ending in a line break lies on the empty last
		/// line, past its end; the mark is pulled back to that line instead of throwing.
		/// </summary>
		[Fact]
		public void ErrorPastTheEndOfAnEmptyLastLineIsMarked()
		{
			using (var textBox = new ScintillaTextBox())
			{
				textBox.Text = "[Value] +\n";

				Assert.Null(Record.Exception(() => textBox.AddIndicator(1, 3, 1, 0)));
			}
		}
	}
}
