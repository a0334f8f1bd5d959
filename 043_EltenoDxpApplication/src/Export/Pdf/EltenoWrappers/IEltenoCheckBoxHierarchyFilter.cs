using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// A check-box hierarchy filter: the export checks one node path for each page.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoCheckBoxHierarchyFilter : IEltenoApplicableFilter
	{
	}
}
