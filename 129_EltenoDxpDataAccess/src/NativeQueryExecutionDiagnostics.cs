using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// Represents NativeQuery specific diagnostics.
	/// </summary>
	[DataAccessApi]
	public sealed class NativeQueryExecutionDiagnostics
	{
		/// <summary>
		/// Only code within the assembly can create this, while callers outside may set the counts.
		/// </summary>
		internal NativeQueryExecutionDiagnostics()
		{
		}

		/// <summary>
		/// The number of records returned by the native query.
		/// </summary>
		public long? RecordsReturned
		{
			get;
			set;
		}
		
		/// <summary>
		/// The number of columns returned by the native query.
		/// </summary>
		public long? NumberOfColumns
		{
			get;
			set;
		}
	}
}
