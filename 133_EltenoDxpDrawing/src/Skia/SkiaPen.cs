using System;
using System.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// A stroke paint. Dashes are scaled by the width as in GDI+ (a dash is 3 widths long, a dot
	/// 1, each followed by a gap of 1 width). Skia has one cap for both ends, so setting either
	/// cap sets the paint's cap; the compound array is kept but not drawn.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaPen : IPenImpl, IImplOwner<SKPaint>
	{
		private readonly SKPaint impl;
		private SfDashStyle dashStyle = SfDashStyle.Solid;
		private SfLineCap startCap = SfLineCap.Flat;
		private SfLineCap endCap = SfLineCap.Flat;

		public SkiaPen(SKPaint paint)
		{
			impl = paint;
		}

		public Color Color
		{
			get => impl.Color.ToSf();
			set => impl.Color = value.ToSkia();
		}

		public float[] CompoundArray { get; set; } = Array.Empty<float>();

		public SfDashStyle DashStyle
		{
			get => dashStyle;
			set
			{
				dashStyle = value;
				UpdateDashes();
			}
		}

		public SfLineCap EndCap
		{
			get => endCap;
			set
			{
				endCap = value;
				impl.StrokeCap = value.ToSkia();
			}
		}

		public SfLineJoin LineJoin
		{
			get => impl.StrokeJoin.ToSf();
			set => impl.StrokeJoin = value.ToSkia();
		}

		public float MiterLimit
		{
			get => impl.StrokeMiter;
			set => impl.StrokeMiter = value;
		}

		public SfLineCap StartCap
		{
			get => startCap;
			set
			{
				startCap = value;
				impl.StrokeCap = value.ToSkia();
			}
		}

		public float Width
		{
			get => impl.StrokeWidth;
			set
			{
				impl.StrokeWidth = value;
				UpdateDashes();
			}
		}

		SKPaint IImplOwner<SKPaint>.Impl => impl;

		public void Dispose()
		{
			impl.PathEffect?.Dispose();
			impl.Dispose();
		}

		private void UpdateDashes()
		{
			var old = impl.PathEffect;
			// A hairline (width 0) is drawn one pixel wide, so its dashes are one pixel based.
			var unit = Math.Max(1f, impl.StrokeWidth);
			impl.PathEffect = dashStyle switch
			{
				SfDashStyle.Dash => SKPathEffect.CreateDash(new[] { 3 * unit, unit }, 0),
				SfDashStyle.Dot => SKPathEffect.CreateDash(new[] { unit, unit }, 0),
				_ => null,
			};
			old?.Dispose();
		}
	}
}
