using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Allows <see cref="UndoableInvalidateDocumentViewCommand"/> to restore the validity span of a view property object
	/// stored within a particular <see cref="DocumentView"/>.
	/// </summary>
	internal sealed class ViewPropertyValiditySpanRestoreTarget : IValiditySpanRestoreTarget {
		private readonly IViewProperty target;
		private readonly DocumentViewKey documentViewKey;

		public ViewPropertyValiditySpanRestoreTarget(IViewProperty target, DocumentViewKey documentViewKey) {
			this.target = target;
			this.documentViewKey = documentViewKey;
		}

		/// <summary>
		/// The restore is passed on to the property together with the stored key, so it only
		/// affects that one view's entry.
		/// </summary>
		public void RestoreValiditySpan(ValiditySpan validitySpan) {
			target.RestoreValiditySpan(documentViewKey, validitySpan);
		}
	}
}
