/*
 * Grid view that never draws focus rectangles on its cells.
 */
using System.Windows.Forms;

namespace Elteno.Dxp.Loader
{
	internal class DataGridViewWithoutFocusCues : DataGridView
	{
		protected override bool ShowFocusCues
		{
			get
			{
				return false;
			}
		}
	}
}
