/*
 * Caches Skia font families, fonts and font metrics behind one shared instance. The constructor
 * walks every family the default font manager lists and stores each distinct style in a face cache
 * keyed by name, weight, width and slant. It also picks one representative family per display
 * name. On Windows it then loads the embedded Roboto faces; elsewhere it only checks that the
 * system exposes Roboto. It installs its own font mapper, character matcher and metrics mapper as
 * the RichTextKit defaults, so text layout resolves typefaces through GetFamily. Face and font
 * caches are guarded by locks, while metrics and character matches use concurrent dictionaries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Properties;
using Elteno.Dxp.Internal;
using SkiaSharp;
using Topten.RichTextKit;
using log4net;

namespace Elteno.Dxp.Drawing.Skia
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class SkiaFontCache : IFontCache
	{
		static private readonly ILog log = LogManager.GetLogger(typeof(SkiaFontCache));

		/// <summary>
		/// Constructing the instance replaces the global RichTextKit mappers, so the first access
		/// to this type changes how all later text layout resolves fonts.
		/// </summary>
		public static SkiaFontCache Instance { get; } = new SkiaFontCache();

		/// <summary>
		/// Keeps track of faces created <em>or</em> found
		/// </summary>
		readonly Dictionary<(string, int, int, SKFontStyleSlant), SfFontFamily> faceCache = new Dictionary<(string, int, int, SKFontStyleSlant), SfFontFamily>();
		/// <summary>
		/// Keyed by family name, size, style and unit; every read and insert happens under a lock
		/// on the dictionary itself.
		/// </summary>
		readonly Dictionary<(string, float, SfFontStyle, SfGraphicsUnit), SfFont> fontCache = new Dictionary<(string, float, SfFontStyle, SfGraphicsUnit), SfFont>();

		/// <summary>
		/// Holds the font's integer Height and its GetHeight result; if two threads miss at once,
		/// both compute the value and the first TryAdd wins.
		/// </summary>
		readonly ConcurrentDictionary<(string, float, SfFontStyle, SfGraphicsUnit), (int, float)> metricsCache = new ConcurrentDictionary<(string, float, SfFontStyle, SfGraphicsUnit), (int, float)>();
		/// <summary>
		/// Maps display name to the representative family; it is built once in the constructor and
		/// never changes, so reads need no lock.
		/// </summary>
		readonly ImmutableDictionary<string, SfFontFamily> familyCache;
		readonly bool hasRoboto;

		private SkiaFontCache()
		{
			Dictionary<string, SfFontFamily> cacheBeforeAdd;
			// Locked because CreateFamilyCache writes every system face into faceCache.
			lock (faceCache)
				cacheBeforeAdd = CreateFamilyCache(faceCache);

			// The embedded faces are added after the system scan, so they overwrite any system
			// entry with the same display name.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				AddPrivateFont(cacheBeforeAdd, Resources.Roboto_Medium);
				AddPrivateFont(cacheBeforeAdd, Resources.Roboto_Regular);
				AddPrivateFont(cacheBeforeAdd, Resources.Roboto_Light);
				AddPrivateFont(cacheBeforeAdd, Resources.Roboto_MediumItalic);
				AddPrivateFont(cacheBeforeAdd, Resources.Roboto_Italic);
				AddPrivateFont(cacheBeforeAdd, Resources.Roboto_LightItalic);
				// Roboto counts as present only if one of the loaded faces reports the display
				// name "Roboto".
				hasRoboto = cacheBeforeAdd.ContainsKey("Roboto");
			}
			else
			{
				// Nothing is loaded here; any family whose name merely contains "Roboto" satisfies
				// the check.
				hasRoboto = AddFontsFromFontConfig();
			}

			if (!hasRoboto)
			{
				log.Error($"Expected Roboto font family to exist after initialization.");
			}

			// The snapshot is taken only after the private fonts have been added, so they are
			// visible to GetFamily and GetFallbackFamily.
			familyCache = cacheBeforeAdd.ToImmutableDictionary();
			FontMapper.Default = new SkiaFontMapper(this);
			FontFallback.CharacterMatcher = new CachedCharacterMatcher();
			FontMetricsMapper.Default = new SkiaFontMetricsMapper();
		}

		/// <summary>
		/// The font families known to the cache.
		/// </summary>
		public SfFontFamily[] Families => familyCache.Values.ToArray();

		/// <summary>
		/// Finds a font family by name.
		/// </summary>
		public SfFontFamily GetFamily(string name) => familyCache.TryGetValue(name, out var family) ? family : GetFamily(name, 400, 5, SKFontStyleSlant.Upright);

		/// <summary>
		/// Repeated requests with the same family name, size, style and unit return the same SfFont
		/// instance.
		/// </summary>
		public SfFont GetFont(SfFontFamily family, float size, SfFontStyle fontStyle = SfFontStyle.Regular, SfGraphicsUnit unit = SfGraphicsUnit.Point)
		{
			var key = (family.Name, size, fontStyle, unit);
			lock (fontCache)
			{
				if (!fontCache.TryGetValue(key, out var font))
				{
					font = new SfFont(new SkiaFont(family, size, fontStyle, unit));
					fontCache.Add(key, font);
				}
				return font;
			}
		}

		/// <summary>
		/// An unknown name falls through GetFamily(string) to a face lookup at weight 400, width 5
		/// and upright slant, so the result is always some family's metrics.
		/// </summary>
		public (int, float) GetMetrics(FontQuery query)
		{
			var key = (query.Name, query.Size, query.Style, query.Unit);
			if (!metricsCache.TryGetValue(key, out var result))
			{
				var family = GetFamily(query.Name);
				var font = GetFont(family, query.Size, query.Style, query.Unit);
				result = (font.Height, font.GetHeight());

				metricsCache.TryAdd(key, result);
			}
			return result;
		}

		/// <summary>
		/// Lookup order: exact cached key, then a cached face with the other non-upright slant,
		/// then a font manager match, and finally a synthesized face built from the fallback
		/// family.
		/// </summary>
		internal SfFontFamily GetFamily(string name, int weight, int width, SKFontStyleSlant slant)
		{
			SfFontFamily family;
			var key = (name, weight, width, slant);
			lock (faceCache)
			{
				if (!faceCache.TryGetValue(key, out family))
				{
					// A cached oblique face satisfies an italic request and vice versa; it is
					// returned without being stored under the requested key.
					if (slant != SKFontStyleSlant.Upright)
					{
						var alt = slant == SKFontStyleSlant.Italic ? SKFontStyleSlant.Oblique
							: SKFontStyleSlant.Italic;

						// Try matching with alt slant before synthesizing
						if (faceCache.TryGetValue((name, weight, width, alt), out family))
							return family;
					}

					using var style = new SKFontStyle(weight, width, slant);
					var typeface = SKFontManager.Default.MatchFamily(name, style);
					// On Linux any returned typeface is accepted, even under a different family
					// name. Elsewhere only an ordinal exact family-name match counts.
					if (typeface != null && (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || typeface.FamilyName.EqualsOrdinal(name)))
						family = new SfFontFamily(new SkiaFontFamily(typeface));
					else
						family = new SfFontFamily(new SkiaFontFamily(Synthesize(GetFallbackFamily(name).CastToSkia(), weight, slant)));

					// Caching the result under the requested key means later requests for the same
					// unknown name skip matching.
					faceCache.Add(key, family);
				}
			}
			return family;
		}

		static Dictionary<string, SfFontFamily> CreateFamilyCache(Dictionary<(string, int, int, SKFontStyleSlant), SfFontFamily> faceCache)
		{
			var ret = new Dictionary<string, SfFontFamily>();
			foreach (string fontFamilyName in SKFontManager.Default.FontFamilies)
			{
				// Create all family styles and add them to cache in SfFontFamily instances
				foreach (var sfFamily in CreateFamilyStyles(fontFamilyName))
				{
					// Map all styles to the main SfFontFamily instance created in this loop
					(string, int, int, SKFontStyleSlant) key = (sfFamily.PreferredFontName, sfFamily.Weight, sfFamily.Width, sfFamily.Slant);
					var family = new SfFontFamily(sfFamily);
					// faceCache is keyed by the typeface's family name, while ret is keyed by the
					// name read from the name table; these can differ.
					faceCache[key] = family;

					lock (ret)
					{
						if (ret.ContainsKey(sfFamily.Name))
						{
							var currentTypeface = Internals.Get<SKTypeface>(sfFamily);
							var cachedTypeface = ret[sfFamily.Name].CastToSkia();
							// Example: cached Bold (700, upright) and incoming Light (300): the
							// cached face is not regular and has the higher weight, so Light
							// replaces it. A later Regular face then replaces Light, and nothing
							// replaces Regular afterwards except another regular face.
							bool hasBetterCachedstyle = cachedTypeface.FontWeight > sfFamily.Weight || cachedTypeface.FontSlant != SKFontStyleSlant.Upright;
							var shouldAdd = IsRegular(currentTypeface) || (!IsRegular(cachedTypeface) && hasBetterCachedstyle);
							if (shouldAdd)
								ret[sfFamily.Name] = family;
						}
						else
							ret[sfFamily.Name] = family;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Styles are deduplicated by weight, width and slant. Faces that TryCreate cannot build
		/// are dropped, and the sequence is evaluated lazily by the caller's loop.
		/// </summary>
		static IEnumerable<SkiaFontFamily> CreateFamilyStyles(string typographicFamilyName)
		{
			return SKFontManager.Default.GetFontStyles(typographicFamilyName)
				.Select(s => (s.Weight, s.Width, s.Slant))
				.ToHashSet()
				.Select(style => SkiaFontFamily.TryCreate(typographicFamilyName, style.Weight, style.Width, style.Slant))
				.Where(ff => ff != null);
		}

		/// <summary>
		/// Regular means weight 400, upright slant and no italic flag.
		/// </summary>
		static bool IsRegular(SKTypeface typeface)
			=> typeface.FontWeight == 400 && typeface.FontSlant == SKFontStyleSlant.Upright && !typeface.IsItalic;

		static SKTypeface Synthesize(SKTypeface typeface, int weight, SKFontStyleSlant slant)
		{
			using var style = new SKFontStyle(weight, typeface.FontWidth, slant);
			// If no face matches the requested style, the unchanged fallback typeface is used.
			return SKFontManager.Default.MatchFamily(typeface.FamilyName, style) ?? typeface;
		}

		static bool AddFontsFromFontConfig()
		{
			if (Environment.GetEnvironmentVariable("FONTCONFIG_FILE") == null)
			{
				log.Warn("FONTCONFIG_FILE environment variable not set. Roboto fonts may be unavailable.");
			}

			return SKFontManager.Default.FontFamilies.Any(ff => ff.Contains("Roboto"));
		}

		void AddPrivateFont(Dictionary<string, SfFontFamily> familyCache, byte[] fontBytes)
		{
			// The typeface is registered in both dictionaries, with the face key taken from the
			// typeface's own name, weight, width and slant.
			var skFontFamily = SKTypeface.FromStream(GraphicsFactory.CreateMemoryStream(fontBytes));
			var fontFamily = new SfFontFamily(new SkiaFontFamily(skFontFamily));
			familyCache[fontFamily.Name] = fontFamily;
			lock (faceCache)
				faceCache[(skFontFamily.FamilyName, skFontFamily.FontWeight, skFontFamily.FontWidth, skFontFamily.FontSlant)] = fontFamily;
		}

		/// <summary>
		/// Gets an appropriate fallback font family.
		/// </summary>
		SfFontFamily GetFallbackFamily(string name)
		{
			// Tries a family whose localized names include the requested name first, then Roboto,
			// then Arial, then Skia's default typeface.
			foreach (var value in familyCache.Values)
			{
				if (Internals.Get<IFontFamilyImpl>(value) is SkiaFontFamily skiaFontFamily && skiaFontFamily.HasLocalizedName(name))
					return value;
			}

			// fallback checks
			if (familyCache.TryGetValue("Roboto", out var family))
				return family;

			var typeFace = SKFontManager.Default.MatchFamily("Arial") ?? SKTypeface.Default;
			if (typeFace == null)
				throw new InvalidOperationException("No fallback font can be found on the system.");
			return new SfFontFamily(new SkiaFontFamily(typeFace));
		}

		internal class CachedCharacterMatcher : ICharacterMatcher
		{
			readonly SKFontManager fontManager = SKFontManager.Default;
			readonly ConcurrentDictionary<(string, int, int, SKFontStyleSlant, int), SKTypeface> matchCache
				= new ConcurrentDictionary<(string, int, int, SKFontStyleSlant, int), SKTypeface>();

			/// <summary>
			/// bcp47 is not part of the key, so the first result for a family, style and character
			/// is reused for any language list; a null result is cached too.
			/// </summary>
			public SKTypeface MatchCharacter(string familyName, int weight, int width, SKFontStyleSlant slant, string[] bcp47, int character)
			{
				var key = (familyName, weight, width, slant, character);
				if (!matchCache.TryGetValue(key, out var result))
				{
					result = fontManager.MatchCharacter(familyName, weight, width, slant, bcp47, character);
					matchCache.TryAdd(key, result);
				}
				return result;
			}
		}
		internal class SkiaFontMetricsMapper : FontMetricsMapper
		{
			public override VerticalFontMetrics GetVerticalMetrics(SKTypeface typeface, float fontSize)
			{
				if (FontTableReader.TryReadFontMetrics(typeface, out var verticalMetrics))
				{
					// Design-unit values are scaled to the font size and the ascender is negated.
					// Example: ascender 1900, size 12, UnitsPerEm 2048 gives an ascent of
					// -1900*12/2048 = -11.13.
					var ascent = -verticalMetrics.ascender * fontSize / typeface.UnitsPerEm;
					var descent = verticalMetrics.descender * fontSize / typeface.UnitsPerEm;
					var lineGap = verticalMetrics.lineGap * fontSize / typeface.UnitsPerEm;

					return new VerticalFontMetrics(ascent, descent, lineGap);
				}
				// When the font tables cannot be read, RichTextKit's own metrics are used.
				return base.GetVerticalMetrics(typeface, fontSize);
			}
		}
		internal class SkiaFontMapper : FontMapper
		{
			private readonly SkiaFontCache appFonts;
			public SkiaFontMapper(SkiaFontCache appFonts)
			{
				this.appFonts = appFonts;
			}

			public override SKTypeface TypefaceFromStyle(IStyle style, bool ignoreFontVariants)
			{
				// Only italic versus upright is distinguished, and the width enum is passed as its
				// integer value.
				var slant = style.FontItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
				var face = appFonts.GetFamily(style.FontFamily, style.FontWeight, (int)style.FontWidth, slant);
				return face.CastToSkia();
			}
		}
	}
}
