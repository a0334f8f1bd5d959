using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Forms.Visuals;

/// <summary>
/// A panel with a configurable border color. While the panel has a BorderStyle property, it is unsupported on PC.
/// This padding with a different color gives the same effect.
/// </summary>
[DoNotUseOutsideAssembly]
[DesignTimeVisible(false)]
internal class BorderPanel : Panel
{
	private Color borderColor;

	/// <summary>
	/// Constructor
	/// </summary>
	public BorderPanel()
	{
	}

	/// <summary>
	/// Gets/sets the border color.
	/// </summary>
	public Color BorderColor
	{
		get => borderColor;
		set => borderColor = value;
	}

	/// <inheritdoc />
	protected override void OnPaint(PaintEventArgs e)
	{
		// Painting is skipped entirely when the document model cannot be painted, leaving the
		// previous pixels in place.
		if (!this.CanPaintDocumentModel())
		{
			return;
		}

		// The whole client area is cleared to the border colour; the visible border is whatever
		// padding the child controls leave uncovered.
		e.Graphics.Clear(borderColor);
	}
}
