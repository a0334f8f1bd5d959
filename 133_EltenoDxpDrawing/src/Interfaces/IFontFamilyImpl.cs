/*
 * Backend font family that reports its name, per-style design metrics (cell ascent, cell descent,
 * em height and line spacing) and whether a given style exists.
 */
using System;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IFontFamilyImpl : IDisposable
	{
		string Name { get; }

		int GetCellAscent(SfFontStyle style);

		int GetCellDescent(SfFontStyle style);

		float GetEmHeight(SfFontStyle style);

		int GetLineSpacing(SfFontStyle style);

		bool IsStyleAvailable(SfFontStyle style);
	}
}
