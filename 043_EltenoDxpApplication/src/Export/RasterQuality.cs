using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Export
{
	[PersistenceVersion(version: 33, fileReadCompatibilityFromVersion: 0)]
	[PersistenceCompatibilityTypeAdded(typeCompatibilityInclusiveVersion: 33, fileReadCompatibilityFromVersion: 0)]
	[Serializable]
	internal enum RasterQuality
	{
		/// <summary>
		/// Ordered from lowest to highest raster quality.
		/// </summary>
		Low,
		Good,
		Excellent,
		Extraordinary
	}
}
