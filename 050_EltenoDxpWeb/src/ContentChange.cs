/*
 * Records a content change for a web control, keeping the new content, the control's id and the
 * parent's id when there is a parent, and writes those three values into a JSON bundle under fixed
 * keys.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms;

namespace Elteno.Dxp.Web {

	[DoNotUseOutsideAssembly]
	internal sealed class ContentChange : WebControlChange {

		public ContentChange(WebControlBase control, string content) : base(WebControlChangedAction.Content) {
			Robustness.ValidateArgumentNotNull("control", control);
			Robustness.ValidateArgumentNotNullOrEmptyString("content", content);
			Content = content;
			ControlId = control.Id;
			// A control without a parent leaves ParentControlId null, and that null is still
			// written to the bundle.
			if (control.Parent != null) {
				ParentControlId = control.Parent.Id;
			}
		}

		public string Content { get; private set; }

		public string ControlId { get; private set; }

		public string ParentControlId { get; private set; }

		protected override void ToBundleCore(JsonBundle bundle) {
			bundle["Content"] = Content;
			bundle["ControlId"] = ControlId;
			bundle["ParentControlId"] = ParentControlId;
		}
	}
}
