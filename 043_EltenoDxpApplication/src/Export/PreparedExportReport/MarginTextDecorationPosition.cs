/*
 * Positions for margin text: left, center or right of the header or footer, the title, the info
 * area, or None, which is zero and the default.
 */
using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	[PersistenceVersion(33, 0)]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	[Serializable]
	internal enum MarginTextDecorationPosition
	{
		None,
		HeaderLeft,
		HeaderCenter,
		HeaderRight,
		Title,
		InfoArea,
		FooterLeft,
		FooterCenter,
		FooterRight
	}
}
