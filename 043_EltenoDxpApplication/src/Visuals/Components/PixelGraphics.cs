/*
 * Long-based point, rectangle and size structs for pixel geometry. Each can be built from its
 * System.Drawing counterpart, and the PossibleOverflow properties convert back through int casts.
 * PixelPoint is serialisable under the names "X" and "Y", and PixelRectangle can be written to a
 * JsonBundle with lowercase keys. All three are mutable, so Offset and Intersect change only the
 * instance they are called on.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals.Components
{
    [Serializable()]
    [PersistenceVersion(11, 0)]
    internal struct PixelPoint : ISerializable
    {
        private long x;
        private long y;

        public PixelPoint(long x, long y)
        {
            this.x = x;
            this.y = y;
        }

        public PixelPoint(Point point)
        {
            this.x = point.X;
            this.y = point.Y;
        }

        /// <summary>
        /// Deserialisation constructor. It reads back the two names that GetObjectData writes, so
        /// those names must stay in step.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal PixelPoint(SerializationInfo info, StreamingContext context)
        {
            x = (long)info.GetValue("X", typeof(long));
            y = (long)info.GetValue("Y", typeof(long));
        }

        public static PixelPoint Empty { get { return new PixelPoint(0, 0); } }
        public bool IsEmpty { get { return (this.X == 0) && (this.Y == 0); } }
        /// <summary>
        /// Casts each coordinate to int, so a coordinate outside the int range does not keep its
        /// value.
        /// </summary>
        public Point ToPointPossibleOverflow { get { return new Point((int)this.X, (int)this.Y); } }
        public long X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }

        public long Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }

        public static bool operator ==(PixelPoint left, PixelPoint right)
        {
            return ((left.X == right.X) && (left.Y == right.Y));
        }

        public static bool operator !=(PixelPoint left, PixelPoint right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Changes this instance in place. Called on a copy, such as a value read from a property,
        /// the change is lost.
        /// </summary>
        public void Offset(long dx, long dy)
        {
            this.x += dx;
            this.y += dy;
        }

        public void Offset(PixelPoint offset)
        {
            this.x += offset.X;
            this.y += offset.Y;
        }

        /// <summary>
        /// Combines the two hashes as (23 × 37 + hash(x)) × 37 + hash(y), wrapping on overflow.
        /// Equal points therefore give equal hashes, as Equals requires.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 23;
                hash = hash * 37 + this.x.GetHashCode();
                hash = hash * 37 + this.y.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Equal only to a boxed PixelPoint with the same X and Y; any other type, or null, gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is PixelPoint && (PixelPoint)obj == this;
        }

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param><param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param><exception cref="T:System.Security.SecurityException">The caller does not have the required permission. </exception>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("X", this.x);
            info.AddValue("Y", this.y);
        }
    }

    /// <summary>
    /// A rectangle with public fields; Right and Bottom are X + Width and Y + Height.
    /// </summary>
    internal struct PixelRectangle
    {
        public long Height;
        public long Width;
        public long X;
        public long Y;

        public PixelRectangle(long x, long y, long width, long height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public PixelRectangle(PixelPoint point, PixelSize size)
        {
            this.X = point.X;
            this.Y = point.Y;
            this.Width = size.Width;
            this.Height = size.Height;
        }

        public PixelRectangle(Rectangle rect)
        {
            X = rect.X;
            Y = rect.Y;
            Width = rect.Width;
            Height = rect.Height;
        }

        /// <summary>
        /// An all-zero rectangle. IsEmpty tests for exactly that state, so a zero-size rectangle at
        /// a nonzero location is not empty.
        /// </summary>
        public static PixelRectangle Empty { get { return new PixelRectangle(); } }
        public long Bottom { get { return this.Y + this.Height; } }
        public bool IsEmpty { get { return (((this.X == 0) && (this.Y == 0)) && (this.Width == 0)) && (this.Height == 0); } }
        public long Left { get { return this.X; } }
        public PixelPoint Location { get { return new PixelPoint(this.X, this.Y); } }
        public Rectangle ToRectanglePossibleOverflow { get { return new Rectangle((int)this.X, (int)this.Y, (int)this.Width, (int)this.Height); } }
        public long Right { get { return this.X + this.Width; } }
        public long Top { get { return this.Y; } }

        public static PixelRectangle FromLtrb(long left, long top, long right, long bottom)
        {
            return new PixelRectangle(left, top, right - left, bottom - top);
        }

        public bool Contains(PixelPoint point)
        {
            return Contains(point.X, point.Y);
        }

        /// <summary>
        /// A half-open test: the left and top edges are inside, the right and bottom edges are not.
        /// Example: X 0 with Width 10 contains x = 9 but not x = 10.
        /// </summary>
        public bool Contains(long x, long y)
        {
            if ((((x >= this.X) && (y >= this.Y)) && (x < (this.X + this.Width))) && (y < (this.Y + this.Height)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the point test, edges may coincide, so a rectangle equal to this one is
        /// contained.
        /// </summary>
        public bool Contains(PixelRectangle rect)
        {
            return ((((((this.X <= rect.X) && ((rect.X + rect.Width) <= (this.X + this.Width))) && (this.Y <= rect.Y)) && ((rect.Y + rect.Height) <= (this.Y + this.Height)))));
        }

        /// <summary>
        /// Replaces this rectangle with its overlap with rect, keeping the larger X and Y and the
        /// smaller right and bottom. Example: (0,0,10,10) with (5,5,10,10) becomes (5,5,5,5). When
        /// the two do not overlap, only Width and Height become 0; X and Y stay as they were.
        /// </summary>
        public void Intersect(PixelRectangle rect)
        {
            if (rect.IntersectsWith(this))
            {
                var oldX = X;
                var oldY = Y;
                X = Math.Max(X, rect.X);
                Y = Math.Max(Y, rect.Y);
                Width = Math.Max(0, Math.Min(oldX + Width, rect.X + rect.Width) - X);
                Height = Math.Max(0, Math.Min(oldY + Height, rect.Y + rect.Height) - Y);
            }
            else
            {
                Width = 0;
                Height = 0;
            }
        }

        /// <summary>
        /// Uses strict comparisons, so rectangles that only share an edge, such as X 0 Width 10 and
        /// X 10, do not intersect.
        /// </summary>
        public bool IntersectsWith(PixelRectangle rect)
        {
            return ((((rect.X < (this.X + this.Width)) && ((rect.X + rect.Width) > this.X)) && (rect.Y < (this.Y + this.Height))) && ((rect.Y + rect.Height) > this.Y));
        }

        public void Offset(long x, long y)
        {
            X += x;
            Y += y;
        }

        public void Offset(PixelPoint point)
        {
            X += point.X;
            Y += point.Y;
        }

        /// <summary>
        /// Field-by-field equality; the struct defines no == operator.
        /// </summary>
        public bool IsEqual(PixelRectangle other)
        {
            return (other.X == X) && (other.Y == Y) && (other.Width == Width) && (other.Height == Height);
        }

        public JsonBundle ToBundle()
        {
            return new JsonBundle()
                .Add("x", X)
                .Add("y", Y)
                .Add("width", Width)
                .Add("height", Height);
        }
    }

    internal struct PixelSize
    {
        public long Height;
        public long Width;

        public PixelSize(long width, long height)
        {
            this.Width = width;
            this.Height = height;
        }

        public PixelSize(Size size)
        {
            this.Width = size.Width;
            this.Height = size.Height;
        }

        public static PixelSize Empty { get { return new PixelSize(); } }
        public bool IsEmpty { get { return (this.Width == 0) && (this.Height == 0); } }
    }
}
