using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Styles {
  /// <summary>
  /// Represents a specific font styling.
  /// </summary>
  /// <remarks>
  /// This struct has nullable properties and if a property is null it means that that property is not set.
  /// </remarks>
  [Serializable]
  [PersistenceVersion(17, 0)]
  [ImmutableObject(true)]
  internal struct FontInfo : INullableStruct, ISerializable, IEquatable<FontInfo> {
    private const float DefaultDocumentFontSize = 11f;

    /// <summary>
    /// Pixels per inch, consistent with the 96/72 ratio that PointsToPixels uses.
    /// </summary>
    private const float Dpi = 96.0f;

    /// <summary>
    /// A null FontInfo.
    /// </summary>
    public static readonly FontInfo Null = new FontInfo();

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(FontInfo));

    private readonly bool? bold;
    private readonly string family;
    private readonly bool? italic;
    private readonly float? size;
    private readonly bool? strikeout;
    private readonly bool? underline;

    /// <summary>
    /// Returns a new FontInfo object constructed using specified details.
    /// </summary>
    /// <param name="family">Specifies the name of the font family.</param>
    /// <param name="size">The size of the font in pixels.</param>
    /// <param name="bold">Specifies if the value of this object should be bold.</param>
    /// <param name="italic">Specifies if the value of this object should be italic.</param>
    /// <param name="strikeout">Specifies if the value of this object should have strikeout.</param>
    /// <param name="underline">Specifies if the value of this object should be underlined.</param>
    public FontInfo(string family = null, float? size = null, bool? bold = null, bool? italic = null, bool? strikeout = null, bool? underline = null) {
      this.family = family;
      this.size = size;
      this.bold = bold;
      this.italic = italic;
      this.strikeout = strikeout;
      this.underline = underline;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FontInfo"/> class.
    /// </summary>
    /// <param name="font">The font.</param>
    public FontInfo(SfFont font)
      : this(font, null) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FontInfo"/> class.
    /// </summary>
    /// <param name="font">The font.</param>
    /// <param name="nameOverride">The name override.</param>
    public FontInfo(SfFont font, string nameOverride) {
      // A struct constructor must assign every field, so this sets all of them to null first; with
      // a null font the result equals Null.
      this = new FontInfo();

      if (font != null) {
        // if the font was set by substitution (Roboto -> whatever) use that
        family = !string.IsNullOrEmpty(nameOverride) ? nameOverride : font.FontFamily.Name;
        // Rounds to whole pixels and clamps to at least 1, so a tiny font never yields size 0. For
        // example, 8.25 pt becomes 8.25 × 96 / 72 = 11 px, and 0.3 pt becomes 0.4 px, which rounds
        // to 0 and is then raised to 1. Math.Round rounds midpoints to even, so 10.5 px becomes
        // 10.
        size = Math.Max(1, ToRoundedPixels(font.Size, font.Unit));
        bold = font.Bold;
        italic = font.Italic;
        strikeout = font.Strikeout;
        underline = font.Underline;
      }
    }

    /// <summary>
    /// Reads whatever entries are present, so values that GetObjectData skipped because they were
    /// unset stay null, and unknown names are ignored. All fields are assigned before the loop, as
    /// a struct constructor requires.
    /// </summary>
    private FontInfo(SerializationInfo info, StreamingContext context) {
      family = null;
      size = null;
      bold = null;
      italic = null;
      underline = null;
      strikeout = null;

      var e = info.GetEnumerator();
      while (e.MoveNext()) {
        var value = e.Current;
        switch (value.Name) {
          case "Family":
            family = (string)value.Value;
            break;
          case "Size":
            // GetObjectData stores Size boxed as float, so unboxing with this exact type matches.
            size = (float)value.Value;
            break;
          case "Bold":
            bold = (bool)value.Value;
            break;
          case "Italic":
            italic = (bool)value.Value;
            break;
          case "Underline":
            underline = (bool)value.Value;
            break;
          case "Strikeout":
            strikeout = (bool)value.Value;
            break;
        }
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FontInfo"/> structure for the specified <see cref="SfFont"/>.
    /// </summary>
    /// <param name="name">The font name.</param>
    /// <param name="size">The size of the font in the specified units.</param>
    /// <param name="style">A combination of one or more <see cref="SfFontStyle"/> enumeration values.</param>
    /// <param name="unit">The unit of the font's size.</param>
    public FontInfo(string name, float size, SfFontStyle style, SfGraphicsUnit unit) {
      family = name;
      // Every style flag is set to true or false, never null, and the size is at least 1 pixel.
      this.size = Math.Max(1, ToRoundedPixels(size, unit));
      bold = style.HasFlag(SfFontStyle.Bold);
      italic = style.HasFlag(SfFontStyle.Italic);
      strikeout = style.HasFlag(SfFontStyle.Strikeout);
      underline = style.HasFlag(SfFontStyle.Underline);
    }

    /// <summary>
    /// Gets the value of the bold attribute for this object or null if not set.
    /// </summary>
    public bool? Bold {
      get {
        return bold;
      }
    }

    /// <summary>
    /// Gets a string containing the name of the font family or null if not set.
    /// </summary>
    public string Family {
      get {
        return family;
      }
    }

    /// <summary>
    /// Returns true if this object is null, false otherwise.
    /// </summary>
    public bool IsNull {
      get {
        // An empty family counts as unset here.
        return string.IsNullOrEmpty(family) && size == null && bold == null && italic == null && underline == null && strikeout == null;
      }
    }

    /// <summary>
    /// Gets the value of the italic attribute for this object or null if not set.
    /// </summary>
    public bool? Italic {
      get {
        return italic;
      }
    }

    /// <summary>
    /// Gets the size in pixels or null if not set.
    /// </summary>
    public float? Size {
      get {
        return size;
      }
    }

    /// <summary>
    /// Gets the value of the strikeout attribute for this object or null if not set.
    /// </summary>
    public bool? Strikeout {
      get {
        return strikeout;
      }
    }

    /// <summary>
    /// Gets the value of the underline attribute for this object or null if not set.
    /// </summary>
    public bool? Underline {
      get {
        return underline;
      }
    }

    /// <summary>
    /// Determines whether two specified instances of FontInfo class are equal.
    /// </summary>
    /// <param name="font1">The first FontInfo struct.</param>
    /// <param name="font2">The second FontInfo struct.</param>
    /// <returns>True if the two instances are equal, false otherwise.</returns>
    public static bool operator ==(FontInfo font1, FontInfo font2) {
      // Family is compared ordinally and case-sensitively. Here null and empty families differ,
      // although IsNull treats both as unset.
      return Equals(font1.family, font2.Family) &&
             font1.size == font2.size &&
             font1.bold == font2.bold &&
             font1.italic == font2.italic &&
             font1.underline == font2.underline &&
             font1.strikeout == font2.strikeout;
    }

    /// <summary>
    /// Determines whether two specified instances of FontInfo class are NOT equal.
    /// </summary>
    /// <param name="font1">The first FontInfo struct.</param>
    /// <param name="font2">The second FontInfo struct.</param>
    /// <returns>True if the two instances are NOT equal, false otherwise.</returns>
    public static bool operator !=(FontInfo font1, FontInfo font2) {
      return !(font1 == font2);
    }

    /// <summary>
    /// Creates a font from the specified family, using fallbacks in case of unsupported styles or missing font files.
    /// </summary>
    /// <param name="family">The family.</param>
    /// <param name="size">The size.</param>
    /// <param name="fontStyle">The font style.</param>
    /// <param name="unit">The graphics unit.</param>
    /// <returns>An font instance. Either the requested style or a supported style or Roboto (※) or bust.</returns>
    public static SfFont SafeCreateCachedFont(SfFontFamily family, float size, SfFontStyle fontStyle, SfGraphicsUnit unit = SfGraphicsUnit.Point) {
      // GetFont throws ArgumentException when the family lacks the requested style. The fallback
      // then drops the requested combination and tries single styles in a fixed order: Regular,
      // Bold, Italic, Underline, Strikeout. Only after that does it use the default family in
      // Regular. An exception from any of these fallback calls propagates to the caller.
      try {
        return FontCache.GetFont(family, size, fontStyle, unit);
      } catch (ArgumentException) {
        // Requested font style does not exist in the family,
        // Use the first style that exists, as bold,italic is not better than regular
        if (family.IsStyleAvailable(SfFontStyle.Regular)) {
          return FontCache.GetFont(family, size, SfFontStyle.Regular, unit);
        } else if (family.IsStyleAvailable(SfFontStyle.Bold)) {
          return FontCache.GetFont(family, size, SfFontStyle.Bold, unit);
        } else if (family.IsStyleAvailable(SfFontStyle.Italic)) {
          return FontCache.GetFont(family, size, SfFontStyle.Italic, unit);
        } else if (family.IsStyleAvailable(SfFontStyle.Underline)) {
          return FontCache.GetFont(family, size, SfFontStyle.Underline, unit);
        } else if (family.IsStyleAvailable(SfFontStyle.Strikeout)) {
          return FontCache.GetFont(family, size, SfFontStyle.Strikeout, unit);
        } else {
          return FontCache.GetFont(FontGlobals.DefaultFamily, size, SfFontStyle.Regular, unit);
        }
      }
    }

    /// <summary>
    /// Safes the create font.
    /// </summary>
    /// <param name="familyName">Name of the family.</param>
    /// <param name="size">The size.</param>
    /// <param name="fontStyle">The font style.</param>
    /// <param name="unit">The graphics unit.</param>
    /// <returns>An font instance. Either the requested style or a supported style or Roboto (※) or bust.</returns>
    public static SfFont SafeCreateCachedFont(string familyName, float size, SfFontStyle fontStyle, SfGraphicsUnit unit = SfGraphicsUnit.Point) {
      // If the platform resolves the name to a different family, the stored name may be a
      // mis-serialized one, so two corrections are tried in turn. If neither applies, the first
      // resolved family is used.
      SfFontFamily fontFamily = SfFontFamily.GetFamily(familyName);
      if (!familyName.EqualsOrdinal(fontFamily.Name)) {
        // The Windows rendering code invented the font name "Segoe UI Variable" on Windows 11, and Angular font info API serialized the bogus name.
        if (TryRemapIncorrectlySerializedWindowsDefaultFontName(familyName, out var remappedFamily)) {
          fontFamily = remappedFamily;
        } else {
          // A font/weight/style got serialized as "BaseFont" in "BaseFont Weight". Detected and corrected by comparing
          // the incoming family name, which contains both base font and weight/style name, with what the platform font engine
          // resolves the everything-but-the-last-word part of the string to.
          var fullNameParts = familyName.Split(' ');
          // Only names of three or more words are split. For example, "Open Sans Light" tries
          // "Open Sans" and is accepted only if the requested name starts with the resolved name,
          // compared ordinally. A two-word name such as "Arial Bold" is never split.
          if (fullNameParts.Length > 2) {
            var probableBaseMatch = SfFontFamily.GetFamily(string.Join(" ", fullNameParts.Take(fullNameParts.Length - 1)));
            if (familyName.StartsWith(probableBaseMatch.Name, StringComparison.Ordinal)) {
              log.Debug($"Resolving requested family name '{familyName}' to '{probableBaseMatch.Name}'");
              fontFamily = probableBaseMatch;
            }
          }
        }
      }

      // Merge takes each value that is set in other and keeps this object's value only where other
      // leaves it null. For example, this {Arial, 12} merged with other {size 14} gives {Arial,
      // 14}. An empty family in other is not null, so it replaces this family.
      return SafeCreateCachedFont(fontFamily, size, fontStyle, unit);
    }

    /// <summary>
    /// Succeeds only when the platform resolves the mapped name exactly; otherwise it returns
    /// false, even though remappedFamily may then be non-null.
    /// </summary>
    private static bool TryRemapIncorrectlySerializedWindowsDefaultFontName(string familyName, out SfFontFamily remappedFamily) {
      var remappedFamilyName = familyName switch {
        "Sitka Text Small Semibold" => "Sitka Small Semibold",
        "Segoe UI Variable" => "Segoe UI Variable Display",
        "Segoe UI Variable Light" => "Segoe UI Variable Small Light",
        "Segoe UI Variable Semibold" => "Segoe UI Variable Small Semibold",
        "Segoe UI Variable Semilight" => "Segoe UI Variable Small Semilight",
        _ => null
      };

      if (remappedFamilyName == null) {
        remappedFamily = null;
        return false;
      }

      remappedFamily = SfFontFamily.GetFamily(remappedFamilyName);
      return remappedFamily.Name.EqualsOrdinal(remappedFamilyName);
    }

    /// <summary>
    /// Applies the css.
    /// </summary>
    /// <param name="cssMap">The css map.</param>
    public void ApplyToCssMap(IDictionary<string, string> cssMap) {
      // Overwrites keys this font produces and leaves all other keys in the map untouched,
      // including an existing text-decoration when neither decoration is true.
      foreach (var kvp in this.ToCss()) {
        cssMap[kvp.Key] = kvp.Value;
      }
    }

    public IEnumerable<KeyValuePair<string, string>> ToCss() {
      if (!string.IsNullOrEmpty(this.family)) {
        // Family is wrapped in single quotes; size is formatted invariantly, so 10.5 becomes
        // "10.5px".
        yield return new KeyValuePair<string, string>("font-family", Localization.FormatInvariant("'{0}'", this.family));
      }

      if (this.size != null) {
        yield return new KeyValuePair<string, string>("font-size", Localization.FormatInvariant("{0}px", this.size.Value));
      }

      if (this.bold != null) {
        yield return new KeyValuePair<string, string>("font-weight", this.bold.Value ? "bold" : "normal");
      }

      if (this.italic != null) {
        yield return new KeyValuePair<string, string>("font-style", this.italic.Value ? "italic" : "normal");
      }

      // Decorations are written only when true: false and null both emit nothing, whereas weight
      // and style write "normal" for false. When both are true the value is "underline
      // line-through".
      string textDecoration = null;
      if (this.underline != null && this.underline.Value) {
        textDecoration = "underline";
      }

      if (this.strikeout != null && this.strikeout.Value) {
        if (string.IsNullOrEmpty(textDecoration)) {
          textDecoration = "line-through";
        } else {
          textDecoration += " line-through";
        }
      }

      if (textDecoration != null) {
        yield return new KeyValuePair<string, string>("text-decoration", textDecoration);
      }
    }

    /// <summary>
    /// Determines whether the specified object is equal to this one.
    /// </summary>
    /// <param name="obj">The object to compare with this one.</param>
    /// <returns>True if the specified object is equal to this one, false otherwise.</returns>
    public override bool Equals(object obj) {
      return obj is FontInfo && this == (FontInfo)obj;
    }

    /// <summary>
    /// Returns the hash code of this object.
    /// </summary>
    /// <returns>A hash code for this object.</returns>
    public override int GetHashCode() {
      // Hashes the same fields that == compares. A null family adds nothing, and an unset nullable
      // contributes 0. Arithmetic overflow wraps silently in the default unchecked context.
      int hash = 23;

      if (family != null) {
        hash = hash * 37 + family.GetHashCodeOrdinal();
      }

      hash = hash * 37 + size.GetHashCode();
      hash = hash * 37 + bold.GetHashCode();
      hash = hash * 37 + italic.GetHashCode();
      hash = hash * 37 + underline.GetHashCode();
      hash = hash * 37 + strikeout.GetHashCode();

      return hash;
    }

    /// <summary>
    /// Merges this FontInfo object with another one. FontInfo properties set in this object take precedence
    /// over properties set in the other object.
    /// </summary>
    /// <param name="other">The other FontInfo object.</param>
    /// <returns>A new FontInfo object.</returns>
    public FontInfo Merge(FontInfo? other) {
      // A missing or all-unset other leaves this object unchanged.
      if (other == null) {
        return this;
      }

      var o = other.Value;

      if (o.IsNull) {
        return this;
      }

      return new FontInfo(family: o.Family ?? this.family,
        size: o.Size ?? this.size,
        bold: o.Bold ?? this.bold,
        italic: o.Italic ?? this.italic,
        strikeout: o.Strikeout ?? this.strikeout,
        underline: o.Underline ?? this.underline);
    }

    /// <summary>
    /// Sets the value of the bold attribute
    /// </summary>
    /// <param name="value">The value to set.</param>
    public FontInfo SetBold(bool? value) {
      return new FontInfo(Family, Size, value, Italic, Strikeout, Underline);
    }

    /// <summary>
    /// Sets the family attribute.
    /// </summary>
    /// <param name="value">The new font family.</param>
    public FontInfo SetFamily(string value) {
      return new FontInfo(value, Size, Bold, Italic, Strikeout, Underline);
    }

    /// <summary>
    /// Sets the value of the italic attribute.
    /// </summary>
    /// <param name="value">The value to set.</param>
    public FontInfo SetItalic(bool? value) {
      return new FontInfo(Family, Size, Bold, value, Strikeout, Underline);
    }

    /// <summary>
    /// Sets the value of the size attribute.
    /// </summary>
    /// <param name="value">The value to set.</param>
    public FontInfo SetSize(float? value) {
      return new FontInfo(Family, value, Bold, Italic, Strikeout, Underline);
    }

    /// <summary>
    /// Sets the value of the strikeout attribute.
    /// </summary>
    /// <param name="value">The value to set.</param>
    public FontInfo SetStrikeout(bool? value) {
      return new FontInfo(Family, Size, Bold, Italic, value, Underline);
    }

    /// <summary>
    /// Sets the value of the underline attribute.
    /// </summary>
    /// <param name="value">The value to set.</param>
    public FontInfo SetUnderline(bool? value) {
      return new FontInfo(Family, Size, Bold, Italic, Strikeout, value);
    }

    public IDictionary<string, string> ToCssMap() {
      var map = new Dictionary<string, string>();
      ApplyToCssMap(map);
      return map;
    }

    /// <summary>
    /// Converts this object to a JsonBundle.
    /// </summary>
    public JsonBundle ToCssBundle() {
      var bundle = new JsonBundle();
      foreach (var kvp in this.ToCss()) {
        bundle[kvp.Key] = kvp.Value;
      }

      return bundle;
    }

    /// <summary>
    /// Get an CSS string representation of the font
    /// </summary>
    public string ToCssString() {
      var sb = new StringBuilder();
      foreach (var kvp in this.ToCss()) {
        sb.Append(kvp.Key);
        sb.Append(':');
        sb.Append(kvp.Value);
        sb.Append(';');
      }

      return sb.ToString();
    }

    /// <summary>
    /// Get an ASS string representation of the font. 
    /// This converts the CSS definitions to ASS definitions.
    /// </summary>
    public string ToAssString() {
      // Each entry is tab-indented and ends with CRLF.
      var sb = new StringBuilder();
      foreach (var kvp in this.ToAss()) {
        sb.Append('\t');
        sb.Append(kvp.Item1);
        sb.Append(':');
        sb.Append(kvp.Item2);
        sb.Append(';');
        sb.Append("\r\n");
      }

      return sb.ToString();
    }

    /// <summary>
    /// Unset flags count as false, so an all-null font is Regular.
    /// </summary>
    internal SfFontStyle GetFontStyle() {
      var fontStyle = SfFontStyle.Regular;
      if (bold ?? false) {
        fontStyle |= SfFontStyle.Bold;
      }

      if (italic ?? false) {
        fontStyle |= SfFontStyle.Italic;
      }

      if (strikeout ?? false) {
        fontStyle |= SfFontStyle.Strikeout;
      }

      if (underline ?? false) {
        fontStyle |= SfFontStyle.Underline;
      }

      return fontStyle;
    }

    /// <summary>
    /// Convert the value to a font instance.
    /// </summary>
    /// <returns>An font instance. Either the requested style or a supported style or Roboto (※) or bust.</returns>
    public SfFont ToCachedFont() {
      // Missing values default to Roboto and 11. Because the unit is Pixel, the default size means
      // 11 px.
      return SafeCreateCachedFont(
        familyName: this.family ?? "Roboto",
        size: this.size ?? DefaultDocumentFontSize,
        fontStyle: this.GetFontStyle(),
        unit: SfGraphicsUnit.Pixel);
    }

    /// <summary>
    /// Returns a string representation of this object.
    /// </summary>
    public override string ToString() {
      return string.Format("Family: {0}, Size {1}, Bold {2}, Italic {3}, Underline {4}, Strikeout {5}", this.family, this.size, this.bold, this.italic, this.underline, this.strikeout);
    }

    #region IEquatable<FontInfo> Members

    /// <summary>
    /// Determines whether the specified object is equal to this one.
    /// </summary>
    /// <param name="other">The object to compare with this one.</param>
    /// <returns>True if the specified object is equal to this one, false otherwise.</returns>
    public bool Equals(FontInfo other) {
      return this == other;
    }

    #endregion IEquatable<FontInfo> Members

    #region ISerializable Members

    /// <summary>
    /// Populates the specified SerializationInfo with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The SerializationInfo to populate with data.</param>
    /// <param name="context">The destination (see StreamingContext) for this serialization.</param>
    public void GetObjectData(SerializationInfo info, StreamingContext context) {
      // Only set values are written; an empty but non-null family is still written.
      if (this.family != null) {
        info.AddValue("Family", this.family);
      }

      SerializeNullable(info, "Size", this.size);
      SerializeNullable(info, "Italic", this.italic);
      SerializeNullable(info, "Bold", this.bold);
      SerializeNullable(info, "Underline", this.underline);
      SerializeNullable(info, "Strikeout", this.strikeout);
    }

    #endregion ISerializable Members

    public FontMetadata ToMetadata() {
      var style = FontStyleFlags.Regular;
      if (this.bold == true) {
        style |= FontStyleFlags.Bold;
      }

      if (this.italic == true) {
        style |= FontStyleFlags.Italic;
      }

      if (this.underline == true) {
        style |= FontStyleFlags.Underline;
      }

      if (this.strikeout == true) {
        style |= FontStyleFlags.Strikeout;
      }

      // Uses the same defaults as ToCachedFont, with the size in pixels.
      return new FontMetadata(this.family ?? "Roboto", this.size ?? DefaultDocumentFontSize, style, FontUnit.Pixel);
    }

    [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates", Justification = "Only allowed cast")]
    public static implicit operator FontQuery?(FontInfo fontInfo) {
      // No query can be built without a size; the family may still be null.
      if (!fontInfo.size.HasValue) {
        return null;
      }

      return new FontQuery(
        fontInfo.Family,
        PixelsToPoints(fontInfo.size.Value),
        fontInfo.GetFontStyle(),
        SfGraphicsUnit.Point);
    }

    /// <summary>
    /// For example, 16 px gives 12 pt.
    /// </summary>
    internal static float PixelsToPoints(float pixels) {
      // https://developer.mozilla.org/en-US/docs/Web/CSS/length
      return pixels * (72.0f / 96.0f);
    }

    internal static float PointsToPixels(float points) {
      // https://developer.mozilla.org/en-US/docs/Web/CSS/length
      return points * (96.0f / 72.0f);
    }

    private static void SerializeNullable<T>(SerializationInfo info, string name, T? value) where T : struct {
      if (value != null) {
        info.AddValue(name, value.Value);
      }
    }

    /// <summary>
    /// Units not listed pass through unchanged. For example, 12 pt gives 16 px, 1 inch gives 96 px,
    /// and 10 mm gives 10 × 96 / 25.4 ≈ 37.8 px.
    /// </summary>
    private static float ToPixels(float value, SfGraphicsUnit unit) {
      switch (unit) {
        default:
          return value;

        case SfGraphicsUnit.Display:
        case SfGraphicsUnit.Pixel:
          return value;

        case SfGraphicsUnit.Point:
          return PointsToPixels(value);

        case SfGraphicsUnit.Inch:
          return value * Dpi;

        case SfGraphicsUnit.Millimeter:
          return value * Dpi / 25.4f;
      }
    }

    private static int ToRoundedPixels(float value, SfGraphicsUnit unit) {
      return (int)Math.Round(ToPixels(value, unit));
    }

    /// <summary>
    /// Only family, size, weight and style are written; underline and strikeout have no output
    /// here. Size has no unit, and the family is double-quoted.
    /// </summary>
    private IEnumerable<Tuple<string, string>> ToAss() {
      if (!string.IsNullOrEmpty(this.family)) {
        yield return new Tuple<string, string>("font-family", Localization.FormatInvariant("\"{0}\"", this.family));
      }

      if (this.size != null) {
        yield return new Tuple<string, string>("font-size", Localization.FormatInvariant("{0}", this.size.Value));
      }

      if (this.bold != null) {
        yield return new Tuple<string, string>("font-weight", this.bold.Value ? "Bold" : "Normal");
      }

      if (this.italic != null) {
        yield return new Tuple<string, string>("font-style", this.italic.Value ? "Italic" : "Normal");
      }
    }
  }
}
