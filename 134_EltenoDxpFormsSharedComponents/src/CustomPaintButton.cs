using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.SharedComponents
{
	/// <summary>
	/// Button that paints its own background, fill, outline, image, text and focus frame, with
	/// separate line, fill and text colours for the enabled, disabled, hover and pressed states.
	/// </summary>
	internal class CustomPaintButton : Button
	{
		protected int FocusRectangleThickness { get; set; } = 2;
		protected static readonly Color DefaultCustomBackColor = Color.White;
		public CustomPaintButton()
		{

		}

		public Color EnabledLineColor { get; set; }

		public Color DisabledLineColor { get; set; }

		public Color HoverLineColor { get; set; }

		public Color PressedLineColor { get; set; }

		public Color EnabledFillColor { get; set; }

		public Color DisabledFillColor { get; set; }

		public Color HoverFillColor { get; set; }

		public Color PressedFillColor { get; set; }

		public Color EnabledTextColor { get; set; }

		public Color DisabledTextColor { get; set; }

		public Color HoverTextColor { get; set; }

		public Color PressedTextColor { get; set; }

		/// <summary>
		/// These flags record whether a Current* colour was ever assigned; OnPaint falls back to
		/// the Enabled* colours until each one has been.
		/// </summary>
		private bool lineColorHasBeenSet;
		private bool fillColorHasBeenSet;
		private bool textColorHasBeenSet;

		protected Color CurrentFillColor
		{
			get { return currentFillColor; }
			set
			{
				currentFillColor = value;
				fillColorHasBeenSet = true;
			}
		}

		protected Color CurrentLineColor
		{
			get { return currentLineColor; }
			set
			{
				currentLineColor = value;
				lineColorHasBeenSet = true;
			}
		}

		protected Color CurrentTextColor
		{
			get { return currentTextColor; }
			set
			{
				currentTextColor = value;
				textColorHasBeenSet = true;
			}

		}
		protected bool FocusRectangleOutside { get; set; }

		protected bool Hovering { get; set; }

		protected bool MouseDownPressed { get; private set; }

		protected bool PaintFocusRectangle { get; set; }

		public int CornerRadius { get; set; }

		/// <summary>
		/// Method to set the hot key status.
		/// </summary>
		/// <param name="show"></param>
		public void SetHotKeyStatus(bool show)
		{
			//set the private variable for button
			StringFormatter.HotkeyPrefix = show ? HotkeyPrefix.Show : HotkeyPrefix.Hide;
		}

		private Color currentLineColor;
		private Color currentFillColor;
		private Color currentTextColor;
		private StringFormat stringFormatter;

		/// <summary>
		/// Built lazily from TextAlign on first use, so a TextAlign change after first paint is not
		/// picked up unless CreateStringFormatter is called again.
		/// </summary>
		protected StringFormat StringFormatter
		{
			get
			{
				if (stringFormatter == null)
				{
					CreateStringFormatter(TextAlign);
				}
				return stringFormatter;
			}
		}

		/// <summary>
		/// Only the horizontal part of the alignment is used; vertical placement is always centred
		/// by LineAlignment.
		/// </summary>
		protected void CreateStringFormatter(ContentAlignment horizontalAlignment)
		{
			stringFormatter = new StringFormat();
			stringFormatter.LineAlignment = StringAlignment.Center; // Set to .Near to draw text from top to bottom.
			stringFormatter.FormatFlags = StringFormatFlags.LineLimit;
			stringFormatter.Trimming = StringTrimming.None;
			switch (horizontalAlignment)
			{
				case ContentAlignment.TopLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.BottomLeft:
					stringFormatter.Alignment = StringAlignment.Near;
					break;
				case ContentAlignment.TopCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.BottomCenter:
					stringFormatter.Alignment = StringAlignment.Center;
					break;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					stringFormatter.Alignment = StringAlignment.Far;
					break;
			}
			// Needs Parent to have a handle; with no Parent the hotkey underline starts hidden.
			stringFormatter.HotkeyPrefix = HotKeyIndicatorVisible() ? HotkeyPrefix.Show : HotkeyPrefix.Hide;
		}

		/// <summary>
		/// With AutoSize, GrowAndShrink fits the measured text width, otherwise the width only
		/// grows and is capped by MaximumSize when one is set. Height stays the current height
		/// minus vertical padding.
		/// </summary>
		public override Size GetPreferredSize(Size proposedSize)
		{
			//Replace ampersand to remove underline
			SizeF textSize;
			using (Graphics screenGraphics = Graphics.FromHwnd(IntPtr.Zero))
			{
				textSize = screenGraphics.MeasureString(Text.ReplaceOrdinal("&", string.Empty), Font);
			}
			// Add 1 since float will be truncated when converted to int
			// Add for padding since this is affecting the width
			var width = (int)(textSize.Width + 1d) + Padding.Left + Padding.Right;
			if (AutoSize)
			{
				if (AutoSizeMode == AutoSizeMode.GrowAndShrink)
				{
					return new Size(width, Height - Padding.Vertical);
				}
				// We only grow, not shrink.
				int prefWidth = Math.Max(Width, width);
				if (!MaximumSize.IsEmpty)
				{
					prefWidth = Math.Min(prefWidth, MaximumSize.Width);
				}
				return new Size(prefWidth, Height - Padding.Vertical);
			}
			return base.GetPreferredSize(proposedSize);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			// Setting these also marks them as set, so OnPaint no longer falls back to the enabled
			// colours.
			CurrentFillColor = Enabled ? EnabledFillColor : DisabledFillColor;
			CurrentLineColor = Enabled ? EnabledLineColor : DisabledLineColor;
			CurrentTextColor = Enabled ? EnabledTextColor : DisabledTextColor;
			Invalidate();
			base.OnEnabledChanged(e);
		}

		protected override void OnMouseHover(EventArgs e)
		{
			if (Enabled)
			{
				CurrentFillColor = HoverFillColor;
				CurrentLineColor = HoverLineColor;
				CurrentTextColor = HoverTextColor;
				Hovering = true;
				Invalidate();
			}
			base.OnMouseHover(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (Enabled)
			{
				CurrentFillColor = EnabledFillColor;
				CurrentLineColor = EnabledLineColor;
				CurrentTextColor = EnabledTextColor;
				Hovering = false;
				Invalidate();
			}
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Only the left button pressed while enabled shows the pressed colours; other buttons
			// fall through to the base handler.
			if (e.Button == MouseButtons.Left && Enabled)
			{
				//indicate focus rectangle when we are setting focus here
				Focus();
				CurrentFillColor = PressedFillColor;
				CurrentLineColor = PressedLineColor;
				CurrentTextColor = PressedTextColor;
				MouseDownPressed = true;
				Invalidate();
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && Enabled)
			{
				// Returns to hover colours if the pointer is still over the button, since
				// OnMouseHover will not fire again until it leaves and re-enters.
				CurrentFillColor = Hovering ? HoverFillColor : EnabledFillColor;
				CurrentLineColor = Hovering ? HoverLineColor : EnabledLineColor;
				CurrentTextColor = Hovering ? HoverTextColor : EnabledTextColor;
				MouseDownPressed = false;
				Invalidate();
			}
			base.OnMouseUp(e);
		}

		protected override void OnEnter(EventArgs e)
		{
			if (Enabled)
			{
				//grab focus and tell ourselves to paint focus rectangle
				Focus();
				PaintFocusRectangle = true;
				Invalidate();
			}
			base.OnEnter(e);
		}

		protected override void OnLeave(EventArgs e)
		{
			if (Enabled)
			{
				//do not keep a focus rectangle around when we lose focus ourselves
				PaintFocusRectangle = false;
				Invalidate();
			}
			base.OnLeave(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				stringFormatter?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Fill the colour state on first paint so a button shown before any mouse or enable event
		/// still uses the enabled colours.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (!lineColorHasBeenSet)
			{
				CurrentLineColor = EnabledLineColor;
			}
			if (!fillColorHasBeenSet)
			{
				CurrentFillColor = EnabledFillColor;
			}
			if (!textColorHasBeenSet)
			{
				CurrentTextColor = EnabledTextColor;
			}
			var storedSmoothingMode = e.Graphics.SmoothingMode;
			// Background is drawn without anti-aliasing so the square edge stays crisp; the
			// rounded fill and text use anti-aliasing, and the caller's mode is restored at the
			// end.
			e.Graphics.SmoothingMode = SmoothingMode.None;
			PaintButtonBackground(e.Graphics);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			PaintButtonFilling(e.Graphics);
			PaintButtonText(e.Graphics);
			if (PaintFocusRectangle)
			{
				if (Enabled)
				{
					DrawFocusRectangle(e.Graphics);
				}
				else
				{
					// By setting Enabled of the widget to false the OnPaint method may still be called,
					// thus the widget can still get the focus. We cannot access the protected meber 
					// "state" to set the state to disabled to know when we are disabled from C#.
					PaintFocusRectangle = false;
				}
			}
			e.Graphics.SmoothingMode = storedSmoothingMode;
		}

		protected void PaintButtonBackground(Graphics graphics)
		{
			graphics.SmoothingMode = SmoothingMode.None; // make it crisp
			using (SolidBrush brush = new SolidBrush(BackColor))
			{
				FillRoundRectangle(graphics, brush, BackColor, new RectangleF(0, 0, Width, Height), 0);
			}
		}

		protected void PaintButtonFilling(Graphics graphics)
		{
			graphics.SmoothingMode = SmoothingMode.AntiAlias; // make it smooth
			using (SolidBrush brush = new SolidBrush(CurrentFillColor))
			{
				// With an outside focus frame the fill is inset by the frame thickness on every
				// side, e.g. a 100x30 button with thickness 2 fills 96x26 starting at (2,2).
				var borderOffset = FocusRectangleOutside ? FocusRectangleThickness : 0;
				FillRoundRectangle(graphics, brush, CurrentLineColor, new RectangleF(borderOffset, borderOffset, Width - 2 * borderOffset, Height - 2 * borderOffset), CornerRadius);
			}
			if (Image != null)
			{
				DrawImage(Image, graphics);
			}
		}

		private static void FillRoundRectangle(Graphics g, Brush brush, Color outlineColor, RectangleF rectangle, int cornerRadius)
		{
			using (var pen = new Pen(outlineColor))
			{
				// Width and height are reduced by 1 so the outline pen stays inside the control
				// bounds.
				using (var path = CreateRoundRectangle(
					new RectangleF(rectangle.X, rectangle.Y, rectangle.Width - 1, rectangle.Height - 1),
					cornerRadius
				))
				{
					g.FillPath(brush, path);
					g.DrawPath(pen, path);
				}
			}
		}

		/// <summary>
		///  Create a rectangle with rounded corners.
		/// </summary>
		/// <param name="rect">The rectangle to base the new rounded one on.</param>
		/// <param name="cornerRadius">The corner radius for the corners in the rounded rectangle.</param>
		/// <returns>A rounded rectangle based on input.</returns>
		public static GraphicsPath CreateRoundRectangle(RectangleF rect, int cornerRadius)
		{
			// Arc diameter is twice the radius, clamped to the smaller side: radius 8 on a 12-high
			// rect gives 12, not 16.
			float radius = Math.Min(Math.Min(rect.Width, rect.Height), cornerRadius * 2);

			GraphicsPath path = new GraphicsPath();
			// With no radius only the top and bottom edges are added; CloseFigure joins them into
			// the sides.
			if (radius <= 0.0f)
			{
				path.AddLine(rect.Left, rect.Top, rect.Right, rect.Top);
				path.AddLine(rect.Right, rect.Bottom, rect.Left, rect.Bottom);
			}
			else
			{
				path.AddArc(rect.Left, rect.Top, radius, radius, 180, 90);
				path.AddArc(rect.Right - radius, rect.Top, radius, radius, 270, 90);
				path.AddArc(rect.Right - radius, rect.Bottom - radius, radius, radius, 0, 90);
				path.AddArc(rect.Left, rect.Bottom - radius, radius, radius, 90, 90);
			}
			path.CloseFigure();
			return path;
		}
		protected void PaintButtonText(Graphics graphics)
		{
			string text = Text;
			if (AutoEllipsis)
			{
				// Replace ampersand to remove underline
				SizeF textSize = graphics.MeasureString(text.ReplaceOrdinal("&", string.Empty), Font);
				// Add 1 since float will be truncated when converted to int
				// Add for padding since this is affecting the width
				var width = (int)(textSize.Width + 1d) + Padding.Left + Padding.Right;

				// ReSharper disable once PossibleLossOfFraction
				if (width > Size.Width)
				{
					//(width/text length) * (oldwidth/width) * length => (width/text length) * length * (oldwidth / width) 
					//So we have 90% margin
					int newlen = (9 * Size.Width * text.Length) / (10 * width);
					// If nothing would fit, the full text is drawn and clipped instead of showing
					// only an ellipsis.
					if (newlen > 0)
					{
						text = string.Join("...", new string[] { text.Substring(0, newlen), string.Empty });
					}
				}
			}
			using (SolidBrush brush = new SolidBrush(CurrentTextColor))
			{
				// Consider text alignment here.
				graphics.DrawString(text, Font,
					brush, new RectangleF(0, 0, Width, Height), StringFormatter);
			}
		}

		/// <summary>
		/// Draws the focus rectangle using the passed in graphics.
		/// </summary>
		/// <param name="graphics">Graphics to draw with.</param>
		protected virtual void DrawFocusRectangle(Graphics graphics)
		{
			ControlPaint.DrawFocusRectangle(graphics, new Rectangle(Padding.Left, Padding.Top, ClientRectangle.Width - Padding.Left - Padding.Right, ClientRectangle.Height - Padding.Top - Padding.Bottom), CurrentTextColor, CurrentFillColor);
		}

		private void DrawImage(Image image, Graphics graphics)
		{
			Point location = new Point(0, 0);
			// Drawing a copy shows only the current frame of an animated image.
			using (Bitmap bitmap = new Bitmap(image)) //prevent animation
			{
				switch (ImageAlign)
				{
					case ContentAlignment.TopLeft:
						location = new Point(0, 0);
						break;
					case ContentAlignment.TopCenter:
						location = new Point((Width / 2) - (bitmap.Width / 2), 0);
						break;
					case ContentAlignment.TopRight:
						location = new Point(Width - bitmap.Width, 0);
						break;
					case ContentAlignment.MiddleLeft:
						location = new Point(0, (Height / 2) - (bitmap.Height / 2));
						break;
					case ContentAlignment.MiddleCenter:
						location = new Point((Width / 2) - (bitmap.Width / 2), (Height / 2) - (bitmap.Height / 2));
						break;
					case ContentAlignment.MiddleRight:
						location = new Point(Width - bitmap.Width, (Height / 2) - (bitmap.Height / 2));
						break;
					case ContentAlignment.BottomLeft:
						location = new Point(0, Height - bitmap.Height);
						break;
					case ContentAlignment.BottomCenter:
						location = new Point((Width / 2) - (bitmap.Width / 2), Height - bitmap.Height);
						break;
					case ContentAlignment.BottomRight:
						location = new Point(Width - bitmap.Width, Height - bitmap.Height);
						break;
				}
				graphics.DrawImage(bitmap, location);
			}
		}

		/// <summary>
		/// Overriden procedure to handle windows messages
		/// </summary>
		/// <param name="m">Windows message passed by OS</param>
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// Only ever turns the hotkey underline on; a message clearing the bits does not hide
			// it again.
			const int WM_UPDATEUISTATE = 0x128;
			//indicate that we are to turn on hotkey indicator
			if (m.Msg == WM_UPDATEUISTATE)
			{
				//check the flags for specified bits
				if (0 != ((int)m.WParam & 0x20002))
				{
					SetHotKeyStatus(true);
				}
			}
		}

		/// <summary>
		/// Asks the parent for its UI state with WM_QUERYUISTATE; the underline is shown when bit 2
		/// is clear.
		/// </summary>
		bool HotKeyIndicatorVisible()
		{
			if (Parent == null)
			{
				return false;
			}
			const int WM_QUERYUISTATE = 0x0129; //defined in winuser.h - MSDN
			//send a message to parent to get the state of the accelerator key
			int value = (int)NativeMethods.SendMessage(Parent.Handle, WM_QUERYUISTATE, UIntPtr.Zero, IntPtr.Zero);
			//check to see is accelerator indication is set ( bit 2 )
			int value2 = value & 2;
			//if bit is off show else hide

			return value2 == 0;
		}

		internal class NativeMethods
		{
			[DllImport("User32", EntryPoint = "SendMessage", SetLastError = true)]
			public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);
		}
	}
}
