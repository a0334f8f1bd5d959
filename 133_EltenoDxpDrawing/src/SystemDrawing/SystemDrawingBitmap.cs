/*
 * Implements the backend bitmap on top of System.Drawing.Bitmap. Each constructor builds a Bitmap,
 * converting the Sf pixel format first, and passes it to SystemDrawingImage, whose Impl is cast
 * back to Bitmap here. Pixel reads, writes and transparency go straight to the Bitmap. LockBits
 * wraps the locked BitmapData in SystemDrawingBitmapData inside an SfBitmapData, and UnlockBits
 * later unwraps it to release the lock.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingBitmap : SystemDrawingImage, IBitmapImpl, IImplOwner<Bitmap>
    {
        public SystemDrawingBitmap(int width, int height, SfPixelFormat pixelFormat)
            : this(new Bitmap(width, height, pixelFormat.ToPixelFormat()))
        {
        }

        /// <summary>
        /// A Bitmap built over a caller buffer uses that memory in place, so the block at intPtr,
        /// holding stride bytes per row, must stay valid while this bitmap is alive.
        /// </summary>
        public SystemDrawingBitmap(int width, int height, int stride, SfPixelFormat pixelFormat, nint intPtr)
            : this(new Bitmap(width, height, stride, pixelFormat.ToPixelFormat(), intPtr))
        {
        }

        /// <summary>
        /// GDI+ may read the stream later, so the stream must stay open as long as the bitmap is
        /// used.
        /// </summary>
        public SystemDrawingBitmap(Stream stream)
            : this(new Bitmap(stream))
        {
        }

        public SystemDrawingBitmap(SfImage original) : this(new Bitmap(original.CastToSystemDrawingImage()))
        {
        }

        public SystemDrawingBitmap(Bitmap impl)
            : base(impl)
        {
        }

        private new Bitmap Impl
        {
            get { return (Bitmap)base.Impl; }
        }

        Bitmap IImplOwner<Bitmap>.Impl
        {
            get { return Impl; }
        }

        public Color GetPixel(int x, int y) => Impl.GetPixel(x, y);

        /// <summary>
        /// Always locks the full image; a 100 by 50 bitmap locks Rectangle(0, 0, 100, 50), and the
        /// lock holds until UnlockBits receives this same SfBitmapData.
        /// </summary>
        public SfBitmapData LockBits(SfImageLockMode readOnly, SfPixelFormat format)
        {
            var rect = new Rectangle(0, 0, Width, Height);
            return new SfBitmapData(new SystemDrawingBitmapData(Impl.LockBits(rect, readOnly.ToLockMode(), format.ToPixelFormat())));
        }

        public void MakeTransparent(Color transparentColor)
        {
            Impl.MakeTransparent(transparentColor);
        }

        public void SetPixel(int x, int y, Color color)
        {
            Impl.SetPixel(x, y, color);
        }

        public void UnlockBits(SfBitmapData bitmapData)
        {
            var bitmapDataImpl = bitmapData.Get<IBitmapDataImpl, SystemDrawingBitmapData, BitmapData>();
            Impl.UnlockBits(bitmapDataImpl);
        }
    }
}
