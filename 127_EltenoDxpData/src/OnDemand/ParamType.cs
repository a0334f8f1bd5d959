using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.OnDemand
{
	/// <summary>
	/// Kinds of parameter an on-demand data source can take; the order fixes the numeric values, so
	/// add new members at the end.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum ParamType
	{
		/// <summary>
		/// Filter parameter that allows user selections in the client to be passed on to the server.
		/// </summary>
		FilterParameter,
		/// <summary>
		/// A named parameter, this type of parameter is used to let a data source connect to some information that may be of relevance, but not be contained in the data source itself.
		/// For example, if you want to filter towards the current date (since the current date is not stored in the data source, but rather provided by the client).
		/// </summary>
		NamedParameter,
		/// <summary>
		/// Parameter passed into a procedure.
		/// </summary>
		ProcedureParameter
	}
}
