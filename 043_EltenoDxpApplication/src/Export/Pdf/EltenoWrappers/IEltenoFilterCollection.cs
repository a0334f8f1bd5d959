/*
 * Indexed set of filters tied to one data table. A filter can be read by position, or looked up by
 * name through a bool result with an out parameter.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Document.FilterCollection
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoFilterCollection
	{
		IEltenoDataTable DataTableReference
		{
			get;
		}

		IEltenoFilter this[int index] { get; }

		bool TryGetFilter(string name, out IEltenoFilter filter);

	}
}
