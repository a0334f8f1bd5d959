using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// A multiline text box with a vertical scroll bar that, unlike the plain multiline
	/// TextBox, selects all its text on Ctrl+A.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class MultilineTextbox : TextBox
	{
		/// <summary>
		/// Creates a multiline text box with a vertical scroll bar.
		/// </summary>
		public MultilineTextbox()
		{
			Multiline = true;
			ScrollBars = ScrollBars.Vertical;
		}

		/// <summary>
		/// Selects all text on Ctrl+A.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A)
			{
				SelectAll();
				e.Handled = true;
				e.SuppressKeyPress = true;
				return;
			}
			base.OnKeyDown(e);
		}
	}
}
