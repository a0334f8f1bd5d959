/*
 * Exposes another loading view under a separate LoadingView instance, forwarding every query, row
 * request and child replacement to it while leaving its lifetime to whoever owns it.
 */
using static Elteno.Dxp.Data.AsyncImport.AsyncTree;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.AsyncImport {
	/// <summary>
	/// Wrapps the result of the loading view over without owning the underning loading view.
	/// </summary>
	internal class NonOwningLoadingViewWrapper : LoadingView {
		private readonly LoadingView loadingView;

		public NonOwningLoadingViewWrapper(LoadingView loadingView, IPendingViewRequestsTrackerService trackerService) : base(trackerService) {
			this.loadingView = loadingView;
		}

		public override string SuggestedOriginColumnName {
			get {
				return loadingView.SuggestedOriginColumnName;
			}
		}

		public override bool TryGetAddRowsOriginColumn(out string columnName) {
			return loadingView.TryGetAddRowsOriginColumn(out columnName);
		}

		public override CxxViewResult FullView {
			get {
				return loadingView.FullView;
			}
		}

		public override AsyncResult<CxxViewResult> GetAtLeastFirstNRowsView(ProgressHandler currentSubTree, ulong minimumRows, LoadingViewRequestOptions options) {
			return loadingView.GetAtLeastFirstNRowsView(currentSubTree, minimumRows, options);
		}

		/// <summary>
		/// The replacement happens inside the wrapped view, which resets its own cache when that
		/// view is a LoadingViewWithInputs.
		/// </summary>
		internal override bool ReplaceChildWith(LoadingView oldChild, LoadingView newChild) {
			return loadingView.ReplaceChildWith(oldChild, newChild);
		}

		/// <summary>
		/// Disposing the wrapper leaves the wrapped view and its FullView usable by others.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Does not own the loading view
		}
	}
}
