using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.AsyncImport;

namespace Elteno.Dxp.Data.DataRecommendations
{
	internal abstract partial class MutableAddDataOutputConfiguration
	{
		/// <summary>
		/// Information about a configuration item, of which there could be multiple in a single
		/// dataflow configuration.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "IDisposable handles this on the MutableAddDataOutputConfiguration to make it easy to dispose and forget")]
		internal sealed class MutableConfigurationItem : IDisposable
		{
			/// <summary>
			/// The input and loading view are shared through reference counts; each item holds one
			/// reference of each.
			/// </summary>
			private ReferenceCounted<AddDataInput> input;
			private ReferenceCounted<LoadingView> loadingView;
			private AddDataOutputAction outputAction;
			private ICollection<IDependentComponent> hardDependencies;
			private CxxViewResult inputMetadata;
			private CxxViewResult metadata;
			private DataExecutionInfo configurationIssues;


			private MutableConfigurationItem(ReferenceCounted<AddDataInput> input, ReferenceCounted<LoadingView> loadingView, AddDataOutputAction outputAction, ICollection<IDependentComponent> hardDependencies, CxxViewResult inputMetadata, CxxViewResult metadata, DataExecutionInfo configurationIssues)
			{
				this.input = input;
				this.loadingView = loadingView;
				this.outputAction = outputAction;
				this.hardDependencies = hardDependencies;
				this.inputMetadata = inputMetadata;
				this.metadata = metadata;
				this.configurationIssues = configurationIssues;
			}

			private MutableConfigurationItem(ReferenceCounted<AddDataInput> input, CxxViewResult inputMetadata, AddDataOutputAction outputAction, AddDataTarget target, DataManager dataManager)
			{
				this.input = input;
				this.outputAction = outputAction;
				this.inputMetadata = inputMetadata;

				this.InitializeNonDataLoadingNeededInfo(target, dataManager);
			}


			/// <summary>
			/// Creates an immutable clone of this item, which if replacing this may undergo
			/// invalidation until the correct state is achieved.
			/// </summary>
			/// <returns>An immutable clone.</returns>
			public AddDataOutputConfiguration.ConfigurationItem CreateImmutableClone()
			{
				// Immutable clones share these references; the immutable item adds its own counts.
				return AddDataOutputConfiguration.ConfigurationItem.CloneFromMutable(this.input, this.loadingView, this.outputAction, this.hardDependencies, this.inputMetadata, this.metadata, this.configurationIssues);
			}

			/// <summary>
			/// Creates a mutable item by cloning the input and action of an immutable one.
			/// </summary>
			/// <param name="input">The input of an immutable item.</param>
			/// <param name="loadingView">The loading view of an immutable item.</param>
			/// <param name="outputAction">The action of an immutable item.</param>
			/// <param name="hardDependencies">The hard dependencies of an immutable item.</param>
			/// <param name="inputMetadata">The optional input metadata of an immutable item.</param>
			/// <param name="metadata">The optional resulting metadata of an immutable item.</param>
			/// <param name="configurationIssues">The optional configuration issues of an immutable item.</param>
			/// <returns>A clone of the input of the immutable item.</returns>
			public static MutableConfigurationItem CloneFromImmutable(ReferenceCounted<AddDataInput> input, ReferenceCounted<LoadingView> loadingView, AddDataOutputAction outputAction, ICollection<IDependentComponent> hardDependencies, CxxViewResult inputMetadata, CxxViewResult metadata, DataExecutionInfo configurationIssues)
			{
				// The mutable item takes its own references, so the immutable item keeps its own
				// as well.
				input.IncreaseReferenceCount();
				loadingView.IncreaseReferenceCount();
				inputMetadata?.CloneUnderlyingView();
				metadata?.CloneUnderlyingView();
				return new MutableConfigurationItem(input, loadingView, outputAction, hardDependencies, inputMetadata, metadata, configurationIssues);
			}

			/// <summary>
			/// Creates a new mutable item which takes ownership of the input and action.
			/// </summary>
			/// <param name="input">The input of the new item, i.e. an immutable representation of the view.</param>
			/// <param name="outputAction">The action describing how the output of this item. Grants ownership.</param>
			/// <param name="target">The target for this item. Only the target's loading view will be cloned.</param>
			/// <param name="dataManager">The data manager.</param>
			/// <returns>A new item.</returns>
			public static MutableConfigurationItem Create(AddDataInput input, AddDataOutputAction outputAction, AddDataTarget target, DataManager dataManager)
			{
				// A freshly wrapped input starts with the single reference owned by this item.
				var item = new MutableConfigurationItem(new ReferenceCounted<AddDataInput>(input), null, outputAction, target, dataManager);
				return item;
			}

			/// <summary>
			/// Creates a new mutable item which takes over metadata.
			/// </summary>
			public static MutableConfigurationItem CreateWithClonedInput(Pair<ReferenceCounted<AddDataInput>, CxxViewResult> inputAndOptionalMetadata, AddDataOutputAction outputAction, AddDataTarget target, DataManager dataManager)
			{
				var input = inputAndOptionalMetadata.First;
				// The item takes its own reference; the caller keeps and still releases the one it
				// passed in.
				input.IncreaseReferenceCount();
				var inputMetadata = inputAndOptionalMetadata.Second;
				// The item keeps its own copy of the metadata view, since the caller disposes the
				// passed metadata.
				inputMetadata?.CloneUnderlyingView();

				var item = new MutableConfigurationItem(input, inputMetadata, outputAction, target, dataManager);

				return item;
			}

			/// <summary>
			/// Gets the input of this item.
			/// </summary>
			/// <remarks>Retains ownership of the input.</remarks>
			/// <value>The input.</value>
			public AddDataInput Input
			{
				get
				{
					return this.input.Value;
				}
			}

			/// <summary>
			/// Clones the input, incrementing the reference counter.
			/// </summary>
			/// <returns>The input after incrementing the reference counter.</returns>
			public ReferenceCounted<AddDataInput> CloneInput()
			{
				this.input.IncreaseReferenceCount();
				return this.input;
			}

			/// <summary>
			/// Clones the input metadata, if any is present.
			/// </summary>
			/// <returns>A new loading view, or null if there is no loading view to clone.</returns>
			public CxxViewResult CloneInputMetadata()
			{
				return this.inputMetadata?.CloneUnderlyingView();
			}

			/// <summary>
			/// Creates a target based off this item for the specified data manager. 
			/// <para>This is useful for making an input loading view for the next item, if any.</para>
			/// <para>This will invoke async operations if needed to get metadata if <paramref name="consumerNeedsMetadata"/> is true.</para>
			/// </summary>
			/// <param name="dataManager">The data manager to use for generating the loading view.</param>
			/// <param name="target">The target that the output of this item operates on.</param>
			/// <param name="consumerNeedsMetadata">Whether the next element needs metadata about the result, thus requiring computation if this element's action requires metadata about the input.</param>
			/// <returns></returns>
			public AddDataTarget CreateTarget(DataManager dataManager, AddDataTarget target, bool consumerNeedsMetadata)
			{
				ApplicationThread.ValidateCurrentThreadIsApplicationThread();

				// Non-short-circuit AND; both sides are plain booleans, so this gives the same
				// result as &&.
				if(this.metadata == null & consumerNeedsMetadata)
				{
					// If this item does not have resulting metadata, but is required to have according to consumerNeedsMetadata ->  recompute resulting metadata
					this.ReadInputAndActionMetadata(target, dataManager, true);
				}

				// The target shares this item's loading view and metadata without taking extra
				// references.
				return new OutputActionTarget(this.loadingView.Value, this.metadata, this.hardDependencies);
			}

			/// <summary>
			/// Gets the output action.
			/// </summary>
			public AddDataOutputAction OutputAction
			{
				get
				{
					return this.outputAction;
				}
			}

			/// <summary>
			/// Replaces the output action for this item with a new one, invalidating any metadata.
			/// </summary>
			/// <param name="outputAction">The new action.</param>
			public void ReplaceOutputAction(AddDataOutputAction outputAction)
			{
				this.outputAction = outputAction;
				// The old metadata described the old action's result, so it is disposed.
				this.metadata?.Dispose();
				this.metadata = null;
			}

			/// <summary>
			/// Replaces the input for this item and resets all metadata.
			/// </summary>
			/// <param name="newInput">The new input.</param>
			public void ReplaceInput(AddDataInput newInput)
			{
				this.DisposeInput();
				// The old input is released first, so a shared input loses only this item's
				// reference.
				this.input = new ReferenceCounted<AddDataInput>(newInput);
				this.ClearInputMetadata();
			}

			private void DisposeInput()
			{
				var input = this.Input;
				// Unused parts of the input are removed only when this was the last reference.
				if (this.input.DecreaseReferenceCount())
				{
					input.RemoveUnused();
				}
			}

			/// <summary>
			/// Invalidates the loading view and any metadata, e.g. when the input has been replaced.
			/// </summary>
			/// <param name="target">The new target for this item.</param>
			/// <param name="forceReadingData">If set to <c>true</c> force reading of data to verify output.</param>
			/// <param name="dataManager">The data manager.</param>
			public void Invalidate(AddDataTarget target, DataManager dataManager, bool forceReadingData = false)
			{
				// Drops this item's reference before a new loading view is created for the new
				// target.
				this.loadingView.DecreaseReferenceCount();

				this.InitializeNonDataLoadingNeededInfo(target, dataManager);

				this.ReadInputAndActionMetadata(target, dataManager, forceReadingData);
			}

			/// <summary>
			/// Clears specific input tied metadata that should be cleared when the input is edited e.g. by on demand settings (which uses same loading view in replace and combine with concatenation case).
			/// </summary>
			public void ClearInputMetadata()
			{
				this.inputMetadata?.Dispose();
				this.inputMetadata = null;

				this.metadata?.Dispose();
				this.metadata = null;
			}

			private void ReadInputAndActionMetadata(AddDataTarget target, DataManager dataManager, bool forceReadingData)
			{
				this.metadata?.Dispose();
				this.metadata = null;

				// Without a forced read, actions that need no input data skip metadata;
				// CreateTarget computes it later when a consumer asks for it.
				if (!forceReadingData && !this.OutputAction.IsDependentOnInputDataForConfigurationIssues())
				{
					//in this case we don't need to read the data and determine the metadata. We will lazily (and when needed) read the metadata in case the next output needs it.
					return;
				}

				// Input metadata is kept between invalidations and read again only after it was
				// cleared.
				if (this.inputMetadata == null)
				{
					var promptService = dataManager.Context.GetService<PromptService>();

					// Read input metadata
					this.inputMetadata = AsyncExecutor.Execute(promptService, (AsyncTree tree) => this.Input.GetLoadingView().GetMetadata(tree)).CloneUnderlyingView();
				}

				// A null target gives null target metadata, as is the case for the first item.
				this.metadata = this.OutputAction.ComputeMetadataAndConfigurationIssues(this.inputMetadata, target?.Metadata, dataManager, out this.configurationIssues);
			}

			/// <summary>
			/// Initializes non data loading needed info.
			/// </summary>
			/// <param name="target">The target to add as hard dependency if any.</param>
			/// <param name="dataManager">The data manager.</param>
			private void InitializeNonDataLoadingNeededInfo(AddDataTarget target, DataManager dataManager)
			{
				// The input is always a hard dependency; the target is added only when present.
				var builder = new ImmutableListBuilder<IDependentComponent>(new IDependentComponent[] { this.input.Value });
				if (target != null)
				{
					builder.Add(target);
				}
				this.hardDependencies = builder.Build();

				// If the resulting view is not needed now it will be lazily computed
				this.loadingView = new ReferenceCounted<LoadingView>(this.outputAction.CreateLoadingView(this.input.Value.GetLoadingView(), target?.GetLoadingView(), dataManager));
				// Issues are reset here and are filled in only when metadata is computed.
				this.configurationIssues = DataExecutionInfo.CreateEmpty();
			}

			internal void InitialResetLoadingViewForReplaceDataSourceWithTransformations(DataManager dataManager)
			{
				Robustness.Validate(this.OutputAction is ReplaceDataSourceAction, "Expected replace data source action");
				Robustness.Validate(this.inputMetadata == null, "Expected no input metadata"); //since target for initial config item is null
				Robustness.Validate(this.metadata == null, "Expected no result metadata");
				// The view must hold only the constructor's reference, so decreasing the count
				// releases it before it is rebuilt.
				Robustness.Validate(this.loadingView.DecreaseReferenceCount(), "Expected no other references to loading view."); // Should freshly have been created by the constructor without any other association
				this.loadingView = new ReferenceCounted<LoadingView>(this.OutputAction.CreateLoadingView(this.input.Value.GetLoadingView(), null, dataManager)); // re-create based on new input
			}

			/// <summary>
			/// Disposes this object.
			/// </summary>
			public void Dispose()
			{
				// Dropping references instead of disposing outright leaves shared inputs and views
				// to their other owners.
				this.DisposeInput();
				this.loadingView.DecreaseReferenceCount();
				this.inputMetadata?.Dispose();
				this.metadata?.Dispose();
			}

		}
	}
}
