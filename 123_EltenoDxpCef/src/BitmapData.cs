/*
 * Holds a 32-bit BGRA image as a list of per-row byte arrays, each Stride (Width × 4) bytes long.
 * Row contents are read and written only while a lock on that list is held, so pixel edits,
 * clearing, cloning and export calls from different threads do not overlap inside one call. Colors
 * go through ToBgraBytes into blue, green, red, alpha byte order. SaveBmp writes a 54-byte BMP
 * header followed by the rows top-down, and WriteRawDataTo writes the same rows without a header.
 * Dispose empties the row list, so Height and SizeInBytes read 0 afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Cef
{
    // A BGRA (byte per chanell) bitmap image. Not a reusable pattern as we can
    // rely on the fact that we only use it at output from OSR.
    internal sealed class BitmapData : IDisposable
    {
        /// <summary>
        /// One byte each for blue, green, red and alpha; for example, a width of 100 gives a Stride
        /// of 400.
        /// </summary>
        private const int BytesPerPixel = 4;
        /// <summary>
        /// Holds one array per scanline, top row first. The list is also the lock object for every
        /// row access.
        /// </summary>
        private readonly List<byte[]> rows;

        /// <summary>
        /// Width must be assigned before the loop because Stride reads it. New rows are
        /// zero-filled, so a fresh bitmap is all zero bytes.
        /// </summary>
        public BitmapData(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException($"Cannot create a bitmap with zero or negative width or height ({{ Width = {width}, Height = {height} }} was given).");
            }

            this.Width = width;
            this.rows = new List<byte[]>();

            for (var row = 0; row < height; ++row)
            {
                this.rows.Add(new byte[this.Stride]);
            }
        }

        public int Height
        {
            // Height is the row count rather than a stored value, so it drops to 0 once Dispose
            // clears the list.
            get { lock (this.rows) { return this.rows.Count; } }
        }

        /// <summary>
        /// For example, 800 × 600 × 4 gives 1,920,000 bytes.
        /// </summary>
        public int SizeInBytes => this.Width * this.Height * BytesPerPixel;
        public int Stride => this.Width * BytesPerPixel;
        public int Width { get; }

        /// <summary>
        /// Only the first row is filled pixel by pixel. Each later row is a whole-row copy of it,
        /// so the color is converted to bytes only once.
        /// </summary>
        public void Clear(Color color)
        {
            var pixel = ToBgraBytes(color);

            lock (this.rows)
            {
                // Build the first, inner list of specified color.
                var isInitialized = false;
                foreach (var row in this.rows)
                {
                    if (!isInitialized)
                    {
                        // x advances by 4 bytes per pixel, not by 1.
                        for (var x = 0; x < this.Stride; x += BytesPerPixel)
                        {
                            Array.Copy(pixel, 0, row, x, BytesPerPixel);
                        }
                        isInitialized = true;
                    }
                    else
                    {
                        // Copy subsequent rows from the first row.
                        Array.Copy(this.rows[0], row, this.Stride);
                    }
                }
            }
        }

        /// <summary>
        /// The clone has the same size, and its rows receive byte copies, so later changes to
        /// either bitmap do not affect the other.
        /// </summary>
        public BitmapData Clone()
        {
            var clonedBitmap = new BitmapData(this.Width, this.Height);

            lock (this.rows)
            {
                // For each byte[]
                for (var row = 0; row < this.rows.Count; ++row)
                {
                    // Copy Stride length bytes.
                    Array.Copy(this.rows[row], clonedBitmap.rows[row], this.Stride);
                }
            }

            return clonedBitmap;
        }

        /// <summary>
        /// Copies pixel by pixel through GetPixel and SetPixel. A point outside either bitmap
        /// throws ArgumentOutOfRangeException partway through, and pixels copied before that point
        /// stay written. SetPixel takes the same lock again, which works because Monitor locks are
        /// re-entrant.
        /// </summary>
        public void CopyFrom(BitmapData other, Rectangle destRect, Rectangle srcRect)
        {
            if (destRect.Size != srcRect.Size)
            {
                throw new ArgumentException();
            }

            lock (this.rows)
            {
                for (var x = 0; x < destRect.Width; ++x)
                {
                    for (var y = 0; y < destRect.Height; ++y)
                    {
                        SetPixel(destRect.X + x, destRect.Y + y, other.GetPixel(srcRect.X + x, srcRect.Y + y));
                    }
                }
            }
        }

        public void CopyPixels(IntPtr buffer)
        {
            var dst = buffer;
            foreach (var scanLine in this.EnumerateScanLines())
            {
                CopyPixels(dst, scanLine, (uint) this.Stride);
                dst += this.Stride;
            }
        }

        public void Dispose()
        {
            lock (this.rows)
            {
                this.rows.Clear();
            }
        }

        /// <summary>
        /// Draws a one-pixel outline. The first loop draws the top and bottom edges, and the second
        /// draws the sides from y = 1. For bounds (2, 3, 4, 2), this colors x = 2..5 on rows 3 and
        /// 4. Each SetPixel locks separately, so the outline as a whole is not atomic.
        /// </summary>
        public void DrawRectangle(Color color, Rectangle bounds)
        {
            var r = bounds;
            for (var x = 0; x < r.Width; ++x)
            {
                this.SetPixel(r.X + x, r.Y, color);
                this.SetPixel(r.X + x, r.Y + r.Height - 1, color);
            }

            for (var y = 1; y < r.Height; ++y)
            {
                this.SetPixel(r.X, r.Y + y, color);
                this.SetPixel(r.X + r.Width - 1, r.Y + y, color);
            }
        }

        public Color GetPixel(int x, int y)
        {
            lock (this.rows)
            {
                if (y < 0 || y >= this.Height || x < 0 || x >= this.Width)
                {
                    throw new ArgumentOutOfRangeException($"´{{ x = {x}, y = {y} }} coordinates need to be positive and within the bitmap bounds ({{ Width = {this.Width}, Height = {this.Height} }}).");
                }

                var q = x * BytesPerPixel;
                if (q + BytesPerPixel > this.Stride)
                {
                    throw new ArgumentOutOfRangeException();
                }

                var source = this.rows[y];
                // The stored order is B, G, R, A at q..q+3, so the bytes are read back in reverse
                // for FromArgb(a, r, g, b).
                var pixel = Color.FromArgb(source[q + 3], source[q + 2], source[q + 1], source[q]);

                return pixel;
            }
        }

        public void SaveBmp(Stream destination)
        {
            lock (this.rows)
            {
                const int headerSize = 14;
                const int bitmapHeaderSize = 40;
                const int colorHeaderSize = headerSize + bitmapHeaderSize;

                // For example, a 2×2 bitmap has 16 data bytes and a file size of 54 + 16 = 70.
                var imageDataSize = this.rows.Count * this.Stride;
                var fileSize = colorHeaderSize + imageDataSize;

                destination.Write(new byte[] { 0x42, 0x4d }, 0, 2);           // 0-1. File signature { 0x42, 0x4d}
                destination.Write(ToLittleEndianBytes(fileSize), 0, 4);       // 2-5. FileSize in bytes
                destination.Write(ToLittleEndianBytes(0), 0, 2);              // 6-7. Reserved { 0x00, 0x00}
                destination.Write(ToLittleEndianBytes(0), 0, 2);              // 8-9. Reserved { 0x00, 0x00}
                destination.Write(ToLittleEndianBytes(colorHeaderSize), 0, 4); // 10-13. Bytes between the BMP header and RAW bitmap data.
                                                                               // Taking a look at the docs, .net's Bitmap class writes this numer as the the size of the bitmap header, assuming the bitmap headers is not further
                                                                               // appended with color palatte values (like BITFIELS for instance).
                destination.Write(ToLittleEndianBytes(bitmapHeaderSize), 0, 4); // 14-17. image header size
                destination.Write(ToLittleEndianBytes(this.Width), 0, 4);     // 18-21. Width in pixels
                // A negative height marks the rows as top-down, which matches writing the list
                // from first row to last.
                destination.Write(ToLittleEndianBytes(-this.Height), 0, 4);   // 22-25. Height in pixels
                destination.Write(ToLittleEndianBytes(1), 0, 2);              // 26-27. Nr of Planes
                // At 32 bits per pixel, every row is already a multiple of 4 bytes, so no row
                // padding is written.
                destination.Write(ToLittleEndianBytes(32), 0, 2);             // 28-29. Bit/pixel value (either 1,4,8,16,24 or 32)
                destination.Write(ToLittleEndianBytes(0), 0, 4);              // 30-33. Compression Type (0 = RGB uncompressed, 3 = BITFIELDS)
                destination.Write(ToLittleEndianBytes(imageDataSize), 0, 4);  // 34-37. Image size. with 0 = allowed in case of RBG Uncompressed images.
                // 2835 pixels per meter is about 72 DPI (2835 / 39.37 ≈ 72).
                destination.Write(ToLittleEndianBytes(2835), 0, 4);           // 38-41. Horizontal pixels / meter
                destination.Write(ToLittleEndianBytes(2835), 0, 4);           // 42-45. Vertical pixels / meter
                destination.Write(ToLittleEndianBytes(0), 0, 4);              // 46-49. Number of used colors.
                destination.Write(ToLittleEndianBytes(0), 0, 4);              // 50-53. Number of prefered/important colors.

                foreach (var row in this.rows)
                {
                    destination.Write(row, 0, row.Length);
                }
            }
        }

        /// <summary>
        /// Any point outside the bitmap throws, including a negative x.
        /// </summary>
        public void SetPixel(int x, int y, Color pixel)
        {
            lock (this.rows)
            {
                if (y < 0 || y >= this.Height)
                {
                    throw new ArgumentOutOfRangeException();
                }

                var index = x * BytesPerPixel;
                if (x < 0 || index + BytesPerPixel > this.Stride)
                {
                    throw new ArgumentOutOfRangeException();
                }

                var destination = this.rows[y];
                var data = ToBgraBytes(pixel);

                Array.Copy(data, 0, destination, index, BytesPerPixel);
            }
        }

        /// <summary>
        /// Writes exactly SizeInBytes bytes, in the same top-down BGRA layout as the BMP body.
        /// </summary>
        public void WriteRawDataTo(Stream stream)
        {
            lock (this.rows)
            {
                foreach (var row in this.rows)
                {
                    stream.Write(row, 0, row.Length);
                }
            }
        }

        private static unsafe void CopyPixels(IntPtr srcRow, IntPtr dstRow, uint length)
        {
            // MemoryCopy takes the source first, then the destination. The destination size and
            // the count are both length.
            Buffer.MemoryCopy(srcRow.ToPointer(), dstRow.ToPointer(), length, length);
        }

        /// <summary>
        /// ToArgb packs the color as 0xAARRGGBB, so taking the low byte first gives B, G, R, A. For
        /// example, opaque red 0xFFFF0000 becomes {0x00, 0x00, 0xFF, 0xFF}.
        /// </summary>
        private static byte[] ToBgraBytes(Color pixel)
        {
            var argb = pixel.ToArgb();
            var data = new byte[BytesPerPixel];

            data[0] = (byte) (argb);
            data[1] = (byte) (argb >> 8);
            data[2] = (byte) (argb >> 16);
            data[3] = (byte) (argb >> 24);

            return data;
        }

        /// <summary>
        /// BMP header fields are little-endian, so the bytes are reversed on big-endian hosts. The
        /// 2-byte fields take the first two bytes, which are the low-order bytes after this step.
        /// </summary>
        private static byte[] ToLittleEndianBytes(int value)
        {
            var bytes = BitConverter.GetBytes(value);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return bytes;
        }

        /// <summary>
        /// Each row is pinned only until the caller moves to the next item or ends the loop, so a
        /// yielded pointer must not be used after that. The lock is held for the whole enumeration.
        /// </summary>
        private IEnumerable<IntPtr> EnumerateScanLines()
        {
            lock (this.rows)
            {
                foreach (byte[] scanLine in this.rows)
                {
                    GCHandle gcHandle = GCHandle.Alloc(scanLine, GCHandleType.Pinned);
                    try
                    {
                        yield return gcHandle.AddrOfPinnedObject();
                    }
                    finally
                    {
                        gcHandle.Free();
                    }
                }
            }
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);
        }
    }
}
