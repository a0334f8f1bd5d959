/*
 * The ordinal values don't rank severity: Warning is 0, Error 1, Info 2.
 */
using Elteno.Dxp.Internal;




namespace Elteno.Dxp.Data.Access.Libraries {
	[DataAccessApi]
	public enum AdapterLibraryErrorSeverity {
		Warning,
		Error,
		Info
	}
}
