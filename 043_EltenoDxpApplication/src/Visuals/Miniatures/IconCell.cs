/*
 * Draws one icon cell of a miniature visualization as a colored marker shape centered in a square
 * cell. The cell can be painted straight to graphics or described as a JSON bundle. Both paths
 * treat the cell as marked only when its mark flag is set and the visualization is not in its text
 * area. Unmarked cells get the visualization's unmarked color effect applied to the marker color.
 * A null shape yields no bundle, no details and no image.
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// A cell that shows an icon in an <see cref="IconMiniatureVisualization"/>
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class IconCell : MiniatureVisualizationCell<IconMiniatureVisualization>
	{
		private readonly int markerSize;
		private readonly double numericValue;
		private readonly MarkerShape shape;
		private readonly ColorInfo color;

		/// <summary>
		/// The cell is cellSize square, while size sets the marker itself, which Render centers
		/// inside the cell.
		/// </summary>
		public IconCell(double numericValue, MarkerShape shape, ColorInfo color, int size, string toolTipValue, bool isMarked, int cellSize)
			: base(toolTipValue, isMarked, new Size(cellSize, cellSize))
		{
			this.numericValue = numericValue;
			this.shape = shape;
			this.color = color;
			markerSize = size;
		}

		public double NumericValue { get { return numericValue; } }

        public override JsonBundle GetRenderBundle(MiniatureVisualization icon, Box box)
        {
            bool isMarked = IsMarked && !icon.IsInTextArea;

            var render = new JsonBundle();
            if (shape == null)
                return null;

            var renderColor = isMarked ? color : icon.GetUnmarkedColorEffect(box).ApplyEffect(color);

            render["type"] = "icon";
            render["shapeColor"] = renderColor.ToCssColor();
            render["shape"] = LegendShapeUtilities.GetMarkerUrl(shape.MarkerType);
            render["markerSize"] = markerSize;
            return render;
        }

        public override string GetDetails()
        {
            return shape == null ? null : shape.MarkerType + "," + color.ToColor().Name;
        }

        protected override bool HasImageCore()
        {
            // An image exists only when there is a shape and the cell is at least one unit wide.
            return shape == null ? false : Size.Width >= 1;
        }

        protected override void Render(IconMiniatureVisualization model, RenderContext ctx, SfMatrix transform, Box containerBox)
        {
            bool isMarked = IsMarked && !model.IsInTextArea;
            var backColor = containerBox.GetBackgroundColorInHierarchy();
            // Marked cells tint the container background with the marked effect, while unmarked
            // cells keep the background and dim the marker instead.
            var background = isMarked ? model.MarkedColorEffect.ApplyEffect(backColor) : backColor;
            var renderColor = isMarked ? color : model.GetUnmarkedColorEffect(containerBox).ApplyEffect(color);

            var g = ctx.Graphics;
            g.Clear(background.ToColor());

            var markerSize = (float)this.markerSize;
            //pad the marker by half the space left over by the cell height
            int middlePadding = System.Math.Max(0, (Size.Height - this.markerSize) / 2);

            // Padding comes from the height but is applied on both axes because cells are built
            // square. Example: height 20 and marker 11 give padding (20-11)/2 = 4 by integer
            // division and a center of (9.5, 9.5); a marker larger than the cell gets padding 0.
            PointF centerPt = new PointF(middlePadding + markerSize / 2, middlePadding + markerSize / 2);
            // When a transform is given, it maps the cell-local center into the target coordinate
            // space.
            if (transform != null)
            {
                PointF[] pt = { centerPt };
                transform.TransformPoints(pt);
                centerPt = pt[0];
            }

            // The drawn marker box is one unit smaller than markerSize in each direction.
            SizeF markerBufferSize = new SizeF(markerSize - 1, markerSize - 1);
            Rectangle bounds = new Rectangle(new Point(0, 0), Size);

            var markAttr = new DrawableItemAttributes(renderColor, centerPt, markerBufferSize);
            MarkerShapeRenderer renderer = new MarkerShapeRenderer(shape);
            renderer.Render(g, markAttr, bounds);
        }
	}
}
