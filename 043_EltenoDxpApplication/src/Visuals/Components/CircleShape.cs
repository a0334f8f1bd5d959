/*
 * Defines a shape whose unit bounds run from -0.5 to 0.5 on both axes, so the point passed to
 * GetBounds is its center. Clone rebuilds it from name and fill flag and copies Color and Size.
 */
using Elteno.Dxp.Application.Visuals.Components;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal sealed class CircleShape : Shape
    {
        public CircleShape(string name)
           : this(name, true)
        {
            SetUnitBounds(RectangleF.FromLTRB(-0.5f, -0.5f, 0.5f, 0.5f));
        }

        public CircleShape(string name, bool isFilled)
            : base(name, isFilled)
        {
            SetUnitBounds(RectangleF.FromLTRB(-0.5f, -0.5f, 0.5f, 0.5f));
        }

        public override Shape Clone()
        {
            return new CircleShape(this.Name, this.IsFilled)
               {
                   Color = this.Color,
                   Size = this.Size
               };
        }
    }
}
