using System.Drawing;
using System.Diagnostics;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
    [DebuggerDisplay("({x}; {y})")]
    struct PointD
    {
		public static readonly PointD Empty;

		double x;

		double y;

        /// <summary>
        /// Creates a new PointD with the given X and Y values.
        /// </summary>
		public PointD(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Gets or sets the X-coordinate.
        /// </summary>
        public double X
        {
            get { return x; }
            set { x = value; }
        }

        /// <summary>
        /// Gets or sets the Y-coordinate.
        /// </summary>
        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        public PointF AsPointF
        {
            get { return new PointF((float)this.X, (float)this.Y); }
        }

        public bool IsValid
        {
            get { return !double.IsNaN(this.X) && !double.IsNaN(this.Y); }
        }

        /// <summary>
        /// Compares two PointD objects: equals if x and y are equal.
        /// </summary>
        public static bool operator == (PointD first, PointD second)
        {
			return FloatingPoint.AlmostEqual(first.X, second.X) && FloatingPoint.AlmostEqual(first.Y, second.Y);
        }

        /// <summary>
        /// Compares two PointD objects: not equals if x or y are not equal.
        /// </summary>
        public static bool operator != (PointD first, PointD second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Compares the contents of this PointD with the contents of a specified object.
        /// </summary>
        public override bool Equals(object obj)
        {
			if (!(obj is PointD))
            {
                return false;
            }
			return (this == (PointD)obj);
        }

        public override int GetHashCode()
        {
            // This is the default struct hash over the exact field values, so two points that ==
            // calls equal may hash differently. Do not use PointD as a hashing key.
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns a string describing this PointD.
        /// </summary>
        public override string ToString()
        {
			return Localization.Format("{{X={0}, Y={1}}}", x, y);
        }
    }
}
