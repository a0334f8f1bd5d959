/*
 * Lists column normalization methods. The type carries persistence attributes, and values follow
 * declaration order (Mean is 0, StandardDeviation 13), so reordering members changes their numeric
 * values.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// Normalization methods for a column
	/// </summary>
	[PersistenceVersion(6, 0)]
	[Serializable]
	internal enum NormalizationMethods
	{
		Mean,
		MeanBaseLineScale,
		TrimmedMean,
		TrimmedMeanBaseLineScale,
		Percentile,
		PercentileBaseLineScale,
		ScaleBetween0And1,
		SubtractMean,
		SubtractMedian,
		SignedRatio,
		LogRatio,
		LogRatioInStandardDeviationUnits,
		ZScoreCalculation,
		StandardDeviation
	}
}
