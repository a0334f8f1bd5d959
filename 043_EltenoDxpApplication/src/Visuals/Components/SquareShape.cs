/*
 * Defines a shape with unit bounds from -0.5 to 0.5 on both axes, so it is centered on the drawing
 * point. Clone rebuilds it from name and fill flag and copies Color and Size.
 */
using Elteno.Dxp.Application.Visuals.Components;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal sealed class SquareShape : Shape
    {
        public SquareShape(string name, bool isFilled)
            : base(name, isFilled)
        {
            SetUnitBounds(RectangleF.FromLTRB(-0.5f, -0.5f, 0.5f, 0.5f));
        }

        public override Shape Clone()
        {
            return new SquareShape(this.Name, this.IsFilled)
               {
                   Color = this.Color,
                   Size = this.Size
               };
        }
    }
}
