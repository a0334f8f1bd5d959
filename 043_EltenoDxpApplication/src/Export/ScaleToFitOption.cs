/*
 * Scaling choice: no scaling, fit page, fit columns or fit rows; NoScaling is the default.
 */
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Export
{
	[PersistenceVersion(29, 0)]
	[PersistenceCompatibilityTypeAdded(29, 0)]
	internal enum ScaleToFitOption
	{
		NoScaling,
		FitPage,
		FitColumns,
		FitRows
	}
}
