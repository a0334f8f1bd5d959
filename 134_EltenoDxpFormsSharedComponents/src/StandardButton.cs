using System.Drawing;

namespace Elteno.Dxp.Forms.SharedComponents
{
	/// <summary>
	/// The plain dialog button (OK, Cancel, Help): a <see cref="CustomPaintButton"/> on a white
	/// background whose state colours the designer sets.
	/// </summary>
	internal class StandardButton : CustomPaintButton
	{
		public StandardButton()
		{
			BackColor = DefaultCustomBackColor;
		}
	}
}
