using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	/// <summary>
	/// Where a margin text is placed; None means it is not placed.
	/// </summary>
	[PersistenceVersion(version: 33, fileReadCompatibilityFromVersion: 0)]
	[PersistenceCompatibilityTypeAdded(typeCompatibilityInclusiveVersion: 33, fileReadCompatibilityFromVersion: 0)]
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
