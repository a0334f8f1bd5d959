/*
 * Line similarity measures, from Euclidean and city-block distances to several correlation
 * variants and Tanimoto.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.NumericDataSet.Computations.Similarity 
{
	/// <summary>
	/// Similarity measure.
	/// </summary>
	internal enum LineSimilarityMeasure
	{
		Euclidean,
		CityBlock,
		CosineCorrelation,
		Correlation,
		UnsignedCorrelation,
		SlopeEuclidean,
		Tanimoto
	}

}
