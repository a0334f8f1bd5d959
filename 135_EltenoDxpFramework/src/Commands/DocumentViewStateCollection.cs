/*
 * Bundles the view manager's id counters, key tree, all views and live view ids, as
 * CreateDocumentViewsState captures them and ApplyDocumentViewsState rebuilds from them.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.Commands
{
	internal class DocumentViewStateCollection
	{
		private readonly int nextDocumentViewKeyId;
		private readonly int nextDocumentViewId;
		/// <summary>
		/// Root key has parent id -1 and must sit first with id 0; the restore requires each parent
		/// to appear before its children.
		/// </summary>
		private readonly List<DocumentViewKeyState> documentViewKeyStates;
		private readonly List<DocumentViewState> allDocumentViewStates;
		/// <summary>
		/// Ids of the attached views, in order; each must occur in allDocumentViewStates, or the
		/// restore's dictionary lookup throws.
		/// </summary>
		private readonly List<int> documentViewIds;

		public DocumentViewStateCollection(int nextDocumentViewKeyId, int nextDocumentViewId, List<DocumentViewKeyState> documentViewKeyStates, List<DocumentViewState> allDocumentViewStates, List<int> documentViewIds)
		{
			this.nextDocumentViewKeyId = nextDocumentViewKeyId;
			this.nextDocumentViewId = nextDocumentViewId;
			this.documentViewKeyStates = documentViewKeyStates;
			this.allDocumentViewStates = allDocumentViewStates;
			this.documentViewIds = documentViewIds;
		}

		public int NextDocumentViewKeyId
		{
			get { return this.nextDocumentViewKeyId; }
		}

		public int NextDocumentViewId
		{
			get { return this.nextDocumentViewId; }
		}

		public List<DocumentViewKeyState> DocumentViewKeyStates
		{
			get { return this.documentViewKeyStates; }
		}

		public List<DocumentViewState> AllDocumentViewStates
		{
			get { return this.allDocumentViewStates; }
		}

		public List<int> DocumentViewIds
		{
			get { return this.documentViewIds; }
		}
	}
}
