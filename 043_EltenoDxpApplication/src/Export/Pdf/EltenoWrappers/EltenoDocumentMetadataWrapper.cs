/*
 * Exposes the file name a document was loaded from and the library item it came from; the library
 * item is wrapped anew on every read.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoDocumentMetadataWrapper : IEltenoDocumentMetadata
	{
		private readonly DocumentMetadata documentMetaData;

		public EltenoDocumentMetadataWrapper(DocumentMetadata documentMetadata)		
		{
			this.documentMetaData = documentMetadata;			
		}

		public string LoadedFromFileName
		{
			get { return documentMetaData.LoadedFromFileName; }
		}
		
		public IEltenoLibraryItem LoadedFromLibraryItem
		{
			get { return new EltenoLibraryItemWrapper(documentMetaData.LoadedFromLibraryItem); }			
		}
	}
}
