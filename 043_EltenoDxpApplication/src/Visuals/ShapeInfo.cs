/*
 * A mutable holder for one legend entry: a marker shape, its label text, color and category key.
 * The three-argument constructor fills the key with CategoryKey.Empty, the same key
 * MarkerShapeMapper gives its single default entry.
 */
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
    class ShapeInfo
    {
        public MarkerShape shape;
        public string text;
        public CategoryKey key;
        public ColorInfo color;

        public ShapeInfo(MarkerShape shape, string text, ColorInfo color, CategoryKey key)
        {
            this.shape = shape;
            this.text = text;
            this.color = color;
            this.key = key;
        }

        public ShapeInfo(MarkerShape shape, string text, ColorInfo color)
            : this(shape, text, color, CategoryKey.Empty)
        {
        }
    }
}
