/*
 * Read-only indexed access to a document node list base; it offers no count or enumeration, only
 * index lookups that go straight to the wrapped list.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoDocumentNodeListBaseWrapper<T> : IEltenoDocumentNodeListBase<T>
	{
		private readonly DocumentNodeListBase<T> documentNodeListBase;

		public EltenoDocumentNodeListBaseWrapper(DocumentNodeListBase<T> documentNodeListBase)
		{
			this.documentNodeListBase = documentNodeListBase;
		}

		public T this[int index]
		{
			get { return documentNodeListBase[index]; }	
		}
	}
}
