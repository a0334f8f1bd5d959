/*
 * Exposes the size, stride and first-row address of a locked System.Drawing BitmapData, which
 * SystemDrawingBitmap.UnlockBits reads back through IImplOwner to release the lock.
 */
using System.Drawing.Imaging;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingBitmapData : IBitmapDataImpl, IImplOwner<BitmapData>
    {
        public SystemDrawingBitmapData(BitmapData impl)
        {
            Impl = impl;
        }

        public int Height => Impl.Height;

        public int Width => Impl.Width;

        public int Stride => Impl.Stride;

        public nint Scan0 => Impl.Scan0;

        private BitmapData Impl { get; }

        BitmapData IImplOwner<BitmapData>.Impl => Impl;
    }
}
