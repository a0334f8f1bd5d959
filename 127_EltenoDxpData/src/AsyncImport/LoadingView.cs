using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.AsyncImport {
	#region LoadingView
	/// <summary>
	/// A loading view for async read operations.
	/// </summary>
	internal abstract class LoadingView : IDisposable {
		/// <summary>
		/// Guards dataExecutionInfo and rowsRequestedForDataExecutionInfo, which are read and
		/// written from loading threads.
		/// </summary>
		private readonly object lockObject = new object();
		private DataExecutionInfo dataExecutionInfo = DataExecutionInfo.CreateEmpty();
		private ulong rowsRequestedForDataExecutionInfo;

		#region Abstract/Virtual/Protected members

		/// <summary>
		/// Registers with the tracker at construction; Dispose removes it again, so every view must
		/// be disposed.
		/// </summary>
		protected LoadingView(IPendingViewRequestsTrackerService trackerService) {
			TrackerService = trackerService;
			trackerService.AddLoadingView(this);
		}

		/// <summary>
		/// Returns the view represented by this loading view
		/// </summary>
		public abstract CxxViewResult FullView { get; }

		/// <summary>
		/// Gets a suggested name for the origin column
		/// </summary>
		public abstract string SuggestedOriginColumnName { get; }

		/// <summary>
		/// Returns the name of the origin column, if any
		/// </summary>
		/// <param name="columnName">The name of the origin column, or null, depending on the result</param>
		/// <returns>True if there is an origin column, false otherwise</returns>
		public abstract bool TryGetAddRowsOriginColumn(out string columnName);

		public abstract AsyncTree.AsyncResult<CxxViewResult> GetAtLeastFirstNRowsView(ProgressHandler currentSubTree, ulong minimumRows, LoadingViewRequestOptions options);

		public virtual bool IsTransformation {
			get { return false; }
		}

		public virtual LoadingView SourceLoadingView {
			get { return this; }
		}

		public virtual int TransformationCount {
			get { return 0; }
		}

		internal abstract bool ReplaceChildWith(LoadingView oldChild, LoadingView newChild);
		protected abstract void Dispose(bool disposing);

		protected IPendingViewRequestsTrackerService TrackerService { get; }

		#endregion
		/// <summary>
		/// Runs the read as a sub-operation that yields null instead of throwing; cancelling the
		/// token cancels the current monitorable progress for the duration of the read.
		/// </summary>
		public AsyncTree.AsyncResult<CxxViewResult> GetAtLeastFirstNRowsViewOrNullOnException(AsyncTree currentSubTree, ulong minimumRows, LoadingViewRequestOptions options, CancellationToken token) {
			return currentSubTree.ExecuteAsyncSubOperationReturningNullOnException(Resources.LoadingView_TryReadData_SubProgressTitle, (subTree) => {
				IDisposable reg = null;
				try {
					if (ProgressService.CurrentProgress is MonitorableProgress progress) {
						reg = token.Register(progress.Cancel);
					}
					return GetAtLeastFirstNRowsView(subTree, minimumRows, options).Result;
				} finally {
					// The registration is released even when the read throws, so a later cancel
					// cannot reach a finished progress.
					reg?.Dispose();
				}
			});
		}

		public virtual AsyncTree.AsyncResult<ExpressionTransformationCombination> GetExpressionTransformationCombination(ProgressHandler currentSubTree, ulong minimumRows, LoadingViewRequestOptions options) {
			return GetAtLeastFirstNRowsView(currentSubTree, minimumRows, options).ContinueWith((view) => new ExpressionTransformationCombination(view, false));
		}

		/// <summary>
		/// Try to get the data loading exception, if any. This might return false immediately after the data loading has failed.
		/// </summary>
		/// <param name="exception">The exception, if any</param>
		/// <returns>True if data loading exception call back have finished successfully, false otherwise.</returns>
		public virtual bool TryGetDataLoadingException(out Exception exception) {
			exception = null;
			return false;
		}

		/// <summary>
		/// Sets a callback to be invoked when data loading finished. The callback <em>always</em> gets called regardless of the callbacks success.
		/// It is the callers responsibility to check if the callback was successful after invocation.
		/// </summary>
		public virtual void SetDataLoadingExceptionCallback(Action onExceptionCallback) {
		}

		/// <summary>
		/// Collects transformations through the virtual core method; the base adds none, giving an
		/// empty list.
		/// </summary>
		public List<TransformationLoadingView> GetTransformations() {
			var list = new List<TransformationLoadingView>();
			GetTransformationsCore(list);
			return list;
		}

		/// <summary>
		/// Implements GetTransformations(). One possible implementation is to simply return an empty list. If so, IsTransformation must be overriden to return false.
		/// </summary>
		/// <param name="transformations">The list of transformations to be added to.</param>
		[DoNotUseOutsideAssembly]
		[Protected]
		protected virtual void GetTransformationsCore(List<TransformationLoadingView> transformations) {
		}

		internal AsyncTree.AsyncResult<CxxViewResult> GetFullView(AsyncTree currentSubTree) {
			// ulong.MaxValue asks for every row, so this waits for the whole load.
			return GetAtLeastFirstNRowsView(currentSubTree, ulong.MaxValue, LoadingViewRequestOptions.None);
		}

		public AsyncTree.AsyncResult<CxxViewResult> GetMetadata(ProgressHandler currentSubTree) {
			// Zero rows limited to the request returns only the columns and view properties,
			// without reading data.
			return GetAtLeastFirstNRowsView(currentSubTree, 0, LoadingViewRequestOptions.LimitToRequestedRowCount | LoadingViewRequestOptions.AllowArbitraryRowValues);
		}

		#region Misc

		public virtual LoadingView CloneTransformations() {
			return this;
		}

		public virtual void DisposeTransformations() {
		}

		public virtual void DisposeAllLoadingViews() {
			Dispose();
		}



		internal DataExecutionInfo DataExecutionInfo {
			get {
				lock(lockObject) {
					return dataExecutionInfo;
				}
			}
		}

		/// <summary>
		/// Keeps the info from the largest request, e.g. info for 1000 rows is not replaced by a
		/// later 10-row request, while equal counts replace it.
		/// </summary>
		protected void SetDataExecutionInfo(DataExecutionInfo newExecutionInfo, ulong minimumRows) {
			lock (lockObject) {
				// Only update if minimumRows is not lower than the previous request
				if (minimumRows >= rowsRequestedForDataExecutionInfo) {
					dataExecutionInfo = newExecutionInfo;
					this.rowsRequestedForDataExecutionInfo = minimumRows;
				}
			}
		}

		protected void ResetDataExecutionInfo() {
			lock (lockObject) {
				dataExecutionInfo = DataExecutionInfo.CreateEmpty();
				rowsRequestedForDataExecutionInfo = 0;
			}
		}

		/// <summary>
		/// Copies under this view's lock, so the pair copied is consistent; the target keeps its
		/// own info if it already recorded a larger request.
		/// </summary>
		protected void CloneDataExecutionInfoTo(LoadingView other) {
			lock (lockObject) {
				other.SetDataExecutionInfo(dataExecutionInfo, rowsRequestedForDataExecutionInfo);
			}
		}

		/// <summary>
		/// INTERNAL USE ONLY. Needed by optimized view reading during open, to avoid executing the same read multiple times.
		/// </summary>
		public void SetInitialDataExecutionInfo(DataExecutionInfo dataExecutionInfo) {
			lock (lockObject) {
				// Only valid before any rows are recorded; the row count stays 0, so the first
				// real request still replaces this info.
				Robustness.Validate(rowsRequestedForDataExecutionInfo == 0, "Should not set initial data execution info if rows have been read");
				this.dataExecutionInfo = dataExecutionInfo;
			}
		}

		public void Dispose() {
			// Unregisters before the subclass disposes its resources.
			TrackerService.RemoveLoadingView(this);
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion


	}
	#endregion
}
