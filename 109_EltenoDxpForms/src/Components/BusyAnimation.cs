using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace Elteno.Dxp.Forms.Components
{
	/// <summary>
	/// Animated busy state icon that you can use anywhere. Makes use of a timer, and should thus only be shown for a limited time.
	/// </summary>
	[ToolboxItem(true)]
	[Description("Animated \"Busy-tumbler\" icon.")]
	sealed partial class BusyAnimation : Control
	{
		/// <summary>
		/// Default foreground color of the busy animation.
		/// </summary>
		public static readonly Color DefaultForeColor = Color.FromArgb(153, 153, 153);


		/// <summary>
		/// Initializes a new instance of the <see cref="BusyAnimation"/> class.
		/// </summary>
		public BusyAnimation()
		{
			InitializeComponent();
			DoubleBuffered = true;
			// The designer file enables the timer. Outside the designer it starts off and runs
			// only while visible, through OnVisibleChanged.
			timer.Enabled = this.IsDesignerHosted();
			Width = 16;
			Height = 16;
			ForeColor = DefaultForeColor;
		}


		/// <summary>
		/// Paints the icon onto the specified graphics with the specified rectangle.
		/// Does not use the timer when painting.
		/// </summary>
		/// <param name="g">Target graphics to paint onto.</param>
		/// <param name="rect">Rectangle to draw icon within.</param>
		public static void PaintForeground(Graphics g, Rectangle rect)
		{
			PaintForeground(g, rect, DefaultForeColor);
		}


		/// <summary>
		/// Paints the icon onto the specified graphics with the specified rectangle.
		/// </summary>
		/// <param name="g">Target graphics to paint onto.</param>
		/// <param name="rect">Rectangle to draw icon within.</param>
		/// <param name="foregroundColor">Color of the icon.</param>
		public static void PaintForeground(Graphics g, Rectangle rect, Color foregroundColor)
		{
			// The angle advances one degree every 5 ms, a full turn every 1800 ms. For example,
			// TickCount 9000 gives 1800 % 360 = 0. TickCount is signed, so the angle can be
			// negative.
			int angle = ((Environment.TickCount / 5) % 360);
			PaintForeground(g, rect, foregroundColor, angle);
		}


		private static void PaintForeground(Graphics g, Rectangle rect, Color foregroundColor, int angle)
		{
			int side = Math.Min(rect.Width, rect.Height);
			// This is a centered square of side min(width, height), shifted half a pixel to line
			// up anti-aliased edges. For 16x16 it starts at -0.5 with side 16.
			RectangleF inner = new RectangleF((rect.X + ((rect.Width - side) / 2.0f)) - 0.5f, (rect.Y + ((rect.Height - side) / 2.0f)) - 0.5f, side, side);
			// Shrinks by side/9 on each edge, about 1.78 for side 16. The band between the two
			// rectangles is the ring's thickness.
			RectangleF outer = RectangleF.Inflate(inner, -side / 9.0f, -side / 9.0f);

			// store smoothing mode
			GraphicsState savedState = g.Save();
			g.SmoothingMode = SmoothingMode.AntiAlias;


			using (SolidBrush br = new SolidBrush(foregroundColor))
			using (GraphicsPath path = new GraphicsPath())
			{
				// Two 160-degree segments sit opposite each other at angle and angle+180, leaving
				// 20-degree gaps. Each is closed between an arc of each rectangle.
				path.AddArc(inner, angle + 160, -160);
				path.AddArc(outer, angle, 160);
				path.CloseFigure();
				path.AddArc(inner, angle + 340, -160);
				path.AddArc(outer, angle + 180, 160);
				path.CloseAllFigures();

				g.FillPath(br, path);
			}

			// restore smoothing mode
			g.Restore(savedState);
		}


		/// <summary>
		/// Handles the painting of the BusyAnimation.
		/// </summary>
		/// <param name="e">The PaintEventArgs creatd by the windows forms framework.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (this.IsDesignerHosted())
			{
				// In the designer a fixed 45-degree angle gives a still image.
				PaintForeground(e.Graphics, ClientRectangle, ForeColor, 45);
				return;
			}

			if (!this.CanPaintDocumentModel())
			{
				return;
			}

			// The parent is drawn first under this control's area, so the icon appears over the
			// parent's content.
			PaintParent(e.Graphics);
			PaintForeground(e.Graphics, ClientRectangle, ForeColor);
		}


		private void PaintParent(Graphics graphics)
		{
			Rectangle rectangle = new Rectangle(Left, Top, Width, Height);
			graphics.TranslateTransform(-rectangle.X, -rectangle.Y);

			using (PaintEventArgs parentArgs = new PaintEventArgs(graphics, rectangle))
			{
				parentArgs.Graphics.SetClip(rectangle);
				InvokePaintBackground(Parent, parentArgs);
				InvokePaint(Parent, parentArgs);
			}

			graphics.TranslateTransform(rectangle.X, rectangle.Y);
		}


		private void OnTimerTick(object sender, EventArgs e)
		{
			Invalidate();
		}


		private void OnVisibleChanged(object sender, EventArgs e)
		{
			timer.Enabled = (Visible && !this.IsDesignerHosted());
		}
	}
}
