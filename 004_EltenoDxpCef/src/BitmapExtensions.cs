using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Bitmap extension methods.
    /// </summary>
    internal static class BitmapExtensions
    {
        /// <summary>
        /// Sets the pixels.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <param name="buffer">The buffer.</param>
        public static void SetPixels(this Bitmap bitmap, IntPtr buffer)
        {
            // Copies the whole buffer; it must hold at least Width*Height*4 bytes.
            bitmap.SetPixels(buffer, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
        }

        /// <summary>
        /// Sets the pixels.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="dirtyRect">The dirty rectangle.</param>
        public static void SetPixels(this Bitmap bitmap, IntPtr buffer, Rectangle dirtyRect)
        {
            // The source buffer is tightly packed at 4 bytes per pixel with no row padding, so its
            // stride is always the full bitmap width times 4, even when only a rectangle is
            // copied. For a 800-pixel-wide page that is 3200 bytes.
            var sourceStride = bitmap.Width * 4;
            var destData = bitmap.LockBits(dirtyRect, ImageLockMode.WriteOnly, bitmap.PixelFormat);
            // Points at the dirty rectangle's top-left pixel in the source; at X=10, Y=2 with
            // width 800 that is 2*3200 + 40 = 6440 bytes in.
            var srcOffset = buffer + dirtyRect.Y * sourceStride + dirtyRect.X * 4;
            CopyPixels(destData.Scan0, srcOffset, destData.Stride, sourceStride, dirtyRect.Width, dirtyRect.Height);
            bitmap.UnlockBits(destData);
        }

        /// <summary>
        /// Copies the pixels.
        /// </summary>
        /// <param name="destImage">The destination image.</param>
        /// <param name="sourceImage">The source image.</param>
        /// <param name="destStride">The destination stride.</param>
        /// <param name="sourceStride">The source stride.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        private static unsafe void CopyPixels(IntPtr destImage, IntPtr sourceImage, int destStride, int sourceStride, int width, int height)
        {
            var destOffset = destImage;
            var srcOffset = sourceImage;

            // Only the rectangle's width is copied per row, while each pointer advances by its own
            // stride, because the locked bitmap rows may be padded differently from the source
            // rows.
            var strideSize = (uint)(width * 4);

            for (var y = 0; y < height; y++)
            {
                Buffer.MemoryCopy(srcOffset.ToPointer(), destOffset.ToPointer(), strideSize, strideSize);

                srcOffset += sourceStride;
                destOffset += destStride;
            }
        }

        /// <summary>
        /// Native methods.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("kernel32.dll")]
            public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);
        }
    }
}
