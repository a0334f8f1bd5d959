using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// Represents an opaque ARGB color.
	/// </summary>
	[Serializable]
	[PersistenceVersion(17, 0)]
	[ApiVersion("7.5.0")]
	[ImmutableObject(true)]
	[JsonObject]
	public struct ColorInfo : ISerializable, IEquatable<ColorInfo>
	{
		/// <summary>
		/// The layout is 0xAARRGGBB. A default-initialised instance has argb 0, which makes it
		/// equal to Transparent.
		/// </summary>
		readonly int argb;

		internal static readonly ColorInfo Black = new ColorInfo(0, 0, 0);
		internal static readonly ColorInfo Blue = new ColorInfo(0, 0, 255);
		internal static readonly ColorInfo Green = new ColorInfo(0, 128, 0);
		/// <summary>
		/// The byte overload is used here because the three-int constructor always produces alpha
		/// 255.
		/// </summary>
		[ApiVersion("7.5.0")]
		public static readonly ColorInfo Transparent = new ColorInfo((byte)0, (byte)0, (byte)0, (byte)0);
		internal static readonly ColorInfo Red = new ColorInfo(255, 0, 0);
		/// <summary>
		/// This differs from TransparencyKey by one in red and blue, so it never compares equal to
		/// it.
		/// </summary>
		internal static readonly ColorInfo NotQuiteTransparencyKey = new ColorInfo(0xFE, 0, 0xFE);
		internal static readonly ColorInfo TransparencyKey = new ColorInfo(0xFF, 0, 0xFF);
		internal static readonly ColorInfo White = new ColorInfo(255, 255, 255);

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorInfo"/> struct for a color with the specified redness, greenness and blueness,
		/// and alpha channel values (alpha 1).
		/// Min values are zero, while the max values are 255.
		/// </summary>
		[ApiVersion("7.5.0")]
		public ColorInfo(int r, int g, int b) : this(ClampToByte(r), ClampToByte(g), ClampToByte(b), 1.0f) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorInfo"/> struct for a color with the specified redness, greenness and blueness, 
		/// and alpha channel values.
		/// Min values are zero, while the max values are 255.
		/// </summary>
		[ApiVersion("7.5.0")]
		public ColorInfo(int r, int g, int b, float a) : this(ClampToByte(r), ClampToByte(g), ClampToByte(b), a) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorInfo"/> struct for a color with the specified redness, greenness and blueness, 
		/// and alpha channel values.
		/// Min values are zero, while the max values are 255.
		/// </summary>
		[ApiVersion("7.5.0")]
		public ColorInfo(byte r, byte g, byte b, float a) : this(r, g, b, UnitRangeToByte(ClampToUnitRange(a))) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorInfo"/> struct for a color with the specified redness, greenness and blueness, 
		/// and alpha channel values.
		/// Min values are zero, while the max values are 255.
		/// </summary>
		[ApiVersion("7.5.0")]
		public ColorInfo(byte r, byte g, byte b, byte a)
			: this()
		{
			// The bytes are promoted to int before shifting, so an alpha of 128 or more sets the
			// sign bit and opaque colours have a negative argb. The getters mask with 0xFF, so
			// they still read each channel back correctly.
			this.argb = (a << 24) | (r << 16) | (g << 8) | b;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorInfo"/> struct for a color based on a given value, in ARGB format.
		/// Min values are zero, while the max values are 255.
		/// </summary>
		[ApiVersion("7.5.0")]
		public ColorInfo(int argb)
			: this()
		{
			this.argb = argb;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorInfo"/> struct from an existing color, using a new alpha channel value.
		/// Min values are zero, while the max values are 255.
		/// </summary>
		[ApiVersion("7.5.0")]
		public ColorInfo(ColorInfo source, float a) : this(source.R, source.G, source.B, a) { }

		/// <summary>
		/// Gets the alpha component value for this color, between 0 (transparent) and 255 (opaque).
		/// </summary>
		[ApiVersion("7.5.0")]
		public byte A => (byte)((argb >> 24) & 0xFF);

		/// <summary>
		/// Gets the blue component value for this color.
		/// </summary>
		[ApiVersion("7.5.0")]
		public byte B => (byte)(argb & 0xFF);

		/// <summary>
		/// Gets the green component value for this color.
		/// </summary>
		[ApiVersion("7.5.0")]
		public byte G => (byte)((argb >> 8) & 0xFF);

		internal float Brightness
		{
			get
			{
				// The colour is treated as if drawn over white: A/255 weights the RGB brightness
				// against 1. Black at A=128 gives 1 - 0.502 * 1, about 0.498, and any colour with
				// alpha 0 gives 1.
				var rgbBrightness = BrightnessWithoutAlpha;
				if (IsOpaque)
				{
					return rgbBrightness;
				}

				var transparency = A / 255.0f;
				var difference = 1.0f - rgbBrightness;

				return 1.0f - transparency * difference;
			}
		}

		internal float BrightnessWithoutAlpha
		{
			get
			{
				// These are luma weights applied to gamma-encoded values, unlike
				// RelativeLuminance, which linearises first. Pure red gives 0.299.
				const float rScale = 0.299f;
				const float gScale = 0.587f;
				const float bScale = 0.114f;

				return (rScale * R + gScale * G + bScale * B) / 255f;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the color is opaque.
		/// </summary>
		[ApiVersion("7.5.0")]
		public bool IsOpaque => A == 255;

		/// <summary>
		/// Gets a value indicating whether the color is transparent, i.e. completely invisible.
		/// </summary>
		[ApiVersion("7.5.0")]
		public bool IsTransparent => A == 0;

		/// <summary>
		/// Gets the red component value for this color.
		/// </summary>
		[ApiVersion("7.5.0")]
		public byte R => (byte)((argb >> 16) & 0xFF);

		/// <summary>
		/// Checks for equality between two colors.
		/// </summary>
		[ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.Unsupported, "V8 does not support operator overriding", false, null, ActionModsApiAttribute.TransactionMode.Any, null, false, null)]
		[ApiVersion("7.5.0")]
		public static bool operator ==(ColorInfo c1, ColorInfo c2)
		{
			// The comparison includes alpha, so two fully transparent colours with different RGB
			// values are not equal.
			return c1.argb == c2.argb; // compare as ints
		}

		/// <summary>
		/// Checks for inequality between two colors.
		/// </summary>
		[ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.Unsupported, "V8 does not support operator overriding", false, null, ActionModsApiAttribute.TransactionMode.Any, null, false, null)]
		[ApiVersion("7.5.0")]
		public static bool operator !=(ColorInfo c1, ColorInfo c2)
		{
			return !(c1 == c2);
		}

		/// <summary>
		/// Checks if this instance of ColorInfo is equal to another object.
		/// </summary>
		[ApiVersion("7.5.0")]
		public override bool Equals(object obj)
		{
			return obj is ColorInfo && this == (ColorInfo)obj;
		}

		/// <summary>
		/// Checks if this instance of ColorInfo is equal to another instance of ColorInfo.
		/// </summary>
		[ApiVersion("7.5.0")]
		public bool Equals(ColorInfo other)
		{
			return this == other;
		}

		/// <summary>
		/// Gets a hash code for this color.
		/// </summary>
		[ApiVersion("7.5.0")]
		public override int GetHashCode()
		{
			// The hash comes from the same int that == compares, which keeps equality and hashing
			// consistent.
			return argb.GetHashCode();
		}

		/// <summary>
		/// Gets the ARGB value for this color.
		/// </summary>
		[ApiVersion("7.5.0")]
		public int ToArgb()
		{
			return argb;
		}

		/// <summary>
		/// Gets the string representation of this color.
		/// </summary>
		[ApiVersion("7.5.0")]
		public override string ToString()
		{
			// Alpha here stays on the 0-255 scale, unlike the 0-1 scale that ToCssRgba writes and
			// FromCssColor reads.
			return Localization.FormatInvariant("rgba({0}, {1}, {2}, {3})", R, G, B, A);
		}

		#region ISerializable Members

		[ApiVersion("7.5.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The "argb" key must match the one read in the deserialisation constructor below.
			info.AddValue("argb", argb);
		}

		ColorInfo(SerializationInfo info, StreamingContext context)
		{
			this.argb = info.GetInt32("argb");
		}

		#endregion ISerializable Members

		internal static ColorInfo FromColor(Color color)
		{
			return new ColorInfo(color.ToArgb());
		}

		internal static ColorInfo FromCssColor(string color)
		{
			// Null or empty input returns Transparent instead of throwing.
			if (string.IsNullOrEmpty(color))
			{
				return Transparent;
			}

			// Trimming and lowercasing let " RGB(...)" match and let names match the lowercase
			// KnownColors keys.
			var normalizedColor = color.Trim().ToLowerInvariant();

			// Splitting on '(', ')' and ',' puts the function name first and leaves an empty entry
			// after ')', so "rgb(1,2,3)" gives five entries and "rgba(1,2,3,0.5)" gives six. The
			// count checks below rely on this.
			if (normalizedColor.StartsWithOrdinal("rgb") || normalizedColor.StartsWithOrdinal("hsl"))
			{
				// The color format is a function call, e.g. rgb(R,G,B) or hsl(H,S,L)
				var args = normalizedColor.Split('(', ')', ',').ToList();
				// This catches text such as "rgb" with no parenthesis, which splits into a single
				// entry.
				if (args.Count <= 1)
				{
					throw ExceptionHelper.Argument("Bad color expression: {0}", color);
				}

				var functionName = args[0];

				int r, g, b;
				float x;

				// The int parse allows surrounding spaces, so "rgb(1, 2, 3)" is accepted.
				// Components outside 0-255 are clamped, not rejected, so "rgb(300,-5,0)" gives
				// (255,0,0).
				if (functionName.EqualsOrdinal("rgb") && args.Count == 5 && int.TryParse(args[1], out r) && int.TryParse(args[2], out g) && int.TryParse(args[3], out b))
				{
					return new ColorInfo(r, g, b);
				}
				else if (functionName.EqualsOrdinal("rgba") && args.Count == 6 && int.TryParse(args[1], out r) && int.TryParse(args[2], out g) && int.TryParse(args[3], out b) && float.TryParse(args[4], NumberStyles.Any, CultureInfo.InvariantCulture, out x))
				{
					return new ColorInfo(r, g, b, x);
				}
				else
				{
					throw ExceptionHelper.Argument("Bad color expression: {0}", color);
				}
			}
			else
			{
				// The color format is an HTML/CSS color keyword or a color "number" like #FF0A00 or #F0A
				ColorInfo knownColor;
				// The table is checked first so that "transparent" gets alpha 0.
				if (KnownColors.TryGetValue(normalizedColor, out knownColor))
				{
					return knownColor;
				}
				else
				{
					try
					{
						// FromHtml handles "#RRGGBB" and "#RGB". Any exception it throws is
						// replaced by the argument error below, which carries the caller's
						// original text.
						return FromColor(ColorTranslator.FromHtml(normalizedColor));
					}
					catch (Exception) { } //NOSONAR
				}

				throw ExceptionHelper.Argument("Bad color expression: {0}", color);
			}
		}

		internal static ColorInfo FromHsl(float h, float s, float l)
		{
			return ColorConverter.HslToRgb(h, s, l);
		}

		internal static ColorInfo FromHsla(float h, float s, float l, float a)
		{
			return ColorConverter.HslToRgb(h, s, l, a);
		}

		internal static ColorInfo GetBestReadabilityColor(ColorInfo backgroundColor, ColorInfo color1, ColorInfo color2)
		{
			var contrast1 = color1.ContrastTo(backgroundColor);
			var contrast2 = color2.ContrastTo(backgroundColor);

			// On a tie, color2 is returned.
			return contrast1 > contrast2
			   ? color1
			   : color2;
		}

		internal static Color GetColor(DocumentNode node, StyledPropertyName<ColorInfo> propertyName)
		{
			var propertyValue = node.GetNullableProperty(propertyName);

			// A property that is not set falls back to the property's default value.
			return (propertyValue ?? propertyName.DefaultValue).ToColor();
		}

		internal static ColorInfo Gray(byte value) => new ColorInfo(value, value, value);
		/// <summary>
		/// This overload clamps, so Gray(300) gives white.
		/// </summary>
		internal static ColorInfo Gray(int level) => new ColorInfo(level, level, level);

		/// <summary>
		/// Calculates the color that is a linear interpolation between the two colors.
		/// Eg. t=0 gives c1, t=1 gives c2, t=0.5 gives the color in the middle.
		/// </summary>
		internal static ColorInfo Interpolate(ColorInfo c1, ColorInfo c2, double t)
		{
			// The value of t is not clamped, so values outside 0-1 extrapolate. The int
			// constructor then clamps each channel to 0-255, and the float constructor clamps
			// alpha.
			var s = 1.0 - t;
			// The toggle is read on every call. In both branches alpha is blended linearly and
			// never gamma-corrected. For black to white at t=0.5, the plain blend gives 128, while
			// the linear-space blend gives LinearToSrgb(0.5) of about 0.7354, which becomes 188.
			if (FeatureToggles.GammaCorrectColorInterpolation)
			{
				// Transform the colors in to linear space before calculating the gradient, then transorm back to SRGB.
				// See https://en.wikipedia.org/wiki/SRGB
				var linearC1R = SrgBtoLinear(c1.R / 255.0);
				var linearC1G = SrgBtoLinear(c1.G / 255.0);
				var linearC1B = SrgBtoLinear(c1.B / 255.0);
				var linearC2R = SrgBtoLinear(c2.R / 255.0);
				var linearC2G = SrgBtoLinear(c2.G / 255.0);
				var linearC2B = SrgBtoLinear(c2.B / 255.0);
				var a = (int) (c1.A * s + c2.A * t + 0.5);
				var linearR = linearC1R * s + linearC2R * t;
				var linearG = linearC1G * s + linearC2G * t;
				var linearB = linearC1B * s + linearC2B * t;

				// Transform to sRGB
				var r = (int) (LinearToSrgb(linearR) * 255.0 + 0.5);
				var g = (int) (LinearToSrgb(linearG) * 255.0 + 0.5);
				var b = (int) (LinearToSrgb(linearB) * 255.0 + 0.5);

				return new ColorInfo(r, g, b, a / 255f);
			}
			else
			{
				// Naive interpolation
				var a = (int) (c1.A * s + c2.A * t + 0.5);
				var r = (int) (c1.R * s + c2.R * t + 0.5);
				var g = (int) (c1.G * s + c2.G * t + 0.5);
				var b = (int) (c1.B * s + c2.B * t + 0.5);

				return new ColorInfo(r, g, b, a / 255f);
			}
		}

		/// <summary>
		/// Calculates the color that is a linear interpolation between the two colors.
		/// Does only interpolate the color and used the alpha from the first color.
		/// Eg. t=0 gives c1, t=1 gives c2, t=0.5 gives the color in the middle.
		/// </summary>
		internal static ColorInfo InterpolateColorOnlyAndTakeAlphaFromFirstColor(ColorInfo c1, ColorInfo c2, double t)
		{
			var s = 1.0 - t;
			// Alpha is always taken from c1, whatever t is.
			var a = c1.A;
			int r;
			int g;
			int b;
			if (FeatureToggles.GammaCorrectColorInterpolation)
			{
				// Transform the colors in to linear space before calculating the gradient, then transorm back to SRGB.
				// See https://en.wikipedia.org/wiki/SRGB
				var linearC1R = SrgBtoLinear(c1.R / 255.0);
				var linearC1G = SrgBtoLinear(c1.G / 255.0);
				var linearC1B = SrgBtoLinear(c1.B / 255.0);
				var linearC2R = SrgBtoLinear(c2.R / 255.0);
				var linearC2G = SrgBtoLinear(c2.G / 255.0);
				var linearC2B = SrgBtoLinear(c2.B / 255.0);
				var linearR = linearC1R * s + linearC2R * t;
				var linearG = linearC1G * s + linearC2G * t;
				var linearB = linearC1B * s + linearC2B * t;

				// Transform to sRGB
				r = (int) (LinearToSrgb(linearR) * 255.0 + 0.5);
				g = (int) (LinearToSrgb(linearG) * 255.0 + 0.5);
				b = (int) (LinearToSrgb(linearB) * 255.0 + 0.5);
			}
			else
			{
				// Naive interpolation
				r = (int) (c1.R * s + c2.R * t + 0.5);
				g = (int) (c1.G * s + c2.G * t + 0.5);
				b = (int) (c1.B * s + c2.B * t + 0.5);
			}

			return new ColorInfo(r, g, b, a / 255f);
		}

		internal static double TransparencyFromAlpha(byte alpha)
		{
			// Alpha 255 gives 0 and alpha 0 gives 1.
			return (255 - alpha) / 255f;
		}

		internal static byte TransparencyToAlpha(double transparency)
		{
			// Values outside 0-1 throw here. For example, 0.25 becomes round(0.75 * 255) = 191.
			Robustness.ValidateArgumentRange("transparency", 0, 1, transparency);
			return UnitRangeToByte((float)(1 - transparency));
		}

		internal static bool UseDarkTextColor(ColorInfo color, ColorInfo lightTextColor, ColorInfo darkTextColor)
		{
			// Because ties go to the second argument, equal contrast selects the dark text colour.
			return ColorInfo.GetBestReadabilityColor(color, lightTextColor, darkTextColor) == darkTextColor;
		}

		/// <summary>
		/// Calculate releative luminance as defined by https://www.w3.org/TR/WCAG20/#relativeluminancedef
		/// Luminance is between 0 (darkest black) and 1 (lightest white).
		/// </summary>
		internal double RelativeLuminance()
		{
			// Alpha is ignored. White gives 1 and black gives 0.
			var rSrg = SrgBtoLinear(R / 255f);
			var gSrg = SrgBtoLinear(G / 255f);
			var bSrg = SrgBtoLinear(B / 255f);

			// Factors taken from https://www.w3.org/TR/WCAG20/#relativeluminancedef
			return 0.2126 * rSrg + 0.7152 * gSrg + 0.0722 * bSrg;
		}

		/// <summary>
		/// Calculate contrast ratio as defined by https://www.w3.org/TR/WCAG20/#contrast-ratiodef
		/// Formula: (L1 + 0.05) / (L2 + 0.05) where L1 is relative luminance for the lighter of the colors, L2 is the relative luminance for the darker of the colors.
		/// Ratio is between 1 (no contrast) and 21 (high contrast).
		/// </summary>
		internal double ContrastTo(ColorInfo color)
		{
			// The result is symmetric in the two colours. White against black gives 1.05 / 0.05 =
			// 21.
			var backgroundLuminance = RelativeLuminance();
			var textLuminance = color.RelativeLuminance();

			return backgroundLuminance > textLuminance
					? (backgroundLuminance + 0.05) / (textLuminance + 0.05)
					: (textLuminance + 0.05) / (backgroundLuminance + 0.05);
		}

		/// <summary>
		/// Transforms a SRGB color component value in to linear
		/// </summary>
		/// <param name="srgbValue">SRGB value, range must be 0-1</param>
		/// <returns>Linear value, range 0-1.</returns>
		internal static double SrgBtoLinear(double srgbValue)
		{
			// The two pieces meet at 0.04045. An input of 0 gives 0.
			if (srgbValue > 0.04045)
			{
				return Math.Pow((srgbValue + 0.055) / 1.055, 2.4);
			}
			else
			{
				return srgbValue / 12.92;
			}
		}

		/// <summary>
		/// Transforms a linear color component value in to SRGB.
		/// </summary>
		/// <param name="linear">Linear component value, range must be 0-1</param>
		/// <returns>SRGB value in same unit range</returns>
		internal static double LinearToSrgb(double linear)
		{
			// This is the inverse of SrgBtoLinear. Its threshold is 0.04045 / 12.92.
			if (linear > 0.0031308)
			{
				return 1.055 * Math.Pow(linear, (1.0 / 2.4)) - 0.055;
			}
			else
			{
				return 12.92 * linear;
			}
		}

		internal double DistanceTo(ColorInfo otherColor)
		{
			var diffR = Math.Abs(otherColor.R - R);
			var diffG = Math.Abs(otherColor.G - G);
			var diffB = Math.Abs(otherColor.B - B);
			
			// This is the mean absolute channel difference scaled to 0-1, with alpha ignored. Red
			// against black gives 255 / 3 / 255, about 0.333.
			return (diffR + diffG + diffB) / 3d / 255d;
		}

		internal ColorInfo MakeLightColor(float level)
		{
			float h, s, l;

			ColorConverter.RgbToHsl(this, out h, out s, out l);

			// Lightness is capped at 0.9, so the result never becomes white, and a level below 1
			// darkens the colour. HslToRgb's default alpha makes the result opaque. At l=0.5, a
			// level of 1.5 gives 0.75, while a level of 2 is capped at 0.9.
			l = Math.Min(l * level, 0.9f);

			return ColorConverter.HslToRgb(h, s, l);
		}

		internal ColorInfo MultiplyRgb(float factor)
		{
			// Each channel is rounded and clamped, so 200 * 2 gives 255. Alpha is kept as it is.
			return new ColorInfo(
				ClampToByte(R * factor),
				ClampToByte(G * factor),
				ClampToByte(B * factor),
				A);
		}

		internal ColorInfo MultiplyTransparency(double transparency)
		{
			// A transparency of 0 keeps alpha and 1 makes it 0. With A=255 and a transparency of
			// 0.4, the new alpha is 153.
			var newA = (A / 255.0f) * (1.0f - (float)transparency);
			return new ColorInfo(R, G, B, newA);
		}

		internal Color ToColor()
		{
			return Color.FromArgb(argb);
		}

		internal string ToCssColor()
		{
			// Only argb exactly 0 gives "transparent". Other colours with alpha 0 fall through to
			// the rgba form.
			if (argb == 0)
			{
				return "transparent";
			}
			// A colour from Color.FromArgb carries no name, so ToHtml gives the "#RRGGBB" form.
			return IsOpaque ? ColorTranslator.ToHtml(ToColor()) : ToCssRgba();
		}

		internal string ToCssRgb()
		{
			return string.Format(CultureInfo.InvariantCulture, "rgb({0},{1},{2})", R, G, B);
		}

		internal string ToCssRgba()
		{
			// The invariant culture keeps the decimal separator a point, because a comma would be
			// read as another argument when the text is split by FromCssColor. Alpha is written on
			// the 0-1 scale, so A=128 gives about 0.502.
			return string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3})", R, G, B, A / 255.0f);
		}

		internal JsonBundle ToBundle()
		{
			return new JsonBundle()
				.Add("A", (int)A)
				.Add("R", (int)R)
				.Add("G", (int)G)
				.Add("B", (int)B);
		}

		static byte ClampToByte(int value)
		{
			if (value < 0)
			{
				return 0;
			}
			if (value > 255)
			{
				return 255;
			}
			return (byte)value;
		}

		static byte ClampToByte(float value)
		{
			if (value < 0)
			{
				return 0;
			}
			if (value > 255)
			{
				return 255;
			}
			// Math.Round rounds halves to even, so 2.5 becomes 2.
			return (byte)Math.Round(value);
		}

		static float ClampToUnitRange(float value)
		{
			if (value < 0)
			{
				return 0;
			}
			if (value > 1)
			{
				return 1;
			}
			return value;
		}

		static byte UnitRangeToByte(float value)
		{
			// The input is expected in 0-1, and callers clamp it first. A value of 0.5 gives
			// round(127.5) = 128.
			return (byte)Math.Round(value * 255);
		}

		/// <summary>
		/// Keys must be lowercase because lookups use lowercased input. A duplicate key would throw
		/// while the type initialises.
		/// </summary>
		internal static readonly IReadOnlyDictionary<string, ColorInfo> KnownColors = new ImmutableDictionary<string, ColorInfo>(new Dictionary<string, ColorInfo>
		{
			{ "transparent", new ColorInfo((byte)0, (byte)0, (byte)0, (byte)0) }, // This is not quite right, but almost.
			{ "aliceblue", new ColorInfo(240, 248, 255) },
			{ "antiquewhite", new ColorInfo(250, 235, 215) },
			{ "aqua", new ColorInfo(0, 255, 255) },
			{ "aquamarine", new ColorInfo(127, 255, 212) },
			{ "azure", new ColorInfo(240, 255, 255) },
			{ "beige", new ColorInfo(245, 245, 220) },
			{ "bisque", new ColorInfo(255, 228, 196) },
			{ "black", new ColorInfo(0, 0, 0) },
			{ "blanchedalmond", new ColorInfo(255, 235, 205) },
			{ "blue", new ColorInfo(0, 0, 255) },
			{ "blueviolet", new ColorInfo(138, 43, 226) },
			{ "brown", new ColorInfo(165, 42, 42) },
			{ "burlywood", new ColorInfo(222, 184, 135) },
			{ "cadetblue", new ColorInfo(95, 158, 160) },
			{ "chartreuse", new ColorInfo(127, 255, 0) },
			{ "chocolate", new ColorInfo(210, 105, 30) },
			{ "coral", new ColorInfo(255, 127, 80) },
			{ "cornflowerblue", new ColorInfo(100, 149, 237) },
			{ "cornsilk", new ColorInfo(255, 248, 220) },
			{ "crimson", new ColorInfo(220, 20, 60) },
			{ "cyan", new ColorInfo(0, 255, 255) },
			{ "darkblue", new ColorInfo(0, 0, 139) },
			{ "darkcyan", new ColorInfo(0, 139, 139) },
			{ "darkgoldenrod", new ColorInfo(184, 134, 11) },
			{ "darkgray", new ColorInfo(169, 169, 169) },
			{ "darkgreen", new ColorInfo(0, 100, 0) },
			{ "darkgrey", new ColorInfo(169, 169, 169) },
			{ "darkkhaki", new ColorInfo(189, 183, 107) },
			{ "darkmagenta", new ColorInfo(139, 0, 139) },
			{ "darkolivegreen", new ColorInfo(85, 107, 47) },
			{ "darkorange", new ColorInfo(255, 140, 0) },
			{ "darkorchid", new ColorInfo(153, 50, 204) },
			{ "darkred", new ColorInfo(139, 0, 0) },
			{ "darksalmon", new ColorInfo(233, 150, 122) },
			{ "darkseagreen", new ColorInfo(143, 188, 143) },
			{ "darkslateblue", new ColorInfo(72, 61, 139) },
			{ "darkslategray", new ColorInfo(47, 79, 79) },
			{ "darkslategrey", new ColorInfo(47, 79, 79) },
			{ "darkturquoise", new ColorInfo(0, 206, 209) },
			{ "darkviolet", new ColorInfo(148, 0, 211) },
			{ "deeppink", new ColorInfo(255, 20, 147) },
			{ "deepskyblue", new ColorInfo(0, 191, 255) },
			{ "dimgray", new ColorInfo(105, 105, 105) },
			{ "dimgrey", new ColorInfo(105, 105, 105) },
			{ "dodgerblue", new ColorInfo(30, 144, 255) },
			{ "firebrick", new ColorInfo(178, 34, 34) },
			{ "floralwhite", new ColorInfo(255, 250, 240) },
			{ "forestgreen", new ColorInfo(34, 139, 34) },
			{ "fuchsia", new ColorInfo(255, 0, 255) },
			{ "gainsboro", new ColorInfo(220, 220, 220) },
			{ "ghostwhite", new ColorInfo(248, 248, 255) },
			{ "gold", new ColorInfo(255, 215, 0) },
			{ "goldenrod", new ColorInfo(218, 165, 32) },
			{ "gray", new ColorInfo(128, 128, 128) },
			{ "green", new ColorInfo(0, 128, 0) },
			{ "greenyellow", new ColorInfo(173, 255, 47) },
			{ "grey", new ColorInfo(128, 128, 128) },
			{ "honeydew", new ColorInfo(240, 255, 240) },
			{ "hotpink", new ColorInfo(255, 105, 180) },
			{ "indianred", new ColorInfo(205, 92, 92) },
			{ "indigo", new ColorInfo(75, 0, 130) },
			{ "ivory", new ColorInfo(255, 255, 240) },
			{ "khaki", new ColorInfo(240, 230, 140) },
			{ "lavender", new ColorInfo(230, 230, 250) },
			{ "lavenderblush", new ColorInfo(255, 240, 245) },
			{ "lawngreen", new ColorInfo(124, 252, 0) },
			{ "lemonchiffon", new ColorInfo(255, 250, 205) },
			{ "lightblue", new ColorInfo(173, 216, 230) },
			{ "lightcoral", new ColorInfo(240, 128, 128) },
			{ "lightcyan", new ColorInfo(224, 255, 255) },
			{ "lightgoldenrodyellow", new ColorInfo(250, 250, 210) },
			{ "lightgray", new ColorInfo(211, 211, 211) },
			{ "lightgreen", new ColorInfo(144, 238, 144) },
			{ "lightgrey", new ColorInfo(211, 211, 211) },
			{ "lightpink", new ColorInfo(255, 182, 193) },
			{ "lightsalmon", new ColorInfo(255, 160, 122) },
			{ "lightseagreen", new ColorInfo(32, 178, 170) },
			{ "lightskyblue", new ColorInfo(135, 206, 250) },
			{ "lightslategray", new ColorInfo(119, 136, 153) },
			{ "lightslategrey", new ColorInfo(119, 136, 153) },
			{ "lightsteelblue", new ColorInfo(176, 196, 222) },
			{ "lightyellow", new ColorInfo(255, 255, 224) },
			{ "lime", new ColorInfo(0, 255, 0) },
			{ "limegreen", new ColorInfo(50, 205, 50) },
			{ "linen", new ColorInfo(250, 240, 230) },
			{ "magenta", new ColorInfo(255, 0, 255) },
			{ "maroon", new ColorInfo(128, 0, 0) },
			{ "mediumaquamarine", new ColorInfo(102, 205, 170) },
			{ "mediumblue", new ColorInfo(0, 0, 205) },
			{ "mediumorchid", new ColorInfo(186, 85, 211) },
			{ "mediumpurple", new ColorInfo(147, 112, 219) },
			{ "mediumseagreen", new ColorInfo(60, 179, 113) },
			{ "mediumslateblue", new ColorInfo(123, 104, 238) },
			{ "mediumspringgreen", new ColorInfo(0, 250, 154) },
			{ "mediumturquoise", new ColorInfo(72, 209, 204) },
			{ "mediumvioletred", new ColorInfo(199, 21, 133) },
			{ "midnightblue", new ColorInfo(25, 25, 112) },
			{ "mintcream", new ColorInfo(245, 255, 250) },
			{ "mistyrose", new ColorInfo(255, 228, 225) },
			{ "moccasin", new ColorInfo(255, 228, 181) },
			{ "navajowhite", new ColorInfo(255, 222, 173) },
			{ "navy", new ColorInfo(0, 0, 128) },
			{ "oldlace", new ColorInfo(253, 245, 230) },
			{ "olive", new ColorInfo(128, 128, 0) },
			{ "olivedrab", new ColorInfo(107, 142, 35) },
			{ "orange", new ColorInfo(255, 165, 0) },
			{ "orangered", new ColorInfo(255, 69, 0) },
			{ "orchid", new ColorInfo(218, 112, 214) },
			{ "palegoldenrod", new ColorInfo(238, 232, 170) },
			{ "palegreen", new ColorInfo(152, 251, 152) },
			{ "paleturquoise", new ColorInfo(175, 238, 238) },
			{ "palevioletred", new ColorInfo(219, 112, 147) },
			{ "papayawhip", new ColorInfo(255, 239, 213) },
			{ "peachpuff", new ColorInfo(255, 218, 185) },
			{ "peru", new ColorInfo(205, 133, 63) },
			{ "pink", new ColorInfo(255, 192, 203) },
			{ "plum", new ColorInfo(221, 160, 221) },
			{ "powderblue", new ColorInfo(176, 224, 230) },
			{ "purple", new ColorInfo(128, 0, 128) },
			{ "red", new ColorInfo(255, 0, 0) },
			{ "rosybrown", new ColorInfo(188, 143, 143) },
			{ "royalblue", new ColorInfo(65, 105, 225) },
			{ "saddlebrown", new ColorInfo(139, 69, 19) },
			{ "salmon", new ColorInfo(250, 128, 114) },
			{ "sandybrown", new ColorInfo(244, 164, 96) },
			{ "seagreen", new ColorInfo(46, 139, 87) },
			{ "seashell", new ColorInfo(255, 245, 238) },
			{ "sienna", new ColorInfo(160, 82, 45) },
			{ "silver", new ColorInfo(192, 192, 192) },
			{ "skyblue", new ColorInfo(135, 206, 235) },
			{ "slateblue", new ColorInfo(106, 90, 205) },
			{ "slategray", new ColorInfo(112, 128, 144) },
			{ "slategrey", new ColorInfo(112, 128, 144) },
			{ "snow", new ColorInfo(255, 250, 250) },
			{ "springgreen", new ColorInfo(0, 255, 127) },
			{ "steelblue", new ColorInfo(70, 130, 180) },
			{ "tan", new ColorInfo(210, 180, 140) },
			{ "teal", new ColorInfo(0, 128, 128) },
			{ "thistle", new ColorInfo(216, 191, 216) },
			{ "tomato", new ColorInfo(255, 99, 71) },
			{ "turquoise", new ColorInfo(64, 224, 208) },
			{ "violet", new ColorInfo(238, 130, 238) },
			{ "wheat", new ColorInfo(245, 222, 179) },
			{ "white", new ColorInfo(255, 255, 255) },
			{ "whitesmoke", new ColorInfo(245, 245, 245) },
			{ "yellow", new ColorInfo(255, 255, 0) },
			{ "yellowgreen", new ColorInfo(154, 205, 50) },
		});

		[DoNotUseOutsideAssembly]
		internal static class ColorConverter
		{
			public static ColorInfo HslToRgb(float h, float s, float l, float a = 1.0f)
			{
				// Hue is wrapped into [0, 360), while saturation, lightness and alpha are clamped
				// to 0-1.
				return ConvertHslToRgb(NormalizeAngle(h), ClampToUnitRange(s), ClampToUnitRange(l), ClampToUnitRange(a));
			}

			public static void RgbToHsl(ColorInfo color, out float hue, out float saturation, out float luminance)
			{
				var red = (float)color.R;
				var green = (float)color.G;
				var blue = (float)color.B;

				var min = red;
				if (green < min)
				{
					min = green;
				}
				if (blue < min)
				{
					min = blue;
				}

				var max = red;
				if (green > max)
				{
					max = green;
				}
				if (blue > max)
				{
					max = blue;
				}
				var diff = max - min;

				var sum = max + min;
				// Lightness is (max + min) / 510, so (255,0,0) gives 0.5.
				luminance = sum / (255.0f + 255.0f);

				hue = 0.0f;
				// For a grey, max equals min, which would make diff zero in the divisions below,
				// so the method returns early with zero saturation and zero hue.
				if (max == min)
				{
					saturation = 0.0f;
					hue = 0.0f;
					return;
				}

				var redMul = (max - red) / diff;
				var greenMul = (max - green) / diff;
				var blueMul = (max - blue) / diff;

				if (luminance <= 0.5f)
				{
					saturation = diff / sum;
				}
				else
				{
					// This branch runs only when max > min, so 510 - sum is never zero here.
					saturation = diff / (510.0f - sum);
				}

				// These checks are not else-if, so when channels tie for the maximum the later
				// check wins: blue over green over red.
				if (red == max)
				{
					hue = 60.0f * (6f + blueMul - greenMul);
				}
				if (green == max)
				{
					hue = 60.0f * (2f + redMul - blueMul);
				}
				if (blue == max)
				{
					hue = 60.0f * (4f + greenMul - redMul);
				}

				if (hue > 360.0f)
				{
					hue -= 360.0f;
				}
			}

			internal static float NormalizeAngle(float x)
			{
				// normalizes angle to [0, 360)
				// cannot use Modulo here since it doesn't operate on negative numbers as expected (-30 % 360 == -30)
				return ((x % 360.0f) + 360.0f) % 360.0f;
			}

			private static ColorInfo ConvertHslToRgb(float h, float s, float l, float a = 1.0f)
			{
				// Near-zero saturation is treated as a grey with value round(l * 255).
				if (FloatingPoint.AlmostEqual2(s, 0))
				{
					var v = (byte)Math.Round(l * 255.0f);
					return new ColorInfo(v, v, v, a);
				}

				float m2;
				if (l <= 0.5f)
				{
					m2 = l + l * s;
				}
				else
				{
					m2 = l + s - l * s;
				}

				var m1 = 2.0f * l - m2;

				// Hue is already in [0, 360), so these shifted hues stay within -120 to 480. The
				// single wrap in ToRgb is therefore enough to bring them back into range.
				var red = ToRgb(m1, m2, h + 120.0f);
				var green = ToRgb(m1, m2, h);
				var blue = ToRgb(m1, m2, h - 120.0f);

				return new ColorInfo(red, green, blue, a);
			}

			private static byte ToRgb(float rm1, float rm2, float rh)
			{
				// A single correction only works for hues less than one full turn out of range,
				// which HslToRgb guarantees through NormalizeAngle.
				if (rh > 360.0f)
				{
					rh -= 360.0f;
				}
				else if (rh < 0.0f)
				{
					rh += 360.0f;
				}

				// This is piecewise: the value rises from m1 to m2 over 0-60, holds at m2 until
				// 180, falls back over 180-240, and stays at m1 from there on. For hsl(0,1,0.5),
				// m1=0 and m2=1, which gives (255,0,0).
				if (rh < 60.0f)
				{
					rm1 = rm1 + (rm2 - rm1) * rh / 60.0f;
				}
				else if (rh < 180.0f)
				{
					rm1 = rm2;
				}
				else if (rh < 240.0f)
				{
					rm1 = rm1 + (rm2 - rm1) * (240.0f - rh) / 60.0f;
				}

				return (byte)Math.Round(rm1 * 255.0f);
			}
		}
	}
}
