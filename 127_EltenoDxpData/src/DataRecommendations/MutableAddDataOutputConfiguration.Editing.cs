using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// An abstract configuration of an output from a dataflow, to which many transformations may be applied, and may
	/// also have another configuration as its input. The initial mutable representation of the configuration.
	/// </summary>
	/// <remarks>The settings of an instance of this class can be changed, but the structure of the configuration
	/// cannot. This means that no configuration items can be added, but lower level settings may be changed.</remarks>
	internal abstract partial class MutableAddDataOutputConfiguration : IDisposable
	{
		/// <summary>
		/// Creates a unique name for a configuration.
		/// </summary>
		public delegate string UniqueNameCreator(DataManager dataManager, MutableAddDataOutputConfiguration excludeConfig, string suggestedName);

		/// <summary>
		/// An immutable representation of the action.
		/// </summary>
		/// <returns>An immutable representation.</returns>
		public abstract AddDataOutputConfiguration CreateImmutableClone();

		/// <summary>
		/// Whether the configuration creates a new table, or adds rows or columns to another via configuration.
		/// </summary>
		public abstract bool CreatesNewTable { get; }

		/// <summary>
		/// Gets a value indicating whether this configuration should be removed if the data function based data table
		/// becomes empty.
		/// </summary>
		public abstract bool ShouldBeRemovedIfEmpty { get; }


		/// <summary>
		/// Creates the target for the first configuration item.
		/// </summary>
		/// <returns></returns>
		protected abstract AddDataTarget CreateInitialTarget();

		/// <summary>
		/// Called after the first item is gone, so the implementation can fix up the root of the
		/// output; anything it must release goes into toDispose.
		/// </summary>
		protected abstract void HandleFirstConfigurationItemRemoved(IAddDataEngine engine, MutableAddDataOutputConfigurationCollection collection, UniqueNameCreator makeUniqueName, MutableConfigurationItem removedItem, DisposableCollection toDispose);

		/// <summary>
		/// Initializes a new instance of the <see cref="MutableAddDataOutputConfiguration"/> class.
		/// </summary>
		/// <param name="items">The items to add to the configuration.</param>
		/// <param name="isExcluded">Whether the output is excluded.</param>
		/// <param name="uniqueTableName">The unique table name of the configuration.</param>
		/// <param name="hasUserDefinedName">if set to <c>true</c> the user has defined unique name of the configuration.</param>
		/// <param name="isRecommended">if set to <c>true</c> the configuration is recommended.</param>
		protected MutableAddDataOutputConfiguration(IEnumerable<MutableConfigurationItem> items, bool isExcluded, string uniqueTableName, bool hasUserDefinedName, bool isRecommended)
		{
			// The list is copied, so later changes to the caller's sequence do not affect this
			// configuration.
			this.ConfigurationItems = new List<MutableConfigurationItem>(items);
			this.IsExcluded = isExcluded;
			this.UniqueTableName = uniqueTableName;
			this.HasUserDefinedName = hasUserDefinedName;
			this.IsRecommended = isRecommended;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the configuration is excluded.
		/// </summary>
		/// <remarks>Only the first configuration item in a node (or which is otherwise the root of the execution) may
		/// be excluded.</remarks>
		public bool IsExcluded { get; protected set; }

		/// <summary>
		/// Gets or sets the unique table name.
		/// </summary>
		public string UniqueTableName { get; set; }


		/// <summary>
		/// Gets or sets a value indicating whether the user has defined unique table name for this configuration.
		/// </summary>
		public bool HasUserDefinedName { get; set; }
		/// <summary>
		/// The list of items in this configuration.
		/// </summary>
		/// <value>The list of items.</value>
		public List<MutableConfigurationItem> ConfigurationItems { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="MutableAddDataOutputConfiguration"/> is empty.
		/// </summary>
		/// <value><c>true</c> if empty; otherwise, <c>false</c>.</value>
		public bool IsEmpty
		{
			get
			{
				return ConfigurationItems.Count == 0;
			}
		}

		/// <summary>
		/// Creates the target the specified position, based off the specified loading view.
		/// </summary>
		/// <param name="index">The index of the action to create the target for. The target resulting in the target created for index - 1 or <see cref="CreateInitialTarget" /> for the first item.</param>
		/// <param name="dataManager">The data manager.</param>
		/// <param name="consumerNeedsMetadata">if set to <c>true</c> the target should compute metadata.</param>
		/// <returns>The new data target.</returns>
		private AddDataTarget CreateTarget(int index, DataManager dataManager, bool consumerNeedsMetadata)
		{
			// Recursion ends at the first item, whose target comes from the configuration itself;
			// index n rebuilds the targets of all n earlier items.
			if (index == 0)
			{
				return CreateInitialTarget();
			}

			var inputTarget = CreateTarget(index - 1, dataManager, consumerNeedsMetadata);
			// The target for item n is the result of item n - 1 applied on top of its own target.
			return ConfigurationItems[index - 1].CreateTarget(dataManager, inputTarget, consumerNeedsMetadata);
		}

		/// <summary>
		/// Refers to items in <see cref="ConfigurationItems"/>.
		/// </summary>
		public int Count
		{
			get
			{
				return this.ConfigurationItems.Count;
			}
		}

		/// <summary>
		/// Inserts a new rows output.
		/// </summary>
		public void InsertAddRowsConfiguration(Pair<ReferenceCounted<AddDataInput>, CxxViewResult> inputAndOptionalMetadata, IAddDataEngine engine, int index)
		{
			this.InsertRowsOrColumns(inputAndOptionalMetadata, engine.DataManager, index,
			targetCreator => engine.CreateAddRowsAction(targetCreator, inputAndOptionalMetadata.First.Value, engine.DataManager, engine.Context.NotificationService));
		}

		/// <summary>
		/// Inserts a new columns output.
		/// </summary>
		private void InsertAddColumnsConfiguration(Pair<ReferenceCounted<AddDataInput>, CxxViewResult> inputAndOptionalMetadata, IAddDataEngine engine, int index)
		{
			this.InsertRowsOrColumns(inputAndOptionalMetadata, engine.DataManager, index,
				targetCreator => global::Elteno.Dxp.Data.Access.AddData.AddDataEngine.CreateAddColumnsActionWithRecommendedSettings(targetCreator.Invoke(true), inputAndOptionalMetadata.First.Value, engine.DataManager, engine.Context.NotificationService));
		}

		internal static bool HandleException(AddDataController controller, Exception e)
		{
            // Wrappers are removed so that the type checks below look at the actual failure.
            e = ExceptionHelper.Unwrap(e);

			while (e is AggregateException)
			{
				e = e.InnerException;
			}
			// Only cancellation, data, I/O and format errors are shown to the user; any other
			// exception is left for the caller by returning false.
			if (ExceptionHelper.IsOfType(typeof(CanceledException), e, true)
				|| ExceptionHelper.IsOfType(typeof(OperationCanceledException), e, true)
				|| ExceptionHelper.IsOfType(typeof(DataException), e, true)
				|| ExceptionHelper.IsOfType(typeof(System.IO.IOException), e, true)
				|| ExceptionHelper.IsOfType(typeof(System.Data.DataException), e, true)
				|| ExceptionHelper.IsOfType(typeof(FormatException), e, true))
			{
				controller.HandleAddDataException(e, Properties.Resources.AddData_ErrorDialogTitle, null, true);
				return true;
			}
			return false;
		}

		private void InsertRowsOrColumns(Pair<ReferenceCounted<AddDataInput>, CxxViewResult> inputAndOptionalMetadata, DataManager dataManager, int index, Func<Func<bool, AddDataTarget>, AddDataOutputAction> outputActionCreator)
		{
			// Index may equal Count, which appends at the end.
			Robustness.Validate(index <= ConfigurationItems.Count, "Index out of range.");

			// A single in-database item must become an imported one before rows or columns can be
			// combined with it.
			if (ConfigurationItems.Count == 1 && ConfigurationItems[0].Input.CurrentImportMode == AddDataInput.ImportMode.InDb)
			{
				var firstAndOnlyInput = ConfigurationItems[0];
				// Only a new-table configuration whose input can be combined may be converted;
				// anything else is rejected.
				if (!this.CreatesNewTable || !firstAndOnlyInput.Input.CanBeCombined)
				{
					throw new InvalidOperationException("Insert rows or columns not allowed.");
				}

				//an input with import mode set to indb cannot be combined, therefore we convert it automatically to a new table remove the output action
				var input = firstAndOnlyInput.Input.CreateSuitableImportedInputFromInDb();
				firstAndOnlyInput.ReplaceInput(input);
				// Passing a null target re-initializes the first item, which has no input target.
				firstAndOnlyInput.Invalidate(null, dataManager);
			}

			// The target is set only when the action creator invokes the callback, and stays null
			// if it never does.
			AddDataTarget target = null;
			var outputAction = outputActionCreator.Invoke(consumerNeedsMetadata =>
			{
				target = CreateTarget(index, dataManager, consumerNeedsMetadata);
				return target;
			});

			// The MutableConfigurationItem takes over metadata so it should be cloned
			var item = MutableConfigurationItem.CreateWithClonedInput(inputAndOptionalMetadata, outputAction, target, dataManager);
			// Items after the insertion point shift by one, so invalidation starts from the new
			// item.
			this.ConfigurationItems.Insert(index, item);

			// final invalidation
			this.Invalidate(index, dataManager);
		}


		/// <summary>
		/// Allow the user to edit on-demand settings.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="controller">The prompting service.</param>
		/// <param name="dataManager">The data manager.</param>
		public void EditOnDemandSettings(int index, AddDataController controller, DataManager dataManager)
		{
			var input = ConfigurationItems[index].Input;

			// Only on-demand inputs have settings to edit; any other mode returns without changes.
			if (input.CurrentImportMode != AddDataInput.ImportMode.OnDemand)
			{
				System.Diagnostics.Debug.Fail("Edit should not be possible.");
				return;
			}

			Action<bool> commit;

			// The commit callback is called with false on failure and true only after invalidation
			// succeeded.
			if (input.EditOnDemandSettings(controller, out commit))
			{
				var progressService = dataManager.Context.GetService<ProgressService>();

				try
				{
					progressService.ExecuteWithProgress(Resources.EditOnDemandSettingsTitle, Resources.EditOnDemandSettingsDescription, delegate
					{
						ProgressService.CurrentProgress.ForceTextLayout();

						// We need to clear input metadata manually in MutableConfigurationItem because concatenation does not increase input's reference counter as there will be other association to the input.
						ConfigurationItems[index].ClearInputMetadata();
						// Transformed inputs force reading the data, so the output is checked
						// against the edited settings.
						var isTransformation = input.GetLoadingView().IsTransformation;
						Invalidate(index, dataManager, isTransformation);
					});
				}
				catch (Exception ex)
				{
					// Rolls back the on-demand settings before the exception is passed on.
					commit(false);
					//this is actually correct regardless of how many levels up we are -- delegates to progress mechanism to
					//handle if some exception was previous thrown; note this only is impactful if something on the
					//inside of a try/finally block (e.g. below) calls into another progress operation
					throw new System.Reflection.TargetInvocationException(ex);
				}

				commit(true);
			}
		}

		/// <summary>
		/// Allow the user to edit transformations for the dataflow output.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="context">The context.</param>
		/// <param name="dataManager">The data manager.</param>
		public void EditTransformations(int index, AddDataFlowContext context, DataManager dataManager)
		{
			var input = ConfigurationItems[index].Input;

			if (!input.SupportsTransformations)
			{
				System.Diagnostics.Debug.Fail("No transformations on this input?");
				return;
			}

			var currentLoadingView = input.GetLoadingView();

			// The prompt edits a clone of the transformations, so the current view is kept intact
			// until the edit is applied.
			var promptModel = EditTransformationsModel.Create(currentLoadingView.CloneTransformations(), new SnapshotSafeImportContext(dataManager), true);

			IEnumerable<PromptRequest> RequestTransformations()
			{
				yield return new PromptRequest(promptModel);
			}

			context.AddDataController.InvokePromptingOperation(Resources.EditTransformationsTitle, Resources.EditTransformationsDescription,
				RequestTransformations, delegate(Exception ex)
				{
					// A null exception means the prompt finished; otherwise the edit was cancelled
					// or failed.
					if (ex == null)
					{
						ProgressOperation transformation = null;

						try
						{
							dataManager.Context.GetService<ProgressService>().ExecuteWithProgressOrSubtask(Resources.EditTransformationsTitle, Resources.EditTransformationsDescription, transformation ?? (transformation = delegate
							{
								ProgressService.CurrentProgress.ForceTextLayout();
								input.SetLoadingView(promptModel.LoadingView);
								this.ConfigurationItems[index].ClearInputMetadata();
								this.Invalidate(index, dataManager);
							}));
						}
						catch (Exception exception)
						{
							// On failure the old view is restored and the edited transformations
							// are released, so each set is disposed exactly once.
							input.SetLoadingView(currentLoadingView);
							promptModel.LoadingView.DisposeTransformations();

							//this is actually correct regardless of how many levels up we are -- delegates to progress
							//mechanism to handle if some exception was previous thrown; note this only is impactful if
							//something on the inside of a try/finally block (e.g. below) calls into another progress
							//operation
							throw new System.Reflection.TargetInvocationException(exception);
						}
						// The old transformations are released only after the new view is in place
						// and every later item was invalidated.
						currentLoadingView.DisposeTransformations();
					}
					else
					{
						promptModel.LoadingView.DisposeTransformations();

						//this is actually correct regardless of how many levels up we are -- delegates to progress
						//mechanism to handle if some exception was previous thrown; note this only is impactful if
						//something on the inside of a try/finally block (e.g. below) calls into another progress
						//operation
						throw new System.Reflection.TargetInvocationException(ex);
					}
				});
		}

		/// <summary>
		/// Edits the specified action.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="onCompleted">Called upon completion (or cancellation). If exception is null, operation completed successfully, otherwise it was cancelled.</param>
		public void EditAction(int index, AddDataFlowContext context, DataManager dataManager, Action<Exception> onCompleted)
		{
			var configurationItem = this.ConfigurationItems[index];
			var action = configurationItem.OutputAction;

			CxxViewResult originalView = null, addedView = null;
			var progressService = dataManager.Context.GetService<ProgressService>();

			try
			{
				progressService.ExecuteWithProgress(Resources.AddDataSummary_Edit_LoadSampleDataTitle, Resources.AddDataSummary_Edit_LoadSampleDataDescription, delegate
				{
					ProgressService.CurrentProgress.ForceTextLayout();

					// Sample rows are read from both the current target and the added input, so
					// the prompt can show values from each side.
					var target = this.CreateTarget(index, dataManager, false);
					AsyncExecutor.Execute(dataManager.Context.GetService<PromptService>(), asyncTree =>
				   {
					   var originalResult = target.GetLoadingView().GetAtLeastFirstNRowsView(asyncTree, DataRecommendationPromptModel.RowCountToComputeSampleValuesOn, LoadingViewRequestOptions.LimitToRequestedRowCount);
					   var addedResult = configurationItem.Input.GetLoadingView().GetAtLeastFirstNRowsView(asyncTree, DataRecommendationPromptModel.RowCountToComputeSampleValuesOn, LoadingViewRequestOptions.LimitToRequestedRowCount);
					   originalView = originalResult.Result;
					   addedView = addedResult.Result;
				   });
				});
			}
			catch (Exception ex)
			{
				// Errors while loading samples end the edit here, and the prompt is never shown.
				onCompleted(ex);
				return;
			}

			IEnumerable<PromptRequest> EditSettings()
			{
				ProgressService.CurrentProgress.ForceTextLayout();
				var promptModel = action.CreatePromptModel(dataManager, originalView, addedView, configurationItem.Input);
				yield return new PromptRequest(promptModel);
				// This runs only after the prompt returns, and the new settings are built from the
				// model it filled in.
				var newAction = configurationItem.OutputAction.CloneWithNewSettings(promptModel);
				configurationItem.ReplaceOutputAction(newAction);
				this.Invalidate(index, dataManager);
			}

			context.AddDataController.InvokePromptingOperation(Resources.EditProducerProgressTitle, Resources.EditProducerProgressDescription,
			EditSettings, ex => onCompleted(ex));
		}



		/// <summary>
		/// Replaces an existing input by with a new input which has the specified import mode.
		/// </summary>
		/// <param name="index">The index of the action.</param>
		/// <param name="importMode">The import mode.</param>
		/// <param name="dataDestination">The data destination, which may be ignored for on demand and embedded imports.</param>
		/// <param name="engine"></param>
		public void ChangeImportMode(int index, AddDataInput.ImportMode importMode, DataDestination dataDestination, IAddDataEngine engine)
		{
			this.ChangeImportMode(index, importMode, dataDestination, engine, false);
		}

		private void ChangeImportMode(int index, AddDataInput.ImportMode importMode, DataDestination dataDestination, IAddDataEngine engine, bool isRestart)
		{
			var item = ConfigurationItems[index];

			var input = item.Input;

			// Picking the same mode does nothing unless it is a restart, which always recreates
			// the input.
			if (!isRestart && importMode == input.CurrentImportMode)
			{
				return;
			}

			// Replacing the input resets its metadata, so later items must be invalidated.
			var newInput = input.CreateWithNewImportMode(importMode, dataDestination, isRestart);
			item.ReplaceInput(newInput);

			// Invalidate always clears IsRecommended; the flag is restored after a restart only.
			bool isRecommended = IsRecommended;  //Save it, since we currently don't want to lose the recommendation.

			// final invalidation
			var newInputNeedsDataLoad = newInput.GetLoadingView().IsTransformation;
			this.Invalidate(index, engine.DataManager, newInputNeedsDataLoad);

			if (isRestart)
			{
				IsRecommended = isRecommended; // Since invalidate will remove the recommendation.
			}
		}

		/// <summary>
		/// Changes an existing action, replacing it with one that adds rows instead.
		/// </summary>
		/// <param name="index">The index of the configuration with the action to replace.</param>
		/// <param name="engine">The engine doing the operation.</param>
		public void ChangeActionToAddRows(int index, IAddDataEngine engine)
		{
			var originalItem = ConfigurationItems[index];
			// Only a columns or replace action can be changed to rows; any other type fails the
			// check.
			Robustness.Validate((originalItem.OutputAction.AddDataOutputType == AddDataOutputType.Columns || originalItem.OutputAction.AddDataOutputType == AddDataOutputType.Replace), "Expected change from add columns or replace data.");
			var action = engine.CreateAddRowsAction(consumerNeedsMetadata =>
			{
				return CreateTarget(index, engine.DataManager, consumerNeedsMetadata);
			}, originalItem.Input, engine.DataManager, engine.Context.NotificationService);

			originalItem.ReplaceOutputAction(action);

			// final invalidation
			this.Invalidate(index, engine.DataManager);
		}

		/// <summary>
		/// Changes an existing action, replacing it with one that adds columns instead.
		/// </summary>
		/// <param name="index">The index of the configuration with the action to replace.</param>
		/// <param name="engine">The engine doing the operation.</param>
		public void ChangeActionToAddColumns(int index, IAddDataEngine engine)
		{
			var originalItem = this.ConfigurationItems[index];
			// Only a rows or replace action can be changed to columns.
			Robustness.Validate((originalItem.OutputAction.AddDataOutputType == AddDataOutputType.Rows || originalItem.OutputAction.AddDataOutputType == AddDataOutputType.Replace), "Expected change from add rows or replace data.");

			// Adding columns needs metadata of the target, so it is created with metadata
			// requested.
			var action = global::Elteno.Dxp.Data.Access.AddData.AddDataEngine.CreateAddColumnsActionWithRecommendedSettings(this.CreateTarget(index, engine.DataManager, true), originalItem.Input, engine.DataManager, engine.Context.NotificationService);

			originalItem.ReplaceOutputAction(action);

			// final invalidation
			this.Invalidate(index, engine.DataManager);
		}

		/// <summary>
		/// Changes an existing action, replacing it with one that replaces a specific data table.
		/// </summary>
		/// <param name="index">The index of the configuration with the action to replace.</param>
		/// <param name="engine">The engine doing the operation.</param>
		public virtual void ChangeActionToReplaceDataTable(int index, IAddDataEngine engine)
		{
			throw new InvalidOperationException("Attempt to change to replace data for unsupported configuration.");
		}

		/// <summary>
		/// Restarts the data loading of the input at the specified position, keeping its import mode.
		/// </summary>
		/// <param name="index">The index of the action.</param>
		/// <param name="dataDestination">The data destination.</param>
		/// <param name="addDataEngine">The engine doing the operation.</param>
		public void RestartDataLoading(int index, DataDestination dataDestination, IAddDataEngine addDataEngine)
		{
			// Reusing the current mode with a restart makes the input get recreated even though
			// the mode stays the same.
			this.ChangeImportMode(index, ConfigurationItems[index].Input.CurrentImportMode, dataDestination, addDataEngine, true);
		}

		/// <summary>
		/// Removes the configuration item at the specified position and returns its input and optional input metadata,
		/// so that they can be used by another output.
		/// </summary>
		private Pair<ReferenceCounted<AddDataInput>, CxxViewResult> HandleChangingActionToOtherOutput(MutableAddDataOutputConfigurationCollection collection, int index, IAddDataEngine engine, UniqueNameCreator makeUniqueName, bool changingToRowsOrColumns, DisposableCollection toDispose)
		{
			var removedItem = ConfigurationItems[index];
			// A reference is taken before the item is disposed, so the input outlives the removed
			// item.
			var potentiallyConvertedInput = removedItem.CloneInput();
			var inputMetadata = removedItem.CloneInputMetadata();
			// The cloned metadata is released when the caller's collection is disposed, unless a
			// new owner clones it first.
			toDispose.Add(inputMetadata);
			removedItem.Dispose();
			ConfigurationItems.RemoveAt(index);

			// The original import mode is read from the removed item, whose input is still
			// reachable through the cloned reference.
			if (changingToRowsOrColumns && removedItem.Input.CurrentImportMode == AddDataInput.ImportMode.InDb)
			{
				var convertedInput = new ReferenceCounted<AddDataInput>(potentiallyConvertedInput.Value.CreateSuitableImportedInputFromInDb());
				potentiallyConvertedInput.DecreaseReferenceCount();
				potentiallyConvertedInput = convertedInput;
				// Metadata of the in-database input does not match the converted input, so it is
				// not passed on.
				inputMetadata = null;
			}

			var actualInput = potentiallyConvertedInput.Value;
			// The caller's reference is dropped when its collection is disposed, and unused parts
			// are removed only when this was the last reference.
			toDispose.Add(new DisposableAction(() =>
			{
				if (potentiallyConvertedInput.DecreaseReferenceCount())
				{
					actualInput.RemoveUnused();
				}
			}));

			// Removing the first item changes the root of the output, which the subclass must
			// handle.
			if (index == 0)
			{
				HandleFirstConfigurationItemRemoved(engine, collection, makeUniqueName, removedItem, toDispose);
			}

			// Items that followed the removed one now sit at the same index and need new targets.
			this.Invalidate(index, engine.DataManager);
			return new Pair<ReferenceCounted<AddDataInput>, CxxViewResult>(potentiallyConvertedInput, inputMetadata);
		}

		/// <summary>
		/// Invalidates the items from the specified position and onwards.
		/// </summary>
		/// <param name="index">The index of the first item to invalidate.</param>
		/// <param name="dataManager">The data manager.</param>
		/// <param name="forceReadingData">If set to <c>true</c> force reading of data to verify output.</param>
		internal void Invalidate(int index, DataManager dataManager, bool forceReadingData = false)
		{
			for (int i = index; i < ConfigurationItems.Count; i++)
			{
				var item = ConfigurationItems[i];
				// Metadata is requested if this item or any later one needs input data to find
				// configuration issues.
				bool consumerNeedsMetadata = ConfigurationItems.Skip(i).Any(other => other.OutputAction.IsDependentOnInputDataForConfigurationIssues());
				var target = CreateTarget(i, dataManager, consumerNeedsMetadata);
				item.Invalidate(target, dataManager, forceReadingData);
			}

			// Any change to the steps means the configuration no longer matches the
			// recommendation.
			IsRecommended = false;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the configuration is recommended.
		/// </summary>
		public bool IsRecommended { get; set; }

		/// <summary>
		/// Disposes this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the configuration items.
		/// </summary>
		/// <param name="disposing">Whether called from <see cref="Dispose()"/>.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (var item in ConfigurationItems)
				{
					item.Dispose();
				}
			}
		}
	}
}
