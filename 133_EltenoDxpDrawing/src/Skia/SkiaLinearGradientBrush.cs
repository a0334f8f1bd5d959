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
		/// <summary>
		/// Stops added between two given colours when blending in linear light, so the gamma
		/// curve is followed closely.
		/// </summary>
		private const int GammaSteps = 16;

		/// <summary>
		/// The gamma that GDI+ assumes for colour values when it corrects a gradient.
		/// </summary>
		private const double Gamma = 2.2;

		private SfColorBlend blend;
        private Color color1, color2;
		private bool gammaCorrection;
		private SKPoint point1, point2;

        public SkiaLinearGradientBrush(SKPoint point1, SKPoint point2, Color color1, Color color2, SKPaint paint) : base(paint)
        {
            this.point1 = point1;
            this.point2 = point2;
            this.color1 = color1;
            this.color2 = color2;
        }

		public bool GammaCorrection
		{
			get { return gammaCorrection; }
			set
			{
				gammaCorrection = value;
				UpdatePaint();
			}
		}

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
		/// colors in length. The gradient repeats beyond the end points. With gamma correction the
		/// colours between each pair of stops are blended in linear light, as extra stops.
		/// </summary>
		public static SKPaint CreatePaint(SKPoint point1, SKPoint point2, Color color1, Color color2, SfColorBlend blend = null, bool gammaCorrection = false)
		{
			if (gammaCorrection && (blend == null || blend.Colors.Length > 1))
			{
				var given = blend?.Colors ?? new[] { color1, color2 };
				var givenPositions = blend?.Positions ?? new[] { 0f, 1f };
				var stops = (given.Length - 1) * GammaSteps + 1;
				var colors = new SKColor[stops];
				var positions = new float[stops];
				for (var i = 0; i < stops; i++)
				{
					var segment = System.Math.Min(i / GammaSteps, given.Length - 2);
					var t = (i - segment * GammaSteps) / (float)GammaSteps;
					colors[i] = BlendLinear(given[segment], given[segment + 1], t).ToSkia();
					positions[i] = givenPositions[segment] + (givenPositions[segment + 1] - givenPositions[segment]) * t;
				}

                return new SKPaint { Shader = SKShader.CreateLinearGradient(point1, point2, colors, positions, SKShaderTileMode.Repeat) };
			}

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
		/// Blends two colours at t (0 gives from, 1 gives to) with the colour channels taken to
		/// linear light and back; alpha is blended as it is.
		/// </summary>
		private static Color BlendLinear(Color from, Color to, float t)
		{
			int Channel(int a, int b)
			{
				var linear = System.Math.Pow(a / 255.0, Gamma) * (1 - t) + System.Math.Pow(b / 255.0, Gamma) * t;
				return (int)System.Math.Round(System.Math.Pow(linear, 1 / Gamma) * 255);
			}

			var alpha = (int)System.Math.Round(from.A + (to.A - from.A) * t);
			return Color.FromArgb(alpha, Channel(from.R, to.R), Channel(from.G, to.G), Channel(from.B, to.B));
		}

		/// <summary>
		/// Replaces the old paint after disposing it, so references to the previous paint must not
		/// be kept.
		/// </summary>
		private void UpdatePaint()
		{
			Impl?.Dispose();
            Impl = CreatePaint(point1, point2, color1, color2, blend, gammaCorrection);
		}
	}
}
