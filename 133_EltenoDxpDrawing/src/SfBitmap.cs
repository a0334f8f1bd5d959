/*
 * Bitmap wrapper whose implementation is created by the factory current on the constructing
 * thread, so the backend active at construction decides the implementation. The public
 * constructors own what they create, while WrapImpl can wrap an implementation without owning it.
 * Pixel access, transparency and locking forward to the implementation. Each LockBits call must be
 * matched by an UnlockBits call given the data object it returned.
 */
using System;
using System.Drawing;
using System.IO;

using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	internal sealed class SfBitmap : SfImage<IBitmapImpl>
	{
		private const SfPixelFormat DefaultPixelFormat = SfPixelFormat.Format32bppArgb;

		public SfBitmap(int width, int height) : this(GraphicsFactory.Current.CreateBitmap(width, height, DefaultPixelFormat))
		{
		}

		public SfBitmap(int width, int height, SfPixelFormat pixelFormat)
			: this(GraphicsFactory.Current.CreateBitmap(width, height, pixelFormat))
		{
		}

		/// <summary>
		/// Builds the bitmap over existing pixel memory at intPtr; stride is the distance in bytes
		/// between the starts of rows.
		/// </summary>
		public SfBitmap(int width, int height, int stride, SfPixelFormat pixelFormat, IntPtr intPtr) : this(
			GraphicsFactory.Current.CreateBitmap(width, height, stride, pixelFormat, intPtr))
		{
		}

		public SfBitmap(Stream stream) : this(GraphicsFactory.Current.CreateBitmap(stream))
		{
		}

		public SfBitmap(SfImage original) : this(GraphicsFactory.Current.CreateBitmap(original))
		{
		}

		private SfBitmap(IBitmapImpl impl, bool ownsImpl = true) : base(impl, ownsImpl)
		{
		}

		[DoNotUseOutsideAssembly]
		internal static SfBitmap WrapImpl(IBitmapImpl impl, bool ownsImpl) => new SfBitmap(impl, ownsImpl);

		public Color GetPixel(int x, int y) => Impl.GetPixel(x, y);

		public SfBitmapData LockBits(SfImageLockMode lockMode, SfPixelFormat format) => Impl.LockBits(lockMode, format);

		public void MakeTransparent(Color transparentColor) => Impl.MakeTransparent(transparentColor);

		public void SetPixel(int x, int y, Color color) => Impl.SetPixel(x, y, color);

		public void UnlockBits(SfBitmapData bitmapData) => Impl.UnlockBits(bitmapData);
	}
}
