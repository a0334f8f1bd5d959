/*
 * Backend bitmap contract. On top of the image, disposal and backend members it inherits, it adds
 * reading and writing single pixels, turning one colour transparent, and locking pixel memory for
 * direct access through SfBitmapData.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IBitmapImpl : IImageImpl, IDisposable, IGraphicsBackendAware
	{
		Color GetPixel(int x, int y);
		SfBitmapData LockBits(SfImageLockMode readOnly, SfPixelFormat format);
		void MakeTransparent(Color transparentColor);
		void SetPixel(int x, int y, Color color);
		void UnlockBits(SfBitmapData bitmapData);
	}
}
