/*
 * Holds a text area's embedded controls as a document node list. It adds new controls through a
 * factory and finds them by their formatted id.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.HtmlTextAreaControls {
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal sealed class HtmlTextAreaControlCollection : DocumentNodeList<HtmlTextAreaControl> {
		public HtmlTextAreaControlCollection() { }

		public HtmlTextAreaControlCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Configure runs after Add, so the control is already in the list when the factory
		/// configures it. All three steps share one internal transaction.
		/// </summary>
		public HtmlTextAreaControl AddAndConfigure(HtmlTextAreaControlFactory factory, string label) {
			HtmlTextAreaControl control = null;
			InternalTransaction(delegate {
				control = factory.Create(label);
				Add(control);
				factory.Configure(control);
			});
			return control;
		}

		/// <summary>
		/// Does a linear scan and returns the first match; formattedId must use the hyphen-free "N"
		/// form.
		/// </summary>
		public bool TryGetControl(string formattedId, out HtmlTextAreaControl result) {
			result = null;
			foreach (HtmlTextAreaControl control in this) {
				if (control.FormattedId == formattedId) {
					result = control;
					return true;
				}
			}

			return false;
		}
	}
}
