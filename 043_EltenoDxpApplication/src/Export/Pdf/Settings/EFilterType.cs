/*
 * Separates a single filter from a hierarchy filter; Single is zero and the default.
 */
using System;

namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
	internal enum EFilterType
	{
		Single,
		Hierarchy
	}
}
