/*
 * Holds what is needed to place and draw one map label: center and pick points, map bounds, text,
 * category key, font, layout, and text and glow colors. Every field is readonly and is set once in
 * the constructor, and each property only returns its field, so no field is reassigned after
 * construction.
 */
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;

using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	/// <summary>
	/// Immutable class that holds important information for a map label.
	/// </summary>
	[Immutable]
	internal class MovedMapLabel
	{
		private readonly PointF labelPoint;
		private readonly PointF pickPoint;
		private readonly RectangleF mapBounds;
		private readonly string labelText;
		private readonly CategoryKey labelKey;
		private readonly MapLayout mapLayout;
		private readonly ColorInfo textColor;
		private readonly ColorInfo glowColor;
		private readonly SfFont font;

		/// <summary>
		/// The parameters take font before mapLayout and the two colors last, an order that differs
		/// from the field declarations.
		/// </summary>
		internal MovedMapLabel(PointF labelPoint, PointF pickPoint, RectangleF mapBounds, string labelText,
			CategoryKey labelKey, SfFont font, MapLayout mapLayout, ColorInfo textColor, ColorInfo glowColor)
		{
			this.labelPoint = labelPoint;
			this.pickPoint = pickPoint;
			this.mapBounds = mapBounds;
			this.labelText = labelText;
			this.labelKey = labelKey;
			this.mapLayout = mapLayout;
			this.font = font;
			this.textColor = textColor;
			this.glowColor = glowColor;
		}

		/// <summary>
		/// Returns the labelPoint that was passed to the constructor.
		/// </summary>
		internal PointF CenterPoint
		{
			get { return labelPoint; }
		}

		internal PointF PickPoint
		{
			get { return pickPoint; }
		}

		internal RectangleF MapBounds
		{
			get { return mapBounds; }
		}

		internal string LabelText
		{
			get { return labelText; }
		}

		internal CategoryKey LabelKey
		{
			get { return labelKey; }
		}

		internal MapLayout MapLayout
		{
			get { return mapLayout; }
		}

		internal SfFont Font
		{
			get { return font; }
		}

		internal ColorInfo TextColor
		{
			get { return textColor; }
		}

		internal ColorInfo GlowColor
		{
			get { return glowColor; }
		}
	}
}
