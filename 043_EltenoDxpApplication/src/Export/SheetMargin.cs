/*
 * Margin presets from None through Narrow and Normal to Wide; None is the zero default.
 */
using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export
{
	[PersistenceVersion(33, 0)]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	[Serializable]
	internal enum SheetMargin
	{
		None,
		Narrow,
		Normal,
		Wide
	}
}
