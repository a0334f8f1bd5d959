/*
 * Holds the size, stride and start address of a locked bitmap region, read once from the
 * implementation at construction. The implementation itself is reachable only through the
 * IImplOwner interface.
 */
using System;

using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	internal sealed class SfBitmapData : IImplOwner<IBitmapDataImpl>
	{
		[DoNotUseOutsideAssembly]
		internal SfBitmapData(IBitmapDataImpl impl)
		{
			Impl = impl;
			Height = impl.Height;
			Scan0 = impl.Scan0;
			Stride = impl.Stride;
			Width = impl.Width;
		}

		public int Height { get; }

		public IntPtr Scan0 { get; }

		public int Stride { get; }

		public int Width { get; }

		IBitmapDataImpl IImplOwner<IBitmapDataImpl>.Impl => Impl;

		private IBitmapDataImpl Impl { get; }
	}
}
