using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Forms.Visuals;

/// <summary>
/// Renderer for <see cref="ColorAndTextComboBox"/>, <see cref="ColorAndTextListBox"/>, and <see cref="ColorAndTextListView"/>.
/// Useful for when custom rendering is needed.
/// </summary>
[DoNotUseOutsideAssembly]
internal static class ColorAndTextRenderer
{
	/// <summary>
	/// Draws the item, drawing a color swatch and corresponding text, and indicating the default if necessary.
	/// </summary>
	/// <param name="e">DrawItemEventArgs for the event that that requested the draw</param>
	/// <param name="item">the item to render</param>
	public static void DrawItem(DrawItemEventArgs e, ColorAndTextItem item)
	{
		DrawItem(e, item, false);
	}

	/// <summary>
	/// Draws the item, drawing a color swatch and corresponding text, and indicating the default if necessary.
	/// </summary>
	/// <param name="e">DrawItemEventArgs for the event that that requested the draw</param>
	/// <param name="item">the item to render</param>
	/// <param name="renderOnePixelLower">Wether or not the text is to be rendered one pixel lower vertically</param>
	public static void DrawItem(DrawItemEventArgs e, ColorAndTextItem item, bool renderOnePixelLower)
	{
		DrawItem(e, item, renderOnePixelLower, 0, true);
	}

	/// <summary>
	/// Draws the item, drawing a color swatch and corresponding text, and indicating the default if necessary.
	/// </summary>
	/// <param name="e">DrawItemEventArgs for the event that that requested the draw</param>
	/// <param name="item">the item to render</param>
	/// <param name="renderOnePixelLower">Wether or not the text is to be rendered one pixel lower vertically</param>
	/// <param name="xOffset">Additional offset to apply to the display rectangle</param>
	/// <param name="drawBackground">Indicates wether or not drawing should include the background, or just the foreground items</param>
	public static void DrawItem(DrawItemEventArgs e, ColorAndTextItem item, bool renderOnePixelLower, int xOffset, bool drawBackground)
	{
		// True unless the Disabled flag is set in the draw state.
		var isEnabled = (e.State | DrawItemState.Disabled) != e.State;

		// Configure text rendering so that the text is identical with the text in the dropdown list.
		e.Graphics.ConfigureTextRenderingHint();

		var displayRectangle = e.Bounds;
		displayRectangle.X += xOffset;
		displayRectangle.Width -= xOffset;

		// The swatch cell is a square as wide as the row is high; the text starts after it.
		var colorRectangle = new Rectangle(displayRectangle.Location, displayRectangle.Size)
		{
			Width = displayRectangle.Height // Set it to be a square

		};

		var textRectangle = displayRectangle;
		textRectangle.X += colorRectangle.Width;
		textRectangle.Width -= colorRectangle.Width;
		if (renderOnePixelLower)
		{
			textRectangle.Y += 1;
		}

		var colorBorderSize = new Size(8, 8);
		// Centres the 8-by-8 swatch in the cell. For a 16-pixel cell it starts 4 pixels in from
		// the cell's corner.
		var colorBorderPoint = new Point((colorRectangle.Width - colorBorderSize.Width) / 2 + colorRectangle.X,
			(colorRectangle.Height - colorBorderSize.Height) / 2 + colorRectangle.Y);
		var colorBorderRectangle = new Rectangle(colorBorderPoint, colorBorderSize);

		if (isEnabled && drawBackground)
		{
			e.DrawBackground();
		}

		var disabledColor = Color.FromKnownColor(KnownColor.GrayText);

		// Items whose colour is transparent get no swatch and no border; their text keeps its
		// position.
		if (item.Color.ToArgb() != Color.Transparent.ToArgb())
		{
			// Draw the color
			using (SolidBrush b = new(isEnabled ? item.Color : disabledColor))
			{
				e.Graphics.FillRectangle(b, colorBorderRectangle);
			}

			// Draw a border around it
			var borderColor = ColorInfo.InterpolateColorOnlyAndTakeAlphaFromFirstColor(ColorInfo.FromColor(item.Color), ColorInfo.Black, 0.25).ToColor();

			using Pen p = new(isEnabled ? borderColor : disabledColor);
			e.Graphics.DrawRectangle(p, colorBorderRectangle);
		}

		// Draw the text
		var itemText = item.Text;
		if (item.Default)
		{
			// The localized default marker is appended after the text, separated by a space.
			itemText += " " + Resources.DefaultItemInList;
		}

		using (SolidBrush b = new(isEnabled ? e.ForeColor : disabledColor))
		{
			e.Graphics.DrawString(itemText, e.Font, b, textRectangle, StringFormat.GenericDefault);
		}

		e.DrawFocusRectangle();
	}
}
