/*
 * Handle whose single member returns the filter it refers to.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Document.FilterHandle
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoFilterHandle
	{
		IEltenoFilter FilterReference
		{
			get;
		}
	}

}
