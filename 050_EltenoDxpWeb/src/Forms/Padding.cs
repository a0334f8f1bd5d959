/*
 * Stores four edge sizes and raises Dirty whenever a setter receives a value different from the
 * current one. Nothing in this class lowers Dirty, so the owner must reset it after acting on the
 * change.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms
{
    [DoNotUseOutsideAssembly]
    internal sealed class Padding
    {
        private int bottom;
        private int left;
        private int right;
        private int top;

        public int Bottom
        {
            get { return bottom; }
            set
            {
                // Assigning an equal value leaves Dirty as it is.
                if (bottom != value)
                    Dirty = true;
                bottom = value;
            }
        }

        /// <summary>
        /// Writable from outside so the owner can clear it after use.
        /// </summary>
        public bool Dirty { get; set; }

        public int Left
        {
            get { return left; }
            set
            {
                if (left != value)
                    Dirty = true;
                left = value;
            }
        }

        public int Right
        {
            get { return right; }
            set
            {
                if (right != value)
                    Dirty = true;
                right = value;
            }
        }

        public int Top
        {
            get { return top; }
            set
            {
                if (top != value)
                    Dirty = true;
                top = value;
            }
        }
    }
}
