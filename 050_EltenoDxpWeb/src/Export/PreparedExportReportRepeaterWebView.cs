/*
 * Base for prepared export report repeater views that groups modify calls into one aggregated
 * transaction. Any modify other than "commit" or "close" raises BeginEdit and begins the
 * transaction. "commit" commits it, and "close" rolls it back.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Export.PreparedExportReport;

namespace Elteno.Dxp.Web.Export {
	

	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	abstract class PreparedExportReportRepeaterWebView<T> : Elteno.Dxp.Application.WebView.WebView<T> where T : PreparedExportReportSectionRepeaterBase {
		readonly IdempotentAggregatedTransactionHandler aggregatedTransaction;


		protected PreparedExportReportRepeaterWebView(T model,IdempotentAggregatedTransactionHandler transactionHandler)
			: base(model) {
			// When no handler is supplied, a new one is made for the model; in both cases this
			// view disposes it.
			aggregatedTransaction=transactionHandler??new IdempotentAggregatedTransactionHandler(model);
		}

		internal event EventHandler BeginEdit;
		/// <summary>
		/// Listeners are told before the transaction begins.
		/// </summary>
		void RaiseBeginEdit() {
			if (BeginEdit!=null) BeginEdit(Model,EventArgs.Empty);
			aggregatedTransaction.Begin();
		}

		protected override void InvokeModifyImpl(string method, string args) {
			if ("commit".Equals(method,StringComparison.Ordinal)) {
				aggregatedTransaction.Commit();
			} else if ("close".Equals(method,StringComparison.Ordinal)) {
				aggregatedTransaction.Rollback();
			} else {
				RaiseBeginEdit();
				base.InvokeModifyImpl(method, args);
			}
		}

		protected override void Dispose(bool disposing) {
			aggregatedTransaction.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Left empty, so update-required notifications trigger nothing here.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming) { }
	}
}
