/*
 * Holds a set of line segments in unit coordinates and maps them to device positions on request.
 * The constructor splits the given points with MarkerShape.SplitPointsIntoLines and records their
 * bounding box as the unit bounds. GetLines scales and offsets the stored lines by the same rule
 * as Shape.GetBounds, so segments and bounds line up.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal sealed class LineShape : Shape
    {
        private PointF[][] lines;

        public LineShape(string name, PointF[] points)
            : base(name, false)
        {
            Robustness.ValidateArgumentNotNull("points", points);

            this.lines = MarkerShape.SplitPointsIntoLines(points);

            // The sentinels start at opposite extremes so the first point sets all four; with no
            // points they reach SetUnitBounds unchanged.
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;

            foreach (PointF[] line in lines)
            {
                foreach (PointF p in line)
                {
                    minX = Math.Min(minX, p.X);
                    maxX = Math.Max(maxX, p.X);
                    minY = Math.Min(minY, p.Y);
                    maxY = Math.Max(maxY, p.Y);
                }
            }

            SetUnitBounds(RectangleF.FromLTRB(minX, minY, maxX, maxY));
        }

        private LineShape(LineShape other)
            : base(other)
        {
            // Array.Clone copies only the outer array, so both shapes share the inner point
            // arrays, which this class never writes after construction.
            this.lines = (PointF[][])other.lines.Clone();
        }

        public override Shape Clone()
        {
            return new LineShape(this);
        }

        public PointF[][] GetLines(float x, float y, SizeF size)
        {
            float xEndSize = size.Width - 1;
            float yEndSize = size.Height - 1;

            PointF[][] lines = new PointF[this.lines.Length][];

            for (int i = 0; i < this.lines.Length; i++)
            {
                lines[i] = new PointF[2];

                for (int j = 0; j < 2; j++)
                {
                    // Only the first two points of each line are read. Example: point (0.5, -0.5)
                    // with size 11x11, x 20 and y 30 gives (0.5*10+20, -0.5*10+30) = (25, 25).
                    PointF point = this.lines[i][j];
                    lines[i][j].X = point.X * xEndSize + x;
                    lines[i][j].Y = point.Y * yEndSize + y;
                }
            }

            return lines;
        }
    }
}
