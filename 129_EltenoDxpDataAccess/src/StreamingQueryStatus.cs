using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access {
	/// <summary>
	/// The state for the query
	/// </summary>
	internal enum StreamingQueryStatus {
		/// <summary>
		/// Lifecycle of a streaming query.
		/// </summary>
		Waiting,
		Running,
		Error
	}
}
