/*
 * A box whose height is its style's font height, while it takes whatever width it is offered. The
 * same height is written to its bundle under "height".
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Application.Visuals.Styles
{
	internal class HeightBox : Box
	{
		public HeightBox(INode styleNode, Box parent) : base(styleNode, parent)
		{
		}

		public HeightBox(IIndexedNode indexedStyleNode, Box parent) : base(indexedStyleNode, parent)
		{
		}

		public override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			// For a proposed size of 200x50 and a font height of 16, the result is 200x16.
			return new Size(proposedInnerSize.Width, this.GetFontHeight());
		}

		protected override void AppendToBundle(JsonBundle bundle, bool includeClasses)
		{
			base.AppendToBundle(bundle, includeClasses);
			bundle["height"] = this.GetFontHeight();
		}

	}

}
