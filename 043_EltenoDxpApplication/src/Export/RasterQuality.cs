/*
 * Four raster quality levels, numbered in order from Low to Extraordinary, with Low as the
 * default.
 */
using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Export
{
	[PersistenceVersion(33, 0)]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	[Serializable]
	internal enum RasterQuality
	{
		Low,
		Good,
		Excellent,
		Extraordinary
	}
}
