/*
 * Reports where a document was loaded from: a file name, and a library item whose title can be
 * read.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Document.AnalysisDocumentMetadata
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoDocumentMetadata
	{
		string LoadedFromFileName
		{
			get;
		}

		IEltenoLibraryItem LoadedFromLibraryItem
		{
			get;
		}
	}
}
