using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// Managed method to run as a worker for a sorted aggregation operator.
	/// </summary>
	/// <param name="session">Session the query is running in.</param>
	/// <param name="reader">Native object that is the input from a dependent expression.</param>
	/// <param name="valueCount">Number of values to read per iteration.</param>
	/// <param name="dependencies">Array of native objects that are the readers for dependent inputs.</param>
	/// <param name="writer">Native object that is the writer for output.</param>
	/// <param name="properties">Delegate to get properties.</param>
	/// <returns>A CxxQueryOperatorStatus value.</returns>
	internal delegate CxxQueryOperatorStatus CxxSortedAggregationOpWorker(CxxSession session, CxxReader reader,
		ulong valueCount, CxxReader[] dependencies, CxxWriter writer, PropertiesWorker properties);
}
