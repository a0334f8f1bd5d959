using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// A see-through control laid over the main form while a popout is open: what lies below stays
	/// visible, but mouse clicks land on the overlay instead of the controls below it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TransparentOverlay : Control
	{
		private const int WS_EX_TRANSPARENT = 0x20;

		public TransparentOverlay()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.Opaque, true);
			BackColor = Color.Transparent;
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				// Drawn after its siblings, so they show through.
				createParams.ExStyle |= WS_EX_TRANSPARENT;
				return createParams;
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Nothing is painted, so the controls below stay visible.
		}
	}
}
