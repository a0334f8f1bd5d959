/*
 * Offers three font styles, Regular, Italic and Bold, in an item picker. It exposes the selection
 * as FontStyle and draws each cell with FontStyleRenderer.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	internal class FontStylePicker : ItemPicker<FontStyle>
	{
		public FontStylePicker()
		{
			ColumnCount = 7;
			List<FontStyle> items = new List<FontStyle>();
			items.Add(FontStyle.Regular);
			items.Add(FontStyle.Italic);
			items.Add(FontStyle.Bold);
			Items = items;
		}


		#region Properties

		internal FontStyle FontStyle
		{
			get { return Item; }
			set { Item = value; }
		}
		#endregion


		#region Methods

		protected override void DrawItem(Graphics g, RectangleF bounds, FontStyle currentItem)
		{
			// The sample is always drawn at the fixed point (9, 9); the bounds argument is not
			// used.
			PointF point = new PointF(9f, 9f);
			FontStyleRenderer.Render(currentItem, g, point);
		}
		#endregion
	}
}
