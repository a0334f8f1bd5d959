/*
 * Builds a view that is derived from one or more upstream loading views, and caches the results by
 * request options and row count. A request first checks the cache for an exact or larger stored
 * result. On a miss, it asks every dependency for input views and schedules a deferred operation
 * that waits for them. That operation computes the result through the derived class's
 * CreateViewCore, may trim it to the requested row count, and records it for later disposal. The
 * result is then cached, and if it covers the whole input it is stored as FullView. Replacing a
 * dependency or disposing clears the cache and bumps a generation counter, so that computations
 * still running cannot re-populate it with stale results.
 */
using static Elteno.Dxp.Data.AsyncImport.AsyncTree;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Data.AsyncImport {
	/// <summary>
	/// Derived classes supply the actual transformation through CreateViewCore and decide, through
	/// the abstract predicates, how much input a sample needs and whether cached results may be
	/// trimmed.
	/// </summary>
	internal abstract class LoadingViewWithInputs : LoadingView {
		/// <summary>
		/// Upstream views, in input order; ReplaceChildWith may swap entries in place.
		/// </summary>
		private readonly List<LoadingView> dependencies;
		/// <summary>
		/// Set only after a full-input computation; FullView throws while it is null.
		/// </summary>
		private CxxViewResult fullView;
		private readonly GlobalMethodRegistry globalMethodRegistry;
		private readonly CxxSession session;
		/// <summary>
		/// Every view this instance created or cloned is added here and disposed on reset; it
		/// becomes null after Dispose.
		/// </summary>
		private List<IDisposable> toDispose;
		/// <summary>
		/// Keyed first by request options, then by minimum row count in ascending order, so a
		/// lookup can find the smallest stored result at least as large as the request.
		/// </summary>
		private readonly Dictionary<LoadingViewRequestOptions, SortedDictionary<ulong, CachedResult>> cache;
		/// <summary>
		/// Incremented on every cache clear; a computation that started under an older generation
		/// is not allowed to add its result.
		/// </summary>
		private ulong cacheGeneration;
		/// <summary>
		/// Null until a snapshot is available; while null, computations cancel through
		/// TryCloneDataPropertyRegistrySnapshot.
		/// </summary>
		private DataPropertyRegistrySnapshot dataPropertyRegistrySnapshot;
		/// <summary>
		/// Guards the dependencies, fullView, toDispose and the snapshot; the cache dictionary is
		/// locked on itself instead.
		/// </summary>
		private readonly object lockObject = new object();
		private readonly IDataPropertyRegistry liveDataPropertyRegistry;

		protected abstract string DisplayName { get; }

		protected abstract bool AllowLimitationForCache(ulong minimumRows, LoadingViewRequestOptions options);

		protected abstract bool NeedsAllInputDataForSample(ProgressHandler currentSubTree, LoadingViewRequestOptions options);

		protected abstract CxxViewResult CreateViewCore(LoadingViewWithInputsInput inputs, ulong minimumRows,
			LoadingViewRequestOptions options, IDataPropertyRegistry dataPropertyRegistry);

		protected LoadingViewWithInputs(List<LoadingView> dependencies,
			GlobalMethodRegistry globalMethodRegistry,
			IDataPropertyRegistry dataPropertyRegistry,
			CxxSession session,
			IPendingViewRequestsTrackerService trackerService) : base(trackerService) {
			this.dependencies = dependencies;
			this.globalMethodRegistry = globalMethodRegistry;
			this.session = session;
			this.toDispose = new List<IDisposable>();
			this.cache = new Dictionary<LoadingViewRequestOptions, SortedDictionary<ulong, CachedResult>>();

			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			this.liveDataPropertyRegistry = dataPropertyRegistry;
			// The snapshot is only taken when no command is in progress; otherwise it stays null
			// until UpdateDataPropertyRegistrySnapshot supplies one.
			if (SessionOverrides.CurrentOverrides.CommandHistory.IsIdle) {
				dataPropertyRegistrySnapshot = DataPropertyRegistrySnapshot.Create(dataPropertyRegistry);
			}
		}

		public sealed override CxxViewResult FullView {
			get {
				lock (lockObject) {
					if (fullView == null) {
						throw new InvalidOperationException("The data has not been computed");
					}

					return fullView;
				}
			}
		}

		public override LoadingView SourceLoadingView {
			get {
				throw new InvalidOperationException("Not a single source.");
			}
		}

		protected IDataPropertyRegistry LiveDataPropertyRegistry {
			get { return this.liveDataPropertyRegistry; }
		}

		/// <summary>
		/// Gives each computation its own clone, which the caller disposes; a missing snapshot is
		/// reported as a cancellation rather than an error.
		/// </summary>
		protected DataPropertyRegistrySnapshot TryCloneDataPropertyRegistrySnapshot() {
			lock (lockObject) {
				if (dataPropertyRegistrySnapshot == null) {
					throw new ProgressCanceledException();
				}
				return dataPropertyRegistrySnapshot.Clone();
			}
		}

		/// <summary>
		/// Stores a clone, so the caller keeps ownership of the passed snapshot and may dispose it.
		/// </summary>
		public void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot propertyRegistrySnapshot) {
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			lock (lockObject) {
				if (dataPropertyRegistrySnapshot != null) {
					dataPropertyRegistrySnapshot.Dispose();
				}
				this.dataPropertyRegistrySnapshot = propertyRegistrySnapshot.Clone();
			}
		}

		/// <summary>
		/// The CachedResult entries are shared between both instances, but a clone of each
		/// underlying view goes into the target's disposal list, so the target holds its own
		/// reference.
		/// </summary>
		protected void CloneCacheTo(LoadingViewWithInputs other) {
			lock (this.cache) {
				foreach (var kvp in this.cache) {
					SortedDictionary<ulong, CachedResult> copy = new SortedDictionary<ulong, CachedResult>();
					foreach (var cachedResult in kvp.Value) {
						other.toDispose.Add(cachedResult.Value.ViewResult.CloneUnderlyingView());
						copy.Add(cachedResult.Key, cachedResult.Value);
					}
					other.cache.Add(kvp.Key, copy);
				}
			}

		}

		protected virtual LoadingViewWithInputsInput CreateInputs(ProgressHandler currentSubTree, ulong minimumRows, LoadingViewRequestOptions options) {
			List<AsyncResult<CxxViewResult>> inputs = new List<AsyncResult<CxxViewResult>>();
			lock (lockObject) {
				foreach (var dependency in this.dependencies) {
					inputs.Add(dependency.GetAtLeastFirstNRowsView(currentSubTree, minimumRows, options));
				}
			}

			return LoadingViewWithInputsInput.Create(inputs, this.DisplayName);
		}

		/// <summary>
		/// Example: minimumRows = 100 with SampleRows set and NeedsAllInputDataForSample true gives
		/// inputs MaxValue rows with SampleRows and EnsureAtLeastFirstRowCountIsExact cleared. In
		/// every case LimitToRequestedRowCount is removed for the inputs.
		/// </summary>
		protected ulong GetInputFlags(ProgressHandler currentSubTree, ulong minimumRows,
			LoadingViewRequestOptions options, out LoadingViewRequestOptions inputOptions) {
			ulong inputMinimumRows = minimumRows;
			inputOptions = options;
			if (inputMinimumRows != ulong.MaxValue && this.NeedsAllInputDataForSample(currentSubTree, options)) {
				inputMinimumRows = ulong.MaxValue;
				inputOptions &= ~LoadingViewRequestOptions.SampleRows;
				inputOptions &= ~LoadingViewRequestOptions.EnsureAtLeastFirstRowCountIsExact;
			}
			// the inputs don't need to obey the limit, we'll limit later
			inputOptions &= ~LoadingViewRequestOptions.LimitToRequestedRowCount;
			return inputMinimumRows;
		}

		protected virtual bool DoesMostWorkOnEntireInput {
			get { return false; }
		}

		public override AsyncResult<CxxViewResult> GetAtLeastFirstNRowsView(ProgressHandler currentSubTree,
			ulong minimumRows, LoadingViewRequestOptions options) {
			// Captured before any work is scheduled, so a cache hit can attach wrapped progresses
			// under the caller's progress.
			var parentProgress = ProgressService.CurrentProgress as MonitorableProgress;
			if (TryGetCachedView(currentSubTree, minimumRows, options, parentProgress,
				out AsyncResult<CxxViewResult> cachedResult, out var currentCacheGeneration)) {
				return cachedResult;
			}

			ulong inputMinimumRows = GetInputFlags(currentSubTree, minimumRows, options, out LoadingViewRequestOptions inputOptions);

			// Only an unrestricted request counts as a full view; any option flag, even with
			// MaxValue rows, does not update FullView.
			var fullViewRequested = (minimumRows == ulong.MaxValue) && (options == LoadingViewRequestOptions.None);

			LoadingViewWithInputsInput inputs = CreateInputs(currentSubTree, inputMinimumRows, inputOptions);
			// The callback runs once the input async results passed as the last argument are
			// available.
			AsyncResult<CxxViewResult> currentAsyncResult = currentSubTree.ExecuteDeferredAsyncSubOperation(inputs.FinalProgressTitle, 
				(subHandler) => {
				ulong coreRows = minimumRows;
				LoadingViewRequestOptions coreOptions = options;
				bool doesFullWorkOnEntireInput = false;
				// If the inputs are already complete anyway and the derived class does most of its
				// work on the whole input, the full result is computed now instead of a partial
				// one.
				if (!fullViewRequested && this.DoesMostWorkOnEntireInput &&
					inputMinimumRows == ulong.MaxValue && inputOptions == LoadingViewRequestOptions.None) {
					// By default, don't expect the more expensive work derived classes do to already
					// be done for the inputs so check if it can be done now
					coreRows = ulong.MaxValue;
					coreOptions = LoadingViewRequestOptions.None;
					doesFullWorkOnEntireInput = true;
				}

				Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.CheckCancel();
				CxxViewResult result = TrackerService.TrackDataTask(this.DisplayName, coreRows, () => {
					// The clone is read under its own scope and disposed when the core computation
					// returns.
					using (var dataPropertyRegistrySnapshotClone = TryCloneDataPropertyRegistrySnapshot()) {
						CxxViewResult coreResult = null;
						dataPropertyRegistrySnapshotClone.Read((IDataPropertyRegistry dataPropertyRegistry) => {
							coreResult = CreateViewCore(inputs, coreRows, coreOptions, dataPropertyRegistry);
						});
						return coreResult;
					}
				});
				// The full result goes to three places: a clone is kept for disposal, another
				// clone becomes FullView, and the result itself is cached under None/MaxValue so
				// later requests can be served from it.
				if (doesFullWorkOnEntireInput) {
					lock (lockObject) {
						toDispose.Add(result.CloneUnderlyingView());
						if (fullView != null) {
							fullView.Dispose();
						}
						this.fullView = result.CloneUnderlyingView();
					}
					TryAddToCache(coreOptions, coreRows, result, currentCacheGeneration, inputs);
				}
				// Trimming happens only on output, because the inputs were requested without the
				// limit. For example, 5000 rows with a limit of 100 gives a 100-row copy, and the
				// using block disposes the larger result afterwards.
				if (options.HasFlag(LoadingViewRequestOptions.LimitToRequestedRowCount) && (ulong)result.RowCount > minimumRows) {
					using (result) {
						result = TrackerService.TrackDataTask(this.DisplayName + " (limited)", minimumRows, () => {
							return new CxxViewResult(
								result.View.CreateLimitedCopy((uint)minimumRows, globalMethodRegistry, session,
									new List<CxxDataColumn>(result.Columns)),
								result.ResultProperties, session, globalMethodRegistry, false);
						});
					}
				}

				lock (lockObject) {
					toDispose.Add(result);
				}

				// The result is cached under the original request key as well, even when it was
				// widened to the full input.
				TryAddToCache(options, minimumRows, result, currentCacheGeneration, inputs);
				if (fullViewRequested) {
					lock (lockObject) {
						if (fullView != null) {
							fullView.Dispose();
						}
						fullView = result.CloneUnderlyingView();
					}
				}

				return result;
			}, inputs.GetAsyncResults());

			return currentAsyncResult;
		}

		/// <summary>
		/// A result is dropped if a reset happened since the request began. When an entry already
		/// exists for the same options and row count, the existing entry is kept.
		/// </summary>
		private void TryAddToCache(LoadingViewRequestOptions options, ulong minimumRows, CxxViewResult result, ulong expectedCacheGeneration, 
			LoadingViewWithInputsInput inputs) {
			lock (cache) {
				if (expectedCacheGeneration != this.cacheGeneration) {
					return;
				}

				if (!cache.TryGetValue(options, out var optionsCache)) {
					optionsCache = new SortedDictionary<ulong, CachedResult>();
					cache.Add(options, optionsCache);
				}

				if (!optionsCache.ContainsKey(minimumRows)) {
					CachedResult cached = CachedResult.Create(inputs, result, minimumRows, options);
					optionsCache.Add(minimumRows, cached);
				}
			}

		}

		/// <summary>
		/// An exact key match is returned as it is. Otherwise the first key that is at least
		/// minimumRows is used, for example keys 50, 200 and MaxValue with a request for 100 give
		/// 200. If LimitToRequestedRowCount is set, the larger result is served only when
		/// AllowLimitationForCache permits trimming, and it is trimmed to size.
		/// </summary>
		private bool TryGetCachedView(ProgressHandler currentSubTree, ulong minimumRows, LoadingViewRequestOptions options,
			MonitorableProgress parentProgress,
			out AsyncResult<CxxViewResult> cachedResult, out ulong currentCacheGeneration) {
			CachedResult found = null;
			lock (cache) {
				currentCacheGeneration = cacheGeneration;
				if (cache.TryGetValue(options, out var optionsCache)) {
					if (optionsCache.TryGetValue(minimumRows, out CachedResult exactMatch)) {
						cachedResult = exactMatch.GetCachedResult(parentProgress, currentSubTree, this.DisplayName);
						return true;
					}
					foreach (var otherMinimumRows in optionsCache) {
						if (otherMinimumRows.Key >= minimumRows) {
							found = otherMinimumRows.Value;
							break;
						}
					}
				}
			}

			// Out parameters cannot be captured by a lambda, so the generation is copied into a
			// local for the deferred callback.
			var scopedCurrentCacheGeneration = currentCacheGeneration;
			if (found == null) {
				cachedResult = null;
				return false;
			}

			bool shouldLimit = false;

			if (options.HasFlag(LoadingViewRequestOptions.LimitToRequestedRowCount)) {
				if (!this.AllowLimitationForCache(minimumRows, options)) {
					cachedResult = null;
					return false;
				}
				shouldLimit = true;
			}

			cachedResult = currentSubTree.ExecuteAsyncSubOperation(this.DisplayName, 
				(subHandler) => {
					if (!shouldLimit) {
						return found.ViewResult;
					}
					// The trimmed copy is owned by this instance and is cached with no inputs, so
					// it never gets progress wrapping.
					var toReturn = found.ViewResult.CreateLimitedCopy((uint)minimumRows, globalMethodRegistry);
					lock (lockObject) {
						toDispose.Add(toReturn);
					}
					// Probably unnecessary, but exceedingly unlikely that there will ever be a situation where we can reuse the limited cache
					TryAddToCache(options, minimumRows, toReturn, scopedCurrentCacheGeneration, null);
					return toReturn;
				});
			return true;
		}

		protected List<LoadingView> Dependencies {
			get {
				return this.dependencies;
			}
		}

		/// <summary>
		/// A direct dependency is checked first by reference, then each dependency is searched
		/// recursively; only the first match is replaced. Any replacement invalidates every cached
		/// result through Reset.
		/// </summary>
		internal sealed override bool ReplaceChildWith(LoadingView oldChild, LoadingView newChild) {
			lock (lockObject) {
				bool replacedInDependencies = false;
				for (int i = 0; i < this.dependencies.Count; i++) {
					if (ReferenceEquals(oldChild, dependencies[i])) {
						this.dependencies[i] = newChild;
						replacedInDependencies = true;
						break;
					}
				}

				if (!replacedInDependencies) {
					foreach (var dependency in this.dependencies) {
						if (dependency.ReplaceChildWith(oldChild, newChild)) {
							replacedInDependencies = true;
							break;
						}
					}
				}
				if (replacedInDependencies) {
					Reset();
				}

				return replacedInDependencies;
			}
		}

		/// <summary>
		/// Resets after predecessor changes, disposing old, unnecessary views.
		/// </summary>
		public void Reset() {
			DisposeAndClearViews();
			ResetCore();
		}

		/// <summary>
		/// Hook for derived classes to clear their own state after the views have been dropped.
		/// </summary>
		protected virtual void ResetCore() {
		}

		/// <summary>
		/// Clearing the cache and bumping the generation happen before the views are disposed, so
		/// an in-flight TryAddToCache either finds the new generation or has already finished.
		/// </summary>
		private void DisposeAndClearViews() {
			lock (this.cache) {
				this.cache.Clear();
				++this.cacheGeneration;
			}

			lock (lockObject) {
				if (fullView != null) {
					fullView.Dispose();
					fullView = null;
				}
				// Cached ViewResults are not disposed through the cache; they are released here
				// because each one was added to this list when it was created.
				if (toDispose != null) {
					foreach (var cachedResult in toDispose) {
						cachedResult.Dispose();
					}
					toDispose.Clear();
				}
			}
		}

		/// <summary>
		/// This view is disposed before its dependencies, recursively through the whole tree.
		/// </summary>
		public override void DisposeAllLoadingViews() {
			Dispose();
			foreach (LoadingView view in this.dependencies) {
				view.DisposeAllLoadingViews();
			}
		}

		protected override void Dispose(bool disposing) {
			lock (this.lockObject) {
				this.DisposeAndClearViews();
				// After this, the list is gone, so a later reset skips the disposal loop.
				this.toDispose = null;

				if (dataPropertyRegistrySnapshot != null) {
					dataPropertyRegistrySnapshot.Dispose();
					dataPropertyRegistrySnapshot = null;
				}
			}
		}

		/// <summary>
		/// A cached view plus, for full-input results, the progresses of the computation that
		/// produced it, so that a hit can show the same nested progress tree.
		/// </summary>
		private class CachedResult {
			private readonly CxxViewResult result;
			private readonly bool shouldAddCachedProgresses;
			private readonly List<MonitorableProgress> progressDependencies;
			private readonly MonitorableProgress progress;

			internal CxxViewResult ViewResult {
				get {
					return result;
				}
			}

			/// <summary>
			/// Progress wrapping is recorded only for unrestricted results with known inputs while
			/// a MonitorableProgress is current. The actual progresses of all inputs are collected
			/// in first-seen order, without duplicates.
			/// </summary>
			internal static CachedResult Create(LoadingViewWithInputsInput inputs, CxxViewResult result, ulong minimumRows, LoadingViewRequestOptions options) {
				if (minimumRows == ulong.MaxValue && options == LoadingViewRequestOptions.None && inputs != null) {
					var progress = ProgressService.CurrentProgress as MonitorableProgress;
					// Add wrapped progresses so see nice nested progresses
					if (progress != null) {
						var progressDependencies = new List<MonitorableProgress>();
						var hashSet = new HashSet<MonitorableProgress>();
						foreach (var input in inputs.GetAsyncResults()) {
							foreach (var dependency in input.GetProgresses()) {
								var actualProgress = dependency.ActualProgress;
								if (hashSet.Add(actualProgress)) {
									progressDependencies.Add(actualProgress);
								}
							}
						}
						return new CachedResult(result, true, progressDependencies, progress);
					}
				}
				return new CachedResult(result, false, null, null);
			}

			private CachedResult(CxxViewResult result, bool shouldAddCachedProgresss, List<MonitorableProgress> progressDependencies,
				MonitorableProgress progress) {
				this.result = result;
				this.shouldAddCachedProgresses = shouldAddCachedProgresss;
				this.progressDependencies = progressDependencies;
				this.progress = progress;
			}

			/// <summary>
			/// With wrapping, each recorded dependency progress is added under the caller's
			/// progress and marked finished immediately, since its work is already done.
			/// </summary>
			internal AsyncResult<CxxViewResult> GetCachedResult(MonitorableProgress parentProgress,
				ProgressHandler currentSubTree, string displayName) {
				if (parentProgress != null && shouldAddCachedProgresses) {
					foreach (var dependency in this.progressDependencies) {
						parentProgress.CreateWrappedChild(dependency).ExplicitlySetFinished();
					}
					return currentSubTree.ExecuteAsyncSubOperationWithWrappedProgress(this.progress,
						this.progressDependencies, (subHandler) => result);
				}
				return currentSubTree.ExecuteAsyncSubOperation(displayName, (subHandler) => result);
			}
		}
	}

	/// <summary>
	/// Base class for supporting input to a LoadingViewWithInputs.  Allows an unknown number of inputs
	/// in case we add filters in the future.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal abstract class LoadingViewWithInputsInput {
		/// <summary>
		/// Used as the title of the deferred operation that computes the view.
		/// </summary>
		private readonly string finalProgressTitle;

		public abstract AsyncResult[] GetAsyncResults();

		protected LoadingViewWithInputsInput(string finalProgressTitle) {
			this.finalProgressTitle = finalProgressTitle;
		}

		/// <summary>
		/// Captures the element type, so that callers can later read the inputs back as that type.
		/// </summary>
		public static LoadingViewWithInputsInput Create<T>(List<AsyncResult<T>> inputs, string finalProgressTitle) {
			return new TypedLoadingViewWithInputsInput<T>(inputs, finalProgressTitle);
		}

		private sealed class TypedLoadingViewWithInputsInput<T> : LoadingViewWithInputsInput {
			private readonly List<AsyncResult<T>> inputs;

			public TypedLoadingViewWithInputsInput(List<AsyncResult<T>> inputs, string finalProgressTitle)
				: base(finalProgressTitle) {
				this.inputs = inputs;
			}

			public override AsyncResult[] GetAsyncResults() {
				return inputs.Cast<AsyncResult>().ToArray();
			}

			/// <summary>
			/// The sequence is lazy, and each step reads an input's Result.
			/// </summary>
			public IEnumerable<T> GetInputs() {
				foreach (var input in inputs) {
					yield return input.Result;
				}
			}
		}

		/// <summary>
		/// T must match the type used in Create; a different T fails the cast.
		/// </summary>
		public IEnumerable<T> GetInputs<T>() {
			return ((TypedLoadingViewWithInputsInput<T>)this).GetInputs();
		}

		/// <summary>
		/// Throws unless exactly one input exists.
		/// </summary>
		public T GetInput<T>() {
			List<T> result = new List<T>(this.GetInputs<T>());
			if (result.Count != 1) {
				throw new InvalidOperationException("Not the expected one input");
			}
			return result[0];
		}

		/// <summary>
		/// Throws unless exactly two inputs exist; the first is returned and the second is passed
		/// out.
		/// </summary>
		public T GetTwoInputs<T>(out T input2) {
			List<T> result = new List<T>(this.GetInputs<T>());
			if (result.Count != 2) {
				throw new InvalidOperationException("Not the expected two inputs");
			}
			input2 = result[1];
			return result[0];
		}

		public string FinalProgressTitle {
			get { return finalProgressTitle; }
		}
	}
}
