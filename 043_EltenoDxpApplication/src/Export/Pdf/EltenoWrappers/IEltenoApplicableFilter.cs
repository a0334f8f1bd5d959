using System.Collections.ObjectModel;

using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Filters.ValueFilter, to be used inside Export library to avoid AnalysisFramework as reference.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoApplicableFilter
	{
		/// <summary>
		/// Applies one value to the wrapped filter; the value type depends on the filter.
		/// </summary>
		void ApplyFilterValue(object filterValue);

		Collection<object> GetValues(FilterValueCollection selectedValues);
	}
}
