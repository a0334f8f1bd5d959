/*
 * Provides a loading view that applies one transformation to a single input view, forming a chain
 * back to a source view. Many members delegate to the input: the source view, the origin column
 * name and loading exceptions. Transformation counting, listing, cloning and disposal all recurse
 * down the chain. Subclasses supply the clone and the actual view creation. The base wraps that
 * creation in a progress subtask and records the execution info the subclass reports.
 */
namespace Elteno.Dxp.Data
{

	using System;
	using System.Collections.Generic;
	using Elteno.Dxp.Data.AsyncImport;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Persistence;
	using Elteno.Dxp.Data.Transformations;
	using Elteno.Dxp.Framework.ApplicationModel;

	internal abstract class TransformationLoadingView : LoadingViewWithInputs
	{
		protected TransformationLoadingView(
			LoadingView input,
			DataTransformation transformation,
			CxxSession session,
			GlobalMethodRegistry globalMethodRegistry,
			IDataPropertyRegistry dataPropertyRegistry,
			IPendingViewRequestsTrackerService trackerService)
			: base(new List<LoadingView> { input }, globalMethodRegistry, dataPropertyRegistry, session, trackerService)
		{
			this.Transformation = transformation;
			this.Session = session;
			this.GlobalMethodRegistry = globalMethodRegistry;
		}

		protected sealed override string DisplayName
		{
			get { return this.Transformation.DescriptiveName; }
		}

		protected sealed override bool AllowLimitationForCache(ulong minimumRows, LoadingViewRequestOptions options)
		{
			return true;
		}

		public override string? SuggestedOriginColumnName
		{
			get { return this.Input.SuggestedOriginColumnName; }
		}

		public override bool TryGetAddRowsOriginColumn(out String columnName)
		{
			columnName = null;
			return false;
		}

		public sealed override bool IsTransformation
		{
			get
			{
				return true;
			}
		}

		public sealed override int TransformationCount
		{
			get
			{
				// Adds one per link in the chain; two transformations over an input counting 0
				// give 2.
				return this.Input.TransformationCount + 1;
			}
		}

		public LoadingView Input
		{
			get
			{
				return this.Dependencies[0];
			}
		}

		public DataTransformation Transformation { get; }

		public override LoadingView SourceLoadingView
		{
			get
			{
				return this.Input.SourceLoadingView;
			}
		}

		protected CxxSession Session { get; }

		protected GlobalMethodRegistry GlobalMethodRegistry { get; }

		public sealed override LoadingView CloneTransformations()
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			// Clones the input chain first, then builds this link on the cloned input with a
			// cloned transformation, then copies the cache and execution info onto the clone.
			TransformationLoadingView clonedView = this.CloneTransformationsCore(this.Input.CloneTransformations(), this.Transformation.Clone(),
				this.LiveDataPropertyRegistry);
			this.CloneCacheTo(clonedView);
			this.CloneDataExecutionInfoTo(clonedView);
			return clonedView;
		}

		protected abstract TransformationLoadingView CloneTransformationsCore(
			LoadingView clonedInput,
			DataTransformation clonedTransformation,
			IDataPropertyRegistry dataPropertyRegistry);

		public sealed override void DisposeTransformations()
		{
			// Disposes this link before walking down to the input.
			this.Dispose();
			this.Input.DisposeTransformations();
		}

		protected override bool NeedsAllInputDataForSample(ProgressHandler currentSubTree, LoadingViewRequestOptions options)
		{
			// Starts true and is cleared by only two combinations: rows mapped to different rows
			// while arbitrary row values are allowed, or a column mapping while the columns option
			// is set. Any other mapping requests all input data. The mapping is read against a
			// snapshot of the property registry.
			bool containsAllRows = true;
			using (DataPropertyRegistrySnapshot dataPropertyRegistryClone = this.TryCloneDataPropertyRegistrySnapshot())
			{
				dataPropertyRegistryClone.Read(dataPropertyRegistry =>
				{
					InputRowMapTo mapping = Transformation.GetRowMapping(currentSubTree, Input, Session, GlobalMethodRegistry, dataPropertyRegistry);

					// For some really quick transforms it doesn't make any difference if you request all the rows so better to request them then 
					// than doing another request later
					if ((mapping == InputRowMapTo.DifferentRow && options.HasFlag(LoadingViewRequestOptions.AllowArbitraryRowValues)) ||
						(mapping == InputRowMapTo.Columns && options.HasFlag(LoadingViewRequestOptions.AllowFudgingColumnsOutOnThisOne)))
					{
						containsAllRows = false;
					}
				});

				return containsAllRows;
			}
		}

		protected sealed override void GetTransformationsCore(List<TransformationLoadingView> transformations)
		{
			// The input's transformations come first, so the list runs from the one nearest the
			// source to this one. ProducerReadyResult uses element 0 to find the source view.
			transformations.AddRange(this.Input.GetTransformations());
			transformations.Add(this);
		}

		public sealed override bool TryGetDataLoadingException(out System.Exception? exception)
		{
			return this.Input.TryGetDataLoadingException(out exception);
		}

		public override void SetDataLoadingExceptionCallback(Action onExceptionCallback)
		{
			this.Input.SetDataLoadingExceptionCallback(onExceptionCallback);
		}

		protected override void ResetCore()
		{
			// Resetting clears only this link's execution info.
			this.ResetDataExecutionInfo();
		}

		protected sealed override CxxViewResult? CreateViewCore(LoadingViewWithInputsInput inputs, ulong minimumRows, LoadingViewRequestOptions options,
			IDataPropertyRegistry dataPropertyRegistry)
		{
			CxxViewResult? result = null;
			// The local needs an initial value because it is assigned inside the lambda and read
			// after it. It is stored together with minimumRows once the subtask returns.
			DataExecutionInfo newExecutionInfo = DataExecutionInfo.CreateEmpty();
			ProgressService.CurrentProgress.ExecuteSubtask(Properties.Resources.ProgressForLoadingViewTransformation, () =>
			{
				result = this.CreateViewCore(inputs, minimumRows, options, dataPropertyRegistry, out newExecutionInfo);
			});
			this.SetDataExecutionInfo(newExecutionInfo, minimumRows);
			return result;
		}

		protected abstract CxxViewResult? CreateViewCore(LoadingViewWithInputsInput input, ulong minimumRows, LoadingViewRequestOptions options, IDataPropertyRegistry dataPropertyRegistry, out DataExecutionInfo notifications);
	}
}
