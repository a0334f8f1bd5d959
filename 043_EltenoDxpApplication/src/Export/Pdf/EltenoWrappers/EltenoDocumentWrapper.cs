/*
 * Wraps the document to expose its active page, active visual and pages. Node lookups come from
 * the base wrapper.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	internal class EltenoDocumentWrapper : EltenoDocumentNodeWrapper, IEltenoDocument
	{
		private readonly Document document;

		public EltenoDocumentWrapper(Document document) : base(document)
		{
			this.document = document;
		}

		public IEltenoPage ActivePageReference
		{
			get { return new EltenoPageWrapper(document.ActivePageReference); }
		}

		public IEltenoVisual ActiveVisualReference
		{
			get { return new EltenoVisualWrapper(document.ActiveVisualReference); }
		}
		
		/// <summary>
		/// Builds a new list on each read, a snapshot: pages added or removed later do not appear
		/// in a list already returned.
		/// </summary>
		public IEnumerable<IEltenoPage> Pages
		{
			get
			{
				var pages = new List<IEltenoPage>();
				foreach (var page in document.Pages)
				{
					pages.Add(new EltenoPageWrapper(page));
				}

				return pages;
			}
		}
	}
}
