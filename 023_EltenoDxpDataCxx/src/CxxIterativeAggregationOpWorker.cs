using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// Managed method to run as a worker for an iterative aggregation operator.
	/// </summary>
	/// <param name="session">Session the query is running in.</param>
	/// <param name="groupCount">Number of values to read per iteration.</param>
	/// <param name="tempTable">Temporary table the query is running in.</param>
	/// <param name="dependencies">Array of native objects that are the readers for dependent inputs.</param>
	/// <param name="writer">Native object that is the writer for output.</param>
	/// <param name="properties">Array of delegates to get properties.</param>
	/// <returns>A CxxQueryOperatorStatus value.</returns>
	internal delegate CxxQueryOperatorStatus CxxIterativeAggregationOpWorker(CxxSession session,
		ulong groupCount, CxxTable tempTable, CxxReader[] dependencies, CxxWriter writer,
		PropertiesWorker[] properties);
}
