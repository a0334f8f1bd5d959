using Elteno.Dxp.Data;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// Callback interface used to compute a suitable aggregation method for a given data type
	/// </summary>
	/// <param name="dataType">Data type of the input data</param>
	/// <returns>A aggregation method key</returns>
	internal delegate string AggregationHeuristicsComputer(DataType dataType);
}
