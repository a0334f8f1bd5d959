using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// Managed method to run as a worker for a column operator.
	/// </summary>
	/// <param name="session">Session the query is running in.</param>
	/// <param name="tempTable">Table to read from.</param>
	/// <param name="writer">Object for the writer to write into.</param>
	/// <param name="properties">Array of delegates to get properties.</param>
	/// <returns>A CxxQueryOperatorStatus value.</returns>
	internal delegate CxxQueryOperatorStatus CxxColumnOpWorker(CxxSession session, CxxTable tempTable,
		CxxWriter writer, PropertiesWorker[] properties);
}
