using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Styles
{
	using System.Drawing;

	/// <summary>
	/// Represents a styled box displaying a solid color.
	/// </summary>
	internal class ColorBox : Box
	{
		private readonly ColorInfo value;

		/// <summary>
		/// Initializes a new instance of the ColorBox class.
		/// </summary>
		/// <param name="styleNode">The style node for this box.</param>
		/// <param name="parent">The optional parent box.</param>
		/// <param name="value">The value to display.</param>
		public ColorBox(INode styleNode, Box parent, ColorInfo value)
			: base(styleNode, parent)
		{
			this.value = value;
		}

		public ColorBox(IIndexedNode indexedStyleNode, Box parent, ColorInfo value)
			: base(indexedStyleNode, parent)
		{
			this.value = value;
		}

		/// <summary>
		/// Gets the color of this box.
		/// </summary>
		public ColorInfo ColorValue => this.value;

		public override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			// A square swatch whose side is the font height.
			int size = this.GetFontHeight();
			return new Size(size, size);
		}

		protected override void AppendToBundle(JsonBundle bundle, bool includeClasses)
		{
			base.AppendToBundle(bundle, includeClasses);
			ColorInfo color = ColorValue;
			bundle["fill"] = color.ToCssColor();
			// The outline is the fill with its RGB channels scaled by 0.75, giving a darker edge.
			bundle["stroke"] = color.MultiplyRgb(0.75f).ToCssColor();
		}
	}
}
