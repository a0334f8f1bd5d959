/*
 * An ItemPicker grid of marker shapes laid out in seven columns, where MarkerShape and
 * MarkerShapes simply expose the base Item and Items.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class ShapePicker : ItemPicker<MarkerShape>
	{
		public ShapePicker()
			{
			ColumnCount = 7;
			}

		internal MarkerShape MarkerShape
		{
			get { return Item; }
			set { Item = value; }
		}

		internal IList<MarkerShape> MarkerShapes
		{
			get { return Items; }
		}

		protected override void DrawItem(Graphics g, RectangleF bounds, MarkerShape currentItem)
		{
			g.Clear(Color.Transparent);
			// The centre (9, 9) and size 17x17 are fixed, so every cell draws a shape of the same
			// size whatever its bounds.
			var attributes = new DrawableItemAttributes(ColorPalette.NeutralMarkerColor, new PointF(9, 9), new SizeF(17, 17));
			var renderer = new MarkerShapeRenderer(currentItem);

			using (var graphics = g.CreateCompatibilityGraphics(Rectangle.Round(bounds)))
				renderer.Render(graphics.Graphics, attributes, bounds);
		}
	}
}
