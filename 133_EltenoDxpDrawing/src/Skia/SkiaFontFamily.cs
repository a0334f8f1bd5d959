/*
 * Wraps one Skia typeface as a font family, exposing its name, style and metrics in design units.
 * The name comes from the font's name table when it can be read, otherwise from the typeface's
 * family name; the localized names read alongside are kept so callers can match them. Cell ascent,
 * descent and line spacing are computed lazily, once, under a lock, and are returned whatever
 * style is passed, because each instance represents a single face.
 */
using System.Collections.Generic;
using log4net;
using SkiaSharp;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using System;

namespace Elteno.Dxp.Drawing.Skia
{
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	sealed class SkiaFontFamily : IFontFamilyImpl, IImplOwner<SKTypeface>
	{
		/// <summary>
		/// Values are in font design units, not pixels.
		/// </summary>
		class FontMetrics
		{
			public FontMetrics(int ascent, int descent, int lineSpacing)
			{
				Ascent = ascent;
				Descent = descent;
				LineSpacing = lineSpacing;
			}

			public int Ascent { get; }
			public int Descent { get; }
			public int LineSpacing { get; }
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(SkiaFontFamily));
		/// <summary>
		/// Impl.ToFont() measures at its default size of 12, so dividing by this value and
		/// multiplying by UnitsPerEm turns its metrics back into design units.
		/// </summary>
		private const double DefaultFontRenderingEmSize = 12d;

		private readonly object metricsLock = new object();
		private FontMetrics metrics;
		private readonly HashSet<string> localizedNames = new HashSet<string>();

		/// <summary>
		/// Returns null and logs a warning instead of throwing, so callers can filter out failed
		/// styles.
		/// </summary>
		public static SkiaFontFamily TryCreate(string typographicFamilyName, int weight, int width, SKFontStyleSlant slant)
		{
			var skTypeface = SKTypeface.FromFamilyName(typographicFamilyName, weight, width, slant);
			if (skTypeface == null)
			{
				Log.Warn($"Failed to create Skia typeface for {slant} '{typographicFamilyName}' (weight {weight}, width {width}).");
				return null;
			}

			return new SkiaFontFamily(skTypeface);
		}

		public SkiaFontFamily(SKTypeface impl)
		{
			Impl = impl;
			// Also fills localizedNames, which HasLocalizedName reads later.
			Name = GetFontName(impl, impl.FontWeight, impl.FontWidth, out localizedNames);
		}

		public bool HasLocalizedName(string localizedName) => localizedNames.Contains(localizedName);

		public bool IsItalic => Impl.IsItalic;

		public string Name { get; }

		public string PreferredFontName => Impl.FamilyName;

		public SKFontStyleSlant Slant => Impl.FontSlant;

		public int Weight => Impl.FontWeight;

		public int Width => Impl.FontWidth;

		private FontMetrics FMetrics
		{
			get
			{
				lock (metricsLock)
				{
					if (metrics == null)
					{
						// Note: What Skia returns as Leading is actually what we call lineGap or lineSpacing.
						var fontMetrics = Impl.ToFont().Metrics;
						// Example: Leading 0.5 at size 12 with UnitsPerEm 2048 gives 0.5/12*2048 =
						// 85.33, rounded to 85.
						int lineSpacing = (int)Math.Round(fontMetrics.Leading / DefaultFontRenderingEmSize * Impl.UnitsPerEm);

						if (FontTableReader.TryReadFontMetrics(Impl, out var verticalMetrics))
						{
							// Table values are used as read, and line spacing is ascender plus
							// descender plus line gap.
							metrics = new FontMetrics(verticalMetrics.ascender, verticalMetrics.descender, verticalMetrics.ascender + verticalMetrics.descender + verticalMetrics.lineGap);
						}
						else
						{
							// Skia reports ascent as negative, so it is negated to get a positive
							// design-unit ascent.
							var ascent = (int)Math.Round(-fontMetrics.Ascent / DefaultFontRenderingEmSize * Impl.UnitsPerEm);
							var descent = (int)Math.Round(fontMetrics.Descent / DefaultFontRenderingEmSize * Impl.UnitsPerEm);

							metrics = new FontMetrics(ascent, descent, ascent + descent + lineSpacing);
						}
					}
					return metrics;
				}
			}
		}

		public void Dispose() => Impl.Dispose();

		public int GetCellAscent(SfFontStyle style)
		{
			return FMetrics.Ascent;
		}

		public int GetCellDescent(SfFontStyle style)
		{
			return FMetrics.Descent;
		}

		/// <summary>
		/// The em height is the typeface's units per em for every style.
		/// </summary>
		public float GetEmHeight(SfFontStyle style)
		{
			return Impl.UnitsPerEm;
		}

		public int GetLineSpacing(SfFontStyle style)
		{
			return FMetrics.LineSpacing;
		}

		public bool IsStyleAvailable(SfFontStyle style)
		{
			return true;
		}

		static string GetFontName(SKTypeface typeface, int weight, int width,  out HashSet<string> localizedNames)
		{
			// When the name table cannot be read, the family name is used instead.
			if (!FontTableReader.TryReadFontName(typeface, weight, width, out var englishName, out localizedNames))
			{
				englishName = typeface.FamilyName;
			}

			return englishName;
		}

		SKTypeface IImplOwner<SKTypeface>.Impl { get => Impl; }
		SKTypeface Impl { get; }
	}
}
