using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// A label containing a divider, preferably added to a ToolStripControlHost and added to a ToolStrip
	/// </summary>
	[ToolboxItem(true)]
	[DoNotUseOutsideAssembly]
	internal class LabelWithDivider : Label
	{
		/// <summary>
		/// Gap in pixels between the end of the text and the start of the divider.
		/// </summary>
		private const int lineOffset = 4;

		/// <summary>
		/// Constructor
		/// </summary>
		public LabelWithDivider() 
		{
		}
		
		/// <summary>
		/// Override
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// When the document model cannot be painted, neither the divider nor the text is
			// drawn.
			if (!this.CanPaintDocumentModel()) return;
		
			// Draw divider line
			DrawDivider(e.Graphics);
			
			// The divider is drawn before the base paints the text, so the text lands on top of
			// it.
			base.OnPaint(e);
		}

		/// <summary>
		/// Draw divider line
		/// </summary>
		private void DrawDivider(System.Drawing.Graphics g)
		{
			System.Drawing.SizeF textSize = g.MeasureString(Text, Font);

			// Draw line from end of the text to the right 
			int startX = (int) textSize.Width + lineOffset;
			int width = Width;
			// The line is centred on the measured text height, not the control height; text 14
			// high puts the lines at y 7 and 8.
			int alignMiddleY = (int) textSize.Height / 2;
			DrawLine(g, startX, alignMiddleY, width, alignMiddleY);
		}

		private static void DrawLine(System.Drawing.Graphics g, int x1, int y1, int x2, int y2)
		{
			g.DrawLine(System.Drawing.SystemPens.ControlDark, x1, y1, x2, y2);
			// A light line one pixel below the dark one gives an etched look.
			g.DrawLine(System.Drawing.SystemPens.ControlLightLight, x1, y1 + 1, x2, y2 + 1);
		}
	}
}
