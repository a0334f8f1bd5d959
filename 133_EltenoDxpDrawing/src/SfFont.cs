/*
 * Font wrapper whose properties all read through to a backend font object. Instances come either
 * from GetFont, which goes through FontCache, or from WrapFontImpl around an existing backend
 * font. Equality and hashing defer to the backend object, so two wrappers around equal backend
 * fonts compare equal. WithStyle builds a variant by taking any unspecified setting from this
 * font.
 */
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	internal sealed class SfFont : IImplOwner<IFontImpl>
	{
		private readonly IFontImpl impl;

		[DoNotUseOutsideAssemblyAttribute]
		internal SfFont(IFontImpl impl)
		{
			this.impl = impl;
		}

		public bool Bold => impl.Bold;
		public SfFontFamily FontFamily => impl.FontFamily;
		public int Height => impl.Height;
		public bool Italic => impl.Italic;
		public string Name => FontFamily.Name;
		public float Size => impl.Size;
		public float SizeInPoints => impl.SizeInPoints;
		public bool Strikeout => impl.Strikeout;
		public SfFontStyle Style => impl.Style;
		public bool Underline => impl.Underline;
		public SfGraphicsUnit Unit => impl.Unit;

		IFontImpl IImplOwner<IFontImpl>.Impl => impl;

		public static SfFont GetFont(SfFontFamily family, float emSize, SfFontStyle style = SfFontStyle.Regular, SfGraphicsUnit unit = SfGraphicsUnit.Point)
		{
			return FontCache.GetFont(family, emSize, style, unit);
		}

		/// <summary>
		/// Maps a null backend font to null rather than to a wrapper around null.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal static SfFont WrapFontImpl(IFontImpl wrapFont) => wrapFont == null ? null : new SfFont(wrapFont);

		public override bool Equals(object obj) => obj is SfFont b && impl.Equals(b.impl);

		public override int GetHashCode() => impl.GetHashCode();

		public float GetHeight() => impl.GetHeight();

		public float GetHeight(SfGraphics graphics)
		{
			return impl.GetHeight(graphics);
		}

		public override string ToString() => impl.ToString();

		/// <summary>
		/// Each null argument keeps this font's value, and the result comes from the cache through
		/// GetFont. For example, WithStyle(12f) on a bold font asks for the same family, bold, in
		/// the same unit, at size 12.
		/// </summary>
		public SfFont WithStyle(float? emSize = null, SfFontStyle? style = null, SfGraphicsUnit? unit = null)
		{
			return GetFont(FontFamily, emSize ?? Size, style ?? Style, unit ?? Unit);
		}
	}
}
