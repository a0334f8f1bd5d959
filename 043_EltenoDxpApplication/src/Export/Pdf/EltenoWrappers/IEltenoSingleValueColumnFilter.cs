using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// A filter that holds one value at a time (an item filter): the export applies one value for each page.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoSingleValueColumnFilter : IEltenoApplicableFilter
	{
	}
}
