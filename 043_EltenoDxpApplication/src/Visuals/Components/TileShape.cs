/*
 * Defines a shape whose unit bounds run from 0 to 1, so the drawing point is its top-left corner.
 * Its Size is the tile size passed in, and Clone copies Color and Size.
 */
using Elteno.Dxp.Application.Visuals.Components;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal sealed class TileShape : Shape
    {
        public TileShape(string name, bool isFilled, SizeF tileSize)
            : base(name, isFilled)
        {
            this.Size = tileSize;
            SetUnitBounds(RectangleF.FromLTRB(0, 0, 1.0f, 1.0f));
        }

        public override Shape Clone()
        {
            return new TileShape(this.Name, this.IsFilled, this.Size)
               {
                   Color = this.Color,
                   Size = this.Size
               };
        }
    }
}
