/*
 * Keeps a polygon's vertices in unit coordinates and records their bounding box as the unit
 * bounds. GetPoints maps the vertices to device positions with the same scaling as
 * Shape.GetBounds.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal sealed class PolygonShape : Shape
    {
        private PointF[] points;

        public PolygonShape(string name, bool isFilled, PointF[] points)
            : base(name, isFilled)
        {
            Robustness.ValidateArgumentNotNull("Points", points);

            // The caller's array is kept, not copied, and Clone passes the same array on, so later
            // changes to it reach every copy.
            this.points = points;

            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;

            foreach (PointF p in points)
            {
                minX = Math.Min(minX, p.X);
                maxX = Math.Max(maxX, p.X);
                minY = Math.Min(minY, p.Y);
                maxY = Math.Max(maxY, p.Y);
            }

            SetUnitBounds(RectangleF.FromLTRB(minX, minY, maxX, maxY));
        }

        public override Shape Clone()
        {
            return new PolygonShape(this.Name, this.IsFilled, this.points)
               {
                   Color = this.Color,
                   Size = this.Size
               };
        }

        public PointF[] GetPoints(float x, float y, SizeF size)
        {
            float xEndSize = size.Width - 1;
            float yEndSize = size.Height - 1;
            // A new array is returned on each call. Example: vertex (-0.5, 0.5) with size 11x11, x
            // 20 and y 30 becomes (15, 35).
            PointF[] points = new PointF[this.points.Length];

            for (int i = 0; i < this.points.Length; i++)
            {
                PointF point = this.points[i];
                points[i].X = point.X * xEndSize + x;
                points[i].Y = point.Y * yEndSize + y;
            }

            return points;
        }
    }
}
