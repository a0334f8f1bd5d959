/*
 * Backend font lookup: lists families, resolves a family by name, builds fonts and reports height
 * and line spacing for a FontQuery.
 */
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IFontCache
	{
		SfFontFamily[] Families { get; }

		SfFontFamily GetFamily(string name);

		/// <summary>
		/// Omitted arguments default to Regular and Point, so GetFont(family, 12) asks for a
		/// 12-point regular font.
		/// </summary>
		SfFont GetFont(SfFontFamily family, float size, SfFontStyle fontStyle = SfFontStyle.Regular, SfGraphicsUnit unit = SfGraphicsUnit.Point);

		(int Height, float LineSpacing) GetMetrics(FontQuery query);
	}
}
