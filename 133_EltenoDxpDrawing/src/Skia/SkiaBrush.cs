using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// A Skia brush is a fill paint; derived brushes may swap the paint when their settings
	/// change, and disposing the brush disposes the paint it holds then.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class SkiaBrush : IBrushImpl, IImplOwner<SKPaint>
	{
		protected SkiaBrush(SKPaint paint)
		{
			Impl = paint;
		}

		SKPaint IImplOwner<SKPaint>.Impl => Impl;

		protected SKPaint Impl { get; set; }

		public void Dispose()
		{
			Impl?.Dispose();
			Impl = null;
		}
	}
}
