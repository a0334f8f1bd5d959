/*
 * Read-only indexed access to a document node list; elements come back unwrapped, exactly as the
 * list holds them.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoDocumentNodeListWrapper<T> : IEltenoDocumentNodeList<T>
	{
		private readonly DocumentNodeList<T> documentNodeList;

		public EltenoDocumentNodeListWrapper(DocumentNodeList<T> documentNodeList)
		{
			this.documentNodeList = documentNodeList;
		}

		public T this[int index]
		{
			get { return documentNodeList[index]; }	
		}
	}
}
