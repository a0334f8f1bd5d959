/*
 * Font family wrapper that forwards name and metric queries to a backend family object. Families
 * can be looked up by name through GraphicsFactory.Current, listed from the current factory's font
 * cache, or taken as one of the two generic families. Each metric method takes a style, and the
 * backend answers for that style.
 */
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	internal sealed class SfFontFamily : IImplOwner<IFontFamilyImpl>
	{
		[DoNotUseOutsideAssemblyAttribute]
		internal SfFontFamily(IFontFamilyImpl impl)
		{
			Impl = impl;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal enum Generic
		{
			Serif,
			SansSerif
		}

		/// <summary>
		/// Each read builds a new backend family and a new wrapper, so two reads give distinct
		/// objects.
		/// </summary>
		public static SfFontFamily GenericSansSerif => new SfFontFamily(GraphicsFactory.Current.CreateFontFamily(Generic.SansSerif));
		public static SfFontFamily GenericSerif => new SfFontFamily(GraphicsFactory.Current.CreateFontFamily(Generic.Serif));
		public string Name => Impl.Name;

		private IFontFamilyImpl Impl { get; }

		IFontFamilyImpl IImplOwner<IFontFamilyImpl>.Impl => Impl;

		public static SfFontFamily GetFamily(string fontName)
		{
			return GraphicsFactory.Current.GetFamily(fontName);
		}

		/// <summary>
		/// The list is read from the font cache of the factory current at the time of the call.
		/// </summary>
		public static SfFontFamily[] Families => GraphicsFactory.Current.FontCache.Families;

		public int GetCellAscent(SfFontStyle style) => Impl.GetCellAscent(style);
		public int GetCellDescent(SfFontStyle style) => Impl.GetCellDescent(style);
		public float GetEmHeight(SfFontStyle style) => Impl.GetEmHeight(style);
		public int GetLineSpacing(SfFontStyle style) => Impl.GetLineSpacing(style);
		public bool IsStyleAvailable(SfFontStyle style) => Impl.IsStyleAvailable(style);
	}
}
