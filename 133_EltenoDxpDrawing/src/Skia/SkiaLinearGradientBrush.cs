using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// Remembers the end points and colors so the shader can be rebuilt whenever the colors or
	/// blend change.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SkiaLinearGradientBrush : SkiaBrush, ILinearGradientBrushImpl
	{
		private SfColorBlend blend;
        private Color color1, color2;
		private SKPoint point1, point2;

        public SkiaLinearGradientBrush(SKPoint point1, SKPoint point2, Color color1, Color color2, SKPaint paint) : base(paint)
        {
            this.point1 = point1;
            this.point2 = point2;
            this.color1 = color1;
            this.color2 = color2;
        }

		public bool GammaCorrection { get; set; }

		public SfColorBlend InterpolationColors
		{
			get { return blend; }
			set
			{
				blend = value;
				UpdatePaint();
			}
		}

		/// <summary>
		/// The setter reads only the first two entries; the array must hold at least two colors.
		/// </summary>
		public Color[] LinearColors
		{
			get { return new Color[] { color1, color2 }; }
			set
			{
				color1 = value[0];
				color2 = value[1];
				UpdatePaint();
			}
		}

        public static ILinearGradientBrushImpl Create(SKPoint point1, SKPoint point2, Color color1, Color color2)
        {
            return new SkiaLinearGradientBrush(point1, point2, color1, color2, CreatePaint(point1, point2, color1, color2));
		}

		/// <summary>
		/// When a blend is given it replaces the two end colors; its positions must match its
		/// colors in length. The gradient repeats beyond the end points.
		/// </summary>
		public static SKPaint CreatePaint(SKPoint point1, SKPoint point2, Color color1, Color color2, SfColorBlend blend = null)
		{
			if (blend != null)
			{
				var colors = new SKColor[blend.Colors.Length];
				for (var i = 0; i < colors.Length; i++)
					colors[i] = blend.Colors[i].ToSkia();

                return new SKPaint { Shader = SKShader.CreateLinearGradient(point1, point2, colors, blend.Positions, SKShaderTileMode.Repeat) };
			}
			else
			{
                return new SKPaint { Shader = SKShader.CreateLinearGradient(point1, point2, new SKColor[] { color1.ToSkia(), color2.ToSkia() }, SKShaderTileMode.Repeat) };
			}
		}

		/// <summary>
		/// Replaces the old paint after disposing it, so references to the previous paint must not
		/// be kept.
		/// </summary>
		private void UpdatePaint()
		{
			Impl?.Dispose();
            Impl = CreatePaint(point1, point2, color1, color2, blend);
		}
	}
}
