/*
 * Exposes an application's document metadata through a single read-only property.
 */
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{	
	[DoNotUseOutsideAssembly]
	internal interface IEltenoAnalysisApplication
	{
		IEltenoDocumentMetadata DocumentMetadata
		{
			get;
		}

	}
}
