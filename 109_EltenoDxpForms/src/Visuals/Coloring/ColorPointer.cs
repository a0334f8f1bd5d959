using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	/// <summary>
	/// A Control of color points for a categorical scale in a color legend for visualizations.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ColorPointer : IDisposable
	{
		private static readonly Point ButtonOffset = new Point(2, -6);
		private static readonly Size ButtonSize = new Size(12, 12);
		private static readonly Color FillColor = Color.FromArgb(223, 223, 223);
		private static readonly Color LineColor = Color.FromArgb(175, 175, 175);
		private static readonly Color MarkedFillColor = Color.FromArgb(175, 175, 175);
		private static readonly Color MarkedLineColor = Color.FromArgb(102, 102, 102);

		/// <summary>
		/// The width of the arrow and its label.
		/// </summary>
		public const int Width = 22;

		private const int ArrowWidth = 7;
		private const int HalfHeight = 8;
		private const float LineWidth = 1f;
		private const int XPosition = 6;

		private readonly UserControl controller;

		private Color color;

		private Rectangle colorArea;

		private ColorPicker colorPicker;

		private bool pointerShaped = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorPointer"/> class.
		/// </summary>
		/// <param name="controller">the controller.</param>
		/// <param name="color">the color.</param>
		public ColorPointer(UserControl controller, Color color)
		{
			this.controller = controller;
			this.color = color;
			pointerShaped = true;
			InitColorPicker(ColorPalette.PaletteColors);
		}

		/// <summary>
		/// A Color Changed event handler.
		/// </summary>
		public event EventHandler ColorChanged;

		/// <summary>
		/// Gets or sets the color of this points item.
		/// </summary>
		public Color Color
		{
			get
			{
				return color;
			}

			set
			{
				// The comparison is against the picker's color, not the stored field, so a value
				// the picker already holds is ignored even if the field differs. Dereferences
				// colorPicker before the null check below, so after disposal this throws for any
				// value.
				if (ColorPalette.ColorsAreEqual(value, colorPicker.Color))
				{
					return;
				}

				if (value != Color.Empty && colorPicker == null)
				{
					throw new System.InvalidOperationException(
						Localization.Format("No palette has been set. Use Palette."));
				}

				if (colorPicker != null)
				{
					colorPicker.Color = value;
					// Reads back from the picker rather than using value, so the stored color is
					// whatever the picker accepted. No ColorChanged is raised here; only a picker
					// selection raises it.
					color = colorPicker.Color;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this color pointer has a pointing shape or is rectangular.
		/// </summary>
		public bool PointerShaped
		{
			get { return pointerShaped; }
			set { pointerShaped = value; }
		}

		/// <summary>
		/// Disposes the instance.
		/// </summary>
		/// <param name="disposing"><code>true</code> if disposing; <code>false</code> if not.</param>
		public void Dispose(bool disposing)
		{
			if (disposing && colorPicker != null)
			{
				// Detaching the handler first keeps a disposed picker from raising ColorChanged;
				// the field is cleared so Pick then does nothing.
				colorPicker.ItemChanged -= ColorPicker_ColorChanged;
				colorPicker.Dispose();
				colorPicker = null;
			}
		}

		/// <summary>
		/// Draws the arrows at the <see cref="ColorPointer"/> and its color box.
		/// </summary>
		/// <param name="graphics">the current graphics instance to draw on.</param>
		/// <param name="position">the paint position.</param>
		/// <param name="marked">indicating if this point should be displayed as marked.</param>
		public void Draw(Graphics graphics, int position, bool marked)
		{
			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			using (GraphicsPath path = new GraphicsPath())
			{
				if (pointerShaped)
				{
					// Arrow outline: box from XPosition to Width - 1, then a tip ArrowWidth
					// further right at the center line, spanning HalfHeight above and below
					// position.
					path.AddPolygon(new Point[] {
					new Point(XPosition, position - HalfHeight),
					new Point(Width - 1, position - HalfHeight),
					new Point(Width + ArrowWidth - 1, position),
					new Point(Width - 1, position + HalfHeight),
					new Point(XPosition, position + HalfHeight)});
				}
				else
				{
					path.AddPolygon(new Point[] {
					new Point(XPosition, position - HalfHeight),
					new Point(Width, position - HalfHeight),
					new Point(Width, position + HalfHeight),
					new Point(XPosition, position + HalfHeight)});					
				}

				
				Color fill = marked ? MarkedFillColor : FillColor;
				Color line = marked ? MarkedLineColor : LineColor;

				using (SolidBrush brush = new SolidBrush(fill))
				{
					graphics.FillPath(brush, path);
				}

				using (Pen pen = new Pen(line, LineWidth))
				{
					graphics.DrawPath(pen, path);
				}
			}

			// The swatch rectangle is recomputed on every draw and reused by Pick, so hit testing
			// matches the last painted position. Pick before the first Draw tests against an empty
			// rectangle at the origin.
			colorArea.Location = new Point(XPosition + ButtonOffset.X, position + ButtonOffset.Y);
			colorArea.Size = ButtonSize;

			using (SolidBrush brush = new SolidBrush(color))
			{
				graphics.FillRectangle(brush, colorArea);
			}

			// The swatch border is the fill darkened to three quarters per channel, e.g. (200,
			// 100, 40) gives (150, 75, 30). Alpha is dropped, so the border is always opaque.
			int red = (color.R * 3) / 4;
			int green = (color.G * 3) / 4;
			int blue = (color.B * 3) / 4;
			using (Pen pen = new Pen(Color.FromArgb(red, green, blue), LineWidth))
			{
				graphics.DrawRectangle(pen, colorArea);
			}
		}

		/// <summary>
		/// Picks this <see cref="ColorPointer"/> at position <code>point</code> and shows it in edit mode if it's color area is hit.
		/// </summary>
		/// <param name="point">the mouse position.</param>
		/// <returns><code>true</code> if the <see cref="ColorPointer"/> is hit; <code>false</code> if not.</returns>
		public bool Pick(Point point)
		{
			if (colorArea.Contains(point))
			{
				ShowColorPickerPalette();
				return true;
			}

			return false;
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			Dispose(true);
			// There is no finalizer; this only keeps the standard dispose pattern.
			GC.SuppressFinalize(this);
		}

		private void ColorPicker_ColorChanged(object sender, EventArgs e)
		{
			// Ignoring an unchanged selection keeps listeners from being notified when the same
			// color is picked again.
			if (ColorPalette.ColorsAreEqual(color, colorPicker.Color))
			{
				return;
			}

			color = colorPicker.Color;
			ColorChanged?.Invoke(this, e);
		}

		private void InitColorPicker(IList<Color> palette)
		{
			// Unsubscribes before disposing so a replaced picker cannot call back into this
			// pointer.
			if (colorPicker != null)
			{
				colorPicker.ItemChanged -= ColorPicker_ColorChanged;
				colorPicker.Dispose();
			}

			// The picker is seeded with the current color so it opens on the marker's selection.
			colorPicker = new ColorPicker { Color = color, Colors = palette };
			colorPicker.Initialize();
			colorPicker.ItemChanged += ColorPicker_ColorChanged;
		}

		private void ShowColorPickerPalette()
		{
			Point localPoint;
			if (colorPicker == null)
			{
				return;
			}

			// Opens the palette one pixel below the swatch, converted to screen coordinates
			// because the picker shows as a separate window.
			localPoint = new Point(colorArea.Left, colorArea.Bottom + 1);
			colorPicker.Show(controller.PointToScreen(localPoint));
		}
	}
}
