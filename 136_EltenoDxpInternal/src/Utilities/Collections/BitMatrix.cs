using System;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
    /// <summary>
    /// Simple two-dimension bit matrix implementation of fixed size.
    /// </summary>
    /// <remarks>
    /// For ease of implementation, each row is an array of ints, each using up 32 bits.
    /// </remarks>
    internal class BitMatrix
    {
        /// <summary>
        /// Row-major bit grid: row y is an int array and bit x sits in entry x / 32 at bit x % 32.
        /// </summary>
        private int width;
        private int height;
        private int[][] matrix;

        public BitMatrix(int width, int height)
            : this(width, height, false)
        { }

        public BitMatrix(int width, int height, bool initialValue)
        {
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }
            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }
            this.width = width;
            this.height = height;
            this.matrix = new int[height][];

            // Rounds up to whole ints, e.g. a width of 33 needs 2 entries.
            int rowWidth = (width + 31) / 32;
            // -1 has all 32 bits set, so every bit starts true; bits past width are set too.
            int defaultValue = (initialValue ? -1 : 0);
            for (int row = 0; row < this.height; row++)
            {
                this.matrix[row] = new int[rowWidth];
                for (int rowEntry = 0; rowEntry < rowWidth; rowEntry++)
                {
                    this.matrix[row][rowEntry] = defaultValue;
                }
            }
        }

        /// <summary>
        /// Coordinates are not checked; values outside the array throw, while x in the last entry's
        /// spare bits passes silently.
        /// </summary>
        public bool Get(int x, int y)
        {
            return ((this.matrix[y][x / 32] & (1 << (x % 32)))) != 0;
        }

        public void Set(int x, int y, bool value)
        {
            if (value)
            {
                this.matrix[y][x / 32] |= (1 << (x % 32));
            }
            else
            {
                this.matrix[y][x / 32] &= ~(1 << (x % 32));
            }
        }

        /// <summary>
        /// Corners are inclusive and clamped into the grid; with x1 &gt; x2 or y1 &gt; y2 nothing
        /// is set.
        /// </summary>
        public void SetRectangle(int x1, int y1, int x2, int y2, bool value)
        {
            // clamp the rectangle to the bit matrix
            x1 = BitMatrix.Clamp(x1, 0, this.width - 1);
            x2 = BitMatrix.Clamp(x2, 0, this.width - 1);
            y1 = BitMatrix.Clamp(y1, 0, this.height - 1);
            y2 = BitMatrix.Clamp(y2, 0, this.height - 1);

            for (int y = y1; y <= y2; y++)
            {
                SetRange(y, x1, x2, value);
            }
        }

        private void SetRange(int y, int x1, int x2, bool value)
        {
            int r1;
            // Example x1=5, x2=70: i1=0,r1=5; i2=2,r2=6. Bits 5..31 and 64..70 go one by one,
            // entry 1 (bits 32..63) is filled whole.
            int i1 = Math.DivRem(x1, 32, out r1);
            int r2;
            int i2 = Math.DivRem(x2, 32, out r2);

            // A partial first entry is done bit by bit, and i1 moves past it so the whole-entry
            // fill leaves it alone.
            if (r1 != 0)
            {
                // the column range starts in the middle of an int entry;
                // set the bits one by one up to the end of that entry
                int value1 = i1 * 32 + r1;
                for (int q = value1; q <= (i1 + 1) * 32 && q <= x2 && q < this.width; q++)
                {
                    this.Set(q, y, value);
                }
                i1++;
            }

            // A partial last entry is handled the same way from its start, and i2 steps back.
            if (r2 != 31)
            {
                // the column range stops midway an int entry;
                // set the bits one by one from the start of that entry
                for (int q = Math.Max(i2 * 32, x1); q <= (i2 * 32) + r2 && q < this.width; q++)
                {
                    this.Set(q, y, value);
                }
                i2--;
            }

            int rowValue = value ? -1 : 0;

            // Whole entries between the two partial ones are written in one step; when both ends
            // fall in one entry, i1 > i2 and the loop does nothing.
            for (int x = i1; x <= i2; x++)
            {
                this.matrix[y][x] = rowValue;
            }
        }

        /// <summary>
        /// Inclusive bounds; callers pass width - 1 and height - 1, which the constructor keeps at
        /// zero or more.
        /// </summary>
        private static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }
            return value;
        }
    }
}
