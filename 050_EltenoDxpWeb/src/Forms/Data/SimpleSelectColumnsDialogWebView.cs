/*
 * Server-side view of a modal dialog that wraps a column-selection child control and drives its
 * client side by sending script calls. ShowDialog sends the full settings, including the child's
 * settings and the initial OK state. After that, each Changed event from the child re-sends only
 * the OK button state. When the client invokes "OK", the caller-supplied action runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data;

namespace Elteno.Dxp.Web.Forms.Data {
	/// <summary>
	/// Represents the web view of a select columns dialog.
	/// </summary>
	internal sealed class SimpleSelectColumnsDialogWebView: NestingWebView<DataTable> {
		private readonly SimpleSelectColumnsControlWebView selectColumnsControl;
		private readonly Action onOkAction;
		private readonly bool disableOkIfNothingSelected;

		public SimpleSelectColumnsDialogWebView(DataTable sourceTable, IEnumerable<DataColumn> allColumns, IEnumerable<DataColumn> selectedColumns, Action onOkAction, bool disableOkIfNothingSelected) : base(sourceTable) {
			this.onOkAction = onOkAction;
			this.disableOkIfNothingSelected = disableOkIfNothingSelected;

			// The child is nested under this view. Subscribing here lets every selection change
			// re-check whether OK may be enabled.
			this.selectColumnsControl = base.AddChild(new SimpleSelectColumnsControlWebView(sourceTable, allColumns, selectedColumns, false, false));
			this.selectColumnsControl.Changed += SelectColumnsControlChanged;
		}

		/// <summary>
		/// OK is disabled only when the flag is set and nothing is selected. For example, with the
		/// flag true and zero selected columns this is false.
		/// </summary>
		private bool OkButtonEnabled { get { return !disableOkIfNothingSelected || selectColumnsControl.SelectedColumns.Any(); } }

		private void SelectColumnsControlChanged(object sender, EventArgs args) {
			Update("Elteno.Data.SimpleSelectColumnsDialog.updateOkButton({0});".Printf(JsonSerializer.Serialize(OkButtonEnabled)));
		}

		public IEnumerable<IDataColumn> SelectedColumns { get { return selectColumnsControl.SelectedColumns; } }

		public IEnumerable<String> SelectedColumnNames { get { return selectColumnsControl.SelectedColumnNames; } }

		public void ShowDialog() {
			Update("Elteno.Data.SimpleSelectColumnsDialog.show({0});".Printf(new SimpleSelectColumnsDialog.Settings(base.Id, selectColumnsControl.Settings, OkButtonEnabled, disableOkIfNothingSelected).ToJson()));
		}

		protected override void InvokeModifyImpl(string method, string args) {
			// The method name is compared ordinally, and only "OK" is accepted. Any other name
			// throws.
			if ("OK".EqualsOrdinal(method)) {
				onOkAction.Invoke();
			} else {
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Left empty because this view pushes its client state explicitly through Update calls.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming) { }

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Detaches the handler before base disposal, so the child stops calling back into
				// this view.
				this.selectColumnsControl.Changed -= SelectColumnsControlChanged;
			}
			base.Dispose(disposing);
		}
	}
}
