/*
 * Keeps one process-wide registry of font families: the installed system families plus bundled
 * Roboto fonts loaded from memory. It resolves requested names to one of them, falling back to the
 * best system match, then Roboto, then generic sans serif. Fonts are cached per thread by family
 * name, size, style and unit. Measured height and line spacing are shared across threads in a
 * concurrent dictionary. GetMetrics goes through GetFamily and GetFont, so a metrics miss also
 * builds and caches a font on the calling thread. Family lookups lock familyCache, and that lock
 * also guards fallbackFamilyCache.
 */
namespace Elteno.Dxp.Drawing.SystemDrawing
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Text;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using log4net;
    using Elteno.Dxp.Drawing.Enums;
    using Elteno.Dxp.Drawing.Interfaces;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Drawing.Properties;

    [DoNotUseOutsideAssembly]
    internal class SystemDrawingFontCache : IFontCache
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SystemDrawingFontCache));
        /// <summary>
        /// Unmanaged font buffers stay allocated for the process lifetime because GDI+ keeps
        /// reading them after AddMemoryFont.
        /// </summary>
        private static readonly List<IntPtr> fontBuffers = new List<IntPtr>();
        /// <summary>
        /// Maps family names to wrappers and is filled once in the constructor. It also serves as
        /// the lock object for both family dictionaries.
        /// </summary>
        private readonly Dictionary<string, SfFontFamily> familyCache;
        /// <summary>
        /// Remembers what each name missing from familyCache resolved to, including names that
        /// ended in a fallback, so each unknown name is resolved by creating a GDI+ Font only once.
        /// </summary>
        private readonly Dictionary<string, SfFontFamily> fallbackFamilyCache;
        /// <summary>
        /// Key is (name, size, style, unit) and value is (Font.Height, Font.GetHeight()), so
        /// callers asking for the same query share one measurement.
        /// </summary>
        private readonly ConcurrentDictionary<(string, float, SfFontStyle, SfGraphicsUnit), (int, float)> metricsCache = new ConcurrentDictionary<(string, float, SfFontStyle, SfGraphicsUnit), (int, float)>();
        /// <summary>
        /// Holds the bundled memory fonts; it lives as long as the singleton instance.
        /// </summary>
        private readonly PrivateFontCollection privateFontCollection = new PrivateFontCollection();
        /// <summary>
        /// Each thread sees its own dictionary, which starts null and is created on first use in
        /// GetFont, so no lock is needed. Nothing in this class removes entries.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<Tuple<string, float, SfFontStyle, SfGraphicsUnit>, SfFont> fontCache;

        private SystemDrawingFontCache()
        {
            // UI culture is forced to en-US for the whole initialization and restored in finally,
            // so family names read while filling the cache are the en-US names used as keys.
            var storedCulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = EnUsCulture;
            try
            {
                this.familyCache = CreateFamilyCache();

                // Bundled Roboto fonts are loaded after the system families so that, on a name
                // clash, the bundled family overwrites the system entry (not under Mono, below).
                this.AddFont(Resources.Roboto_Light);
                this.AddFont(Resources.Roboto_Medium);
                this.AddFont(Resources.Roboto_Regular);

                // These names are only checked for logging after loading; a missing one does not
                // stop construction.
                var expectedFontFamilies = new[] { "Roboto Light", "Roboto Medium", "Roboto" };

                // Mono's GDI+ (libgdiplus) makes no font of a family loaded from memory, so there an
                // installed family of the same name is kept.
                bool memoryFontsDraw = Type.GetType("Mono.Runtime") == null;
                foreach (var fontFamily in this.privateFontCollection.Families)
                {
                    // Off Mono, a bundled family always overwrites a system entry of the same
                    // name. On Mono it is added only when the name is absent, so an installed
                    // "Roboto" stays in place there.
                    if (memoryFontsDraw || !this.familyCache.ContainsKey(fontFamily.Name))
                    {
                        this.familyCache[fontFamily.Name] = new SfFontFamily(new SystemDrawingFontFamily(fontFamily));
                    }
                }

                foreach (var expectedFontFamily in expectedFontFamilies)
                {
                    if (!this.familyCache.ContainsKey(expectedFontFamily))
                    {
                        log.Error($"Expected font family cache to contain font family {expectedFontFamily} after initialization.");
                    }
                }

                this.fallbackFamilyCache = new Dictionary<string, SfFontFamily>();
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = storedCulture;
            }
        }

        /// <summary>
        /// Eagerly initialized, so the first access to the type runs the constructor, which
        /// enumerates all system fonts.
        /// </summary>
        public static SystemDrawingFontCache Instance { get; } = new SystemDrawingFontCache();

        public SfFontFamily[] Families
        {
            get
            {
                // Returns a snapshot copy taken under the lock, so callers can enumerate it while
                // other threads add fallbacks.
                lock (this.familyCache)
                {
                    return this.familyCache.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// A culture object is built on every access rather than stored.
        /// </summary>
        private static CultureInfo EnUsCulture => CultureFactory.CreateCulture("en-US");

        /// <summary>
        /// Lookup order is: exact key in familyCache (default comparer, so case-sensitive), then
        /// fallbackFamilyCache, then system resolution, then the Roboto fallback. The result is
        /// stored in fallbackFamilyCache. Resolution runs inside the lock; FindRobotoFallback takes
        /// the same lock again, which Monitor allows on the same thread.
        /// </summary>
        public SfFontFamily GetFamily(string name)
        {
            SfFontFamily family;
            lock (this.familyCache)
            {
                if (!this.familyCache.TryGetValue(name, out family))
                {
                    if (!this.fallbackFamilyCache.TryGetValue(name, out family))
                    {
                        family = this.ResolveMatchingSystemFontFamily(name) ?? this.FindRobotoFallback(name);

                        this.fallbackFamilyCache.Add(name, family);
                    }
                }
            }

            // Logs only when the returned family's name differs from the request by more than
            // letter case.
            if (!family.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                log.Debug($"Could not find font family with name '{name}' replaced by '{family.Name}'.");
            }

            return family;
        }

        /// <summary>
        /// The key uses the family's name, not the object, so two SfFontFamily instances with one
        /// name share an entry, for example ("Roboto", 10, Regular, Point). Fonts are never shared
        /// between threads through this cache.
        /// </summary>
        public SfFont GetFont(SfFontFamily family, float size, SfFontStyle fontStyle = SfFontStyle.Regular, SfGraphicsUnit unit = SfGraphicsUnit.Point)
        {
            var cache = fontCache;
            if (cache == null)
            {
                fontCache = cache = new Dictionary<Tuple<string, float, SfFontStyle, SfGraphicsUnit>, SfFont>();
            }

            var key = Tuple.Create(family.Name, size, fontStyle, unit);
            if (!cache.TryGetValue(key, out var font))
            {
                // Style and unit always have values here, so Create takes its constructor branch
                // with all four arguments.
                font = new SfFont(SystemDrawingFont.Create(family, size, fontStyle, unit));
                cache.Add(key, font);
            }

            return font;
        }

        /// <summary>
        /// Reads and adds without a lock. Two threads missing the same key may both measure; the
        /// first TryAdd is kept, and each thread still returns its own result.
        /// </summary>
        public (int Height, float LineSpacing) GetMetrics(FontQuery query)
        {
            var key = (query.Name, query.Size, query.Style, query.Unit);
            if (!this.metricsCache.TryGetValue(key, out var metrics))
            {
                var family = GetFamily(query.Name);
                var font = GetFont(family, query.Size, query.Style, query.Unit);

                metrics = (font.Height, font.GetHeight());
                this.metricsCache.TryAdd(key, metrics);
            }

            return metrics;
        }

        /// <summary>
        /// Copies the bytes into a CoTaskMem buffer of the same length and registers it with the
        /// collection. The pointer is kept in fontBuffers so the memory stays reachable.
        /// </summary>
        private static void AddFont(byte[] fontBytes, PrivateFontCollection collection)
        {
            var buffer = Marshal.AllocCoTaskMem(fontBytes.Length);
            Marshal.Copy(fontBytes, 0, buffer, fontBytes.Length);
            collection.AddMemoryFont(buffer, fontBytes.Length);
            fontBuffers.Add(buffer);
        }

        /// <summary>
        /// Builds the map from FontFamily.Families; the first family seen with a name wins. A new
        /// FontFamily is created from that name rather than keeping the enumerated object.
        /// </summary>
        private static Dictionary<string, SfFontFamily> CreateFamilyCache()
        {
            var cache = new Dictionary<string, SfFontFamily>();

            foreach (var systemFamily in FontFamily.Families)
            {
                //Note: This condition is because of a .NET bug, there can be duplicates of font names.
                if (!cache.ContainsKey(systemFamily.Name))
                {
                    var systemDrawingFamily = new FontFamily(systemFamily.Name);
                    cache.Add(systemFamily.Name, new SfFontFamily(new SystemDrawingFontFamily(systemDrawingFamily)));
                }
            }

            return cache;
        }

        private void AddFont(byte[] fontBytes)
        {
            AddFont(fontBytes, this.privateFontCollection);
        }

        /// <summary>
        /// Creating a Font by name lets GDI+ choose the family, substituting when the name is
        /// unknown. The chosen family's en-US name is then looked up in familyCache. The match is
        /// accepted only if the requested name equals that family's name in some specific culture.
        /// So a localized name of an installed family resolves to it, while a name GDI+ replaced
        /// with another family yields null. The temporary Font is disposed by the using block.
        /// </summary>
        private SfFontFamily ResolveMatchingSystemFontFamily(string name)
        {
            using (var font = new Font(name, 10))
            {
                var systemDrawingFamily = font.FontFamily;
                var familyName = systemDrawingFamily.GetName(EnUsCulture.LCID);

                //If no system font family is found, We should have a Roboto backup
                if (!this.familyCache.TryGetValue(familyName, out var family))
                {
                    return null;
                }

                return this.ContainsNameOfSystemDrawingFontFamily(name, systemDrawingFamily)
                    ? family
                    : null;
            }
        }

        /// <summary>
        /// Compares with Ordinal, so letter case must match the family's name in at least one
        /// specific culture.
        /// </summary>
        private bool ContainsNameOfSystemDrawingFontFamily(string name, FontFamily systemDrawingFamily)
        {
            return CultureFactory.GetSpecificCultures().Any(culture => name.Equals(systemDrawingFamily.GetName(culture.LCID), StringComparison.Ordinal));
        }

        /// <summary>
        /// Prefers the "Roboto" entry; if familyCache lacks it, returns GenericSansSerif.
        /// </summary>
        private SfFontFamily FindRobotoFallback(string name)
        {
            lock (this.familyCache)
            {
                if (this.familyCache.TryGetValue("Roboto", out var family))
                {
                    return family;
                }
            }

            return SfFontFamily.GenericSansSerif; // there should always be family on the system.
        }
    }
}
