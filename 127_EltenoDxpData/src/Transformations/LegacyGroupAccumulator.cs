using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// Interface for aggregate capable functions
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface LegacyGroupAccumulator
	{
		/// <summary>
		/// Initilaize the operators 
		/// </summary>
		/// <param name="resultCount"></param>
		void Initialize(int resultCount);

		/// <summary>
		/// Terminates the operators
		/// </summary>
		void Terminate();

		/// <summary>
		/// Handles accumulation after a new result group has been specified
		/// </summary>
		void AddResult();

		/// <summary>
		/// Returns results from this accumulator
		/// </summary>
		IEnumerable<DataValue> GetResults();

		/// <summary>
		/// Adds the current cursor row into the result group at resultIndex; call after Initialize
		/// and SetCursor.
		/// </summary>
		void Accumulate(int resultIndex);

		/// <summary>
		/// Cursors must be set before Accumulate reads values.
		/// </summary>
		void SetCursor(IList<DataValueCursor> cursors);
	}
}
