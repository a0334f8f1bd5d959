/*
 * Similarity measures for K-means, Euclidean and Correlation; both names also exist in
 * LineSimilarityMeasure.
 */
using Elteno.Dxp.Data.NumericDataSet.Computations.Similarity;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.NumericDataSet.Computations.KMeans 
{
	/// <summary>
	/// Similarity measure.
	/// </summary>
	internal enum KMeansSimilarityMeasure
	{
		Euclidean,
		Correlation
	}

}
