using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// A fill paint of one colour; the colour is read from and written to the paint.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaSolidBrush : SkiaBrush, ISolidBrushImpl
	{
		public SkiaSolidBrush(SKPaint paint) : base(paint)
		{
		}

		public Color Color
		{
			get => Impl.Color.ToSf();
			set => Impl.Color = value.ToSkia();
		}
	}
}
