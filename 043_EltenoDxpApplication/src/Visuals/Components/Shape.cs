/*
 * Provides the common state of drawable marker shapes. The name and fill flag are fixed at
 * construction, while size, color, outline color and rotation can change. Each subclass calls
 * SetUnitBounds from its constructor to give its extent in unit coordinates. GetBounds turns those
 * bounds into whole-pixel device bounds for a given position and size.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal abstract class Shape
    {
        private readonly string name;
        private readonly bool isFilled;
        private SizeF size;
        private ColorInfo color;
        private ColorInfo? outLineColor;
        private RectangleF bounds;
        private float rotationAngleInDegrees;

        abstract public Shape Clone();

        protected Shape(string name, bool isFilled)
        {
            this.name = name;
            this.isFilled = isFilled;
        }

        /// <summary>
        /// Used by subclasses that clone through a copy constructor, such as LineShape.
        /// </summary>
        protected Shape(Shape other)
        {
            this.name = other.name;
            this.size = other.size;
            this.color = other.color;
            this.outLineColor = other.outLineColor;
            this.bounds = other.bounds;
            this.isFilled = other.isFilled;
        }

        protected void SetUnitBounds(RectangleF bounds)
        {
            this.bounds = bounds;
        }

        public string Name
        {
            get { return this.name; }
        }

        public float RotationAngleInDegrees
        {
            get { return this.rotationAngleInDegrees; }
            set { this.rotationAngleInDegrees = value; }
        }

        public SizeF Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

        /// <summary>
        /// Color of this an text of this shape.
        /// </summary>
        public ColorInfo Color
        {
            get { return this.color; }
            set { this.color = value; }
        }

        public ColorInfo? OutlineColor
        {
            get { return this.outLineColor; }
            set { this.outLineColor = value; }
        }

        public RectangleF UnitBounds
        {
            get { return this.bounds; }
        }

        public bool IsFilled
        {
            get { return this.isFilled; }
        }

        /// <summary>
        /// Each unit coordinate is multiplied by size minus one and offset by x and y. Left and top
        /// are then floored and right and bottom ceiled, so the result covers every touched pixel.
        /// Example: bounds -0.5 to 0.5 with size 11x11, x 20 and y 30 give left 15, top 25, right
        /// 25 and bottom 35.
        /// </summary>
        public RectangleF GetBounds(float x, float y, SizeF size)
        {
            float xEndSize = size.Width - 1;
            float yEndSize = size.Height - 1;

            return RectangleF.FromLTRB(
                (float)Math.Floor(bounds.Left * xEndSize + x),
                (float)Math.Floor(bounds.Top * yEndSize + y),
                (float)Math.Ceiling(bounds.Right * xEndSize + x),
                (float)Math.Ceiling(bounds.Bottom * yEndSize + y));
        }
    }
}
