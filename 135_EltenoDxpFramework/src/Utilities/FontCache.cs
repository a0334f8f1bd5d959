using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime;

using log4net;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Utilities;

/// <summary>
/// Contains methods and members to keep track of loaded fonts.
/// </summary>
[FriendVisible(false)]
internal sealed class FontCache {

  private static readonly ILog log = LogManager.GetLogger(typeof(FontCache));

  /// <summary>
  /// The cache is per thread, so fonts are never shared across threads and each thread builds its
  /// own entries on first use.
  /// </summary>
  [ThreadStatic]
  private static Dictionary<Tuple<string, float, FontStyle, GraphicsUnit, byte>, Font> fontCache;

  /// <summary>
  /// Creates a new font, if possible, by attempting to match the font as expected against the available known fonts.
  /// </summary>
  public static Font CreateFont(string familyName, float size, FontStyle fontStyle = FontStyle.Regular, GraphicsUnit unit = GraphicsUnit.Point) {
    var fonts = fontCache ?? (fontCache = new Dictionary<Tuple<string, float, FontStyle, GraphicsUnit, byte>, Font>());

    var key = Tuple.Create(familyName, size, fontStyle, unit, (byte)0);
    // A font is created and added at most once per key on a thread; cached fonts are returned to
    // every caller and are never disposed here.
    if (!fonts.TryGetValue(key, out var font)) {
      font = ApplicationFont.MatchFont(familyName, size, fontStyle, unit);
      bool fontFamilyMatched = font != null;
      font ??= new Font(familyName, size, fontStyle, unit, (byte)0);
      // Only logs when no application font matched and GDI+ substituted a different family for the
      // requested name.
      if (log.IsInfoEnabled && !fontFamilyMatched && !font.FontFamily.Name.Equals(familyName, StringComparison.InvariantCulture)) {
        log.InfoFormat(Localization.InvariantCulture, "Font family {0} replaced with {1}.", familyName, font.FontFamily.Name);
      }
      fonts.Add(key, font);
    }
    return font;
  }
}
