/*
 * Holds the chain of loading views behind a table's data transformations and edits it: insert,
 * reconfigure, remove, or swap adjacent transformations. Each edit runs against a cloned chain. If
 * it fails, the clone is discarded and the original restored; if it succeeds, the original's
 * transformations are disposed. Inserting and reconfiguring go through PromptTransformation, which
 * reads the input metadata and either shows the transformation's prompt, applies a supplied
 * override, or connects the transformation to a deferred reader over its input. Every successful
 * edit ends by recomputing the chain's metadata.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// LoadingView is the top of a chain in which each TransformationLoadingView wraps its Input.
	/// The transformation at index i sits on a node whose TransformationCount is i + 1.
	/// </summary>
	internal class EditTransformationsModel
	{
		private readonly bool isEditingSource;
		/// <summary>
		/// Used only to find a TypeId for transformations created without one.
		/// </summary>
		private readonly LicensedDataTransformationRegistry transformationRegistry;
		/// <summary>
		/// Also exposed as ServiceProvider. It supplies the prompt service used for prompting and
		/// async execution.
		/// </summary>
		private readonly SnapshotSafeImportContext importContext;

		private EditTransformationsModel(LoadingView loadingView, SnapshotSafeImportContext importContext, bool isEditingSource,
			bool showTableSelector)
		{
			LoadingView = loadingView;
			this.isEditingSource = isEditingSource;
			ShowTableSelector = showTableSelector;
			InsertionTable = null;
			// The registry comes from the import context's services and is fetched once, here.
			transformationRegistry = importContext.GetService<LicensedDataTransformationRegistry>();
			this.importContext = importContext;
		}

		public static EditTransformationsModel Create(LoadingView loadingView, SnapshotSafeImportContext importContext, bool isEditingSource)
		{
			return new EditTransformationsModel(loadingView, importContext, isEditingSource, false);
		}

		/// <summary>
		/// LoadingView starts as null. It must be assigned before any edit method runs, since every
		/// edit reads LoadingView first.
		/// </summary>
		public static EditTransformationsModel CreateForInsertOnTopOfTable(SnapshotSafeImportContext importContext)
		{
			return new EditTransformationsModel(null, importContext, false, true);
		}

		public LoadingView LoadingView { get; set; }

		public IServiceProvider ServiceProvider
		{
			get { return importContext; }
		}

		public bool IsEditingSource
		{
			get { return isEditingSource; }
		}

		public DataTable InsertionTable { get; set; }
		public bool ShowTableSelector { get; }

		internal void AddPreconfiguredTransformation(DataTransformation transformation)
		{
			// The index equals the current count, so the transformation goes on top of the chain.
			// The empty override skips any dialog while still using the view built by the prompt
			// model.
			InsertAndConfigureTransformation(transformation, LoadingView.TransformationCount, _ => { });
		}

		internal void InsertAndConfigureTransformation(DataTransformation transformation, int index)
		{
			InsertAndConfigureTransformation(transformation, index, null);
		}

		private void InsertAndConfigureTransformation(DataTransformation transformation, int index, Action<TransformationPromptModel> promptOverride)
		{
			// Looks up a TypeId by the exact runtime type. The first matching factory wins; if
			// none matches, TypeId stays null.
			if (transformation.TypeId == null)
			{
				foreach (DataTransformationFactory factory in transformationRegistry.DataTransformations)
				{
					if (factory.DataTransformationType == transformation.GetType())
					{
						transformation.TypeId = factory.TypeId;
						break;
					}
				}
			}

			CloneLoadingViewAndExecuteWithRollbackOnException(() =>
			{
				LoadingView subtreeToPromptFor = LoadingView;
				// Walks down until the node has at most index transformations. For example, with 3
				// transformations and index 1: counts 3 and 2 exceed 1, so the walk stops at the
				// count-1 node and the new transformation becomes index 1.
				while (subtreeToPromptFor.TransformationCount > index)
				{
					subtreeToPromptFor = ((TransformationLoadingView)subtreeToPromptFor).Input;
				}

				TransformationLoadingView replacementSubtree = PromptTransformation(subtreeToPromptFor, transformation, importContext, promptOverride);
				// If no walk happened, the new view becomes the top. Otherwise it is spliced in
				// place of the subtree inside the cloned chain.
				if (subtreeToPromptFor == LoadingView)
				{
					LoadingView = replacementSubtree;
				}
				else
				{
					LoadingView.ReplaceChildWith(subtreeToPromptFor, replacementSubtree);
				}
				// Any exception here also triggers the rollback in the surrounding wrapper.
				ExecuteForMetadata();
			});
		}

		internal void ConfigureTransformation_UNIT_TEST(int transformationIndex, Action<TransformationPromptModel> configure)
		{
			ConfigureTransformation(transformationIndex, configure);
		}

		internal void ConfigureTransformation(int transformationIndex)
		{
			ConfigureTransformation(transformationIndex, null);
		}

		private void ConfigureTransformation(int transformationIndex, Action<TransformationPromptModel> promptOverride)
		{
			CloneLoadingViewAndExecuteWithRollbackOnException(() =>
			{
				TransformationLoadingView transformationToConfig = GetTransformation(transformationIndex);

				// The existing transformation object is prompted again on its original input,
				// producing a new view.
				TransformationLoadingView replacementSubtree = PromptTransformation(transformationToConfig.Input, transformationToConfig.Transformation, importContext, promptOverride);
				if (transformationToConfig == LoadingView)
				{
					LoadingView = replacementSubtree;
				}
				else
				{
					LoadingView.ReplaceChildWith(transformationToConfig, replacementSubtree);
				}

				// The old node is disposed only after it has been detached from the chain.
				transformationToConfig.Dispose();

				ExecuteForMetadata();
			});
		}

		internal void RemoveTransformation(int transformationIndex)
		{
			CloneLoadingViewAndExecuteWithRollbackOnException(() =>
			{
				TransformationLoadingView transformationToRemove = GetTransformation(transformationIndex);

				// Removing the top makes its input the new top. Otherwise the input takes the
				// removed node's place.
				if (LoadingView == transformationToRemove)
				{
					LoadingView = transformationToRemove.Input;
				}
				else
				{
					LoadingView.ReplaceChildWith(transformationToRemove, transformationToRemove.Input);
				}

				transformationToRemove.Dispose();
				ExecuteForMetadata();
			});
		}

		internal void MoveTransformation(int transformationIndex, int delta)
		{
			Robustness.Validate(delta == 1 || delta == -1, "Invalid delta, must be 1 or -1");
			int otherIndex = transformationIndex + delta;
			int transCount = LoadingView.TransformationCount;
			// Moves off either end are ignored silently. For example, with 3 transformations,
			// index 2 with delta +1 gives 3, so nothing happens.
			if (transformationIndex < 0 || transformationIndex >= transCount || otherIndex < 0 || otherIndex >= transCount)
			{
				return;
			}
			CloneLoadingViewAndExecuteWithRollbackOnException(() =>
			{
				// Picks the upper node of the pair. With index 1 and delta -1, first is index 1
				// and second is its input, index 0. With delta +1, first is index + 1.
				TransformationLoadingView firstTransToSwap = delta == 1 ? GetTransformation(transformationIndex + delta) : GetTransformation(transformationIndex);
				var secondTransToSwap = (TransformationLoadingView)firstTransToSwap.Input;

				// Both views are rebuilt, not reused. The upper transformation now reads from the
				// lower one's input, and the lower transformation is placed on top of it.
				TransformationLoadingView replacementForFirst = firstTransToSwap.Transformation.CreateLoadingView(secondTransToSwap.Input, importContext);
				TransformationLoadingView replacementForSecond = secondTransToSwap.Transformation.CreateLoadingView(replacementForFirst, importContext);

				if (firstTransToSwap == LoadingView)
				{
					LoadingView = replacementForSecond;
				}
				else
				{
					LoadingView.ReplaceChildWith(firstTransToSwap, replacementForSecond);
				}

				// The two old nodes are disposed after they are no longer referenced by the chain.
				firstTransToSwap.Dispose();
				secondTransToSwap.Dispose();

				ExecuteForMetadata();
			});
		}

		private void ExecuteForMetadata()
		{
			// Waits for the chain's metadata through the prompt service. The result is discarded,
			// but errors surface to the caller.
			AsyncExecutor.Execute<CxxViewResult>(importContext.PromptService, LoadingView.GetMetadata);
		}

		private TransformationLoadingView GetTransformation(int transformationIndex)
		{
			// Requires LoadingView to be a transformation node. For an index at or above the
			// count, the loop never runs and the top is returned.
			var candidate = (TransformationLoadingView)LoadingView;
			while (candidate.TransformationCount - 1 > transformationIndex)
			{
				candidate = (TransformationLoadingView)candidate.Input;
			}
			return candidate;
		}

		private void CloneLoadingViewAndExecuteWithRollbackOnException(Action action)
		{
			LoadingView originalChain = LoadingView;
			// The action edits the clone, so the original chain stays intact until the edit
			// succeeds.
			LoadingView = LoadingView.CloneTransformations();
			try
			{
				action();
			}
			catch
			{
				// On failure, the clone's transformations are disposed, the original is restored,
				// and the exception is rethrown.
				LoadingView.DisposeTransformations();
				LoadingView = originalChain;
				throw;
			}
			originalChain.DisposeTransformations();
		}

		private static TransformationLoadingView PromptTransformation(LoadingView inputView, DataTransformation transformation,
			SnapshotSafeImportContext importContext, Action<TransformationPromptModel> promptOverride)
		{
			PromptService promptService = importContext.PromptService;
			// Input metadata is computed first. Both the prompt model and the fallback reader are
			// built from it.
			CxxViewResult inputMeta = AsyncExecutor.Execute<CxxViewResult>(promptService, inputView.GetMetadata);

			TransformationPromptModel prompt;
			if (transformation.TryCreateLoadingViewPromptModel(importContext, inputView, inputMeta, out prompt))
			{
				if (promptOverride == null)
				{
					try
					{
						// A replacement prompt model takes precedence over the prompt itself.
						// Cancel on either throws PromptCanceledException.
						if (prompt.ReplacementPromptModel != null)
						{
							if (promptService.Prompt(prompt.ReplacementPromptModel.PromptModel) == PromptResult.Cancel)
								throw new PromptCanceledException();
						}
						else
							if (promptService.Prompt(prompt) == PromptResult.Cancel)
								throw new PromptCanceledException();
					}
					catch (Exception)
					{
						// The view prepared by the prompt model is disposed on cancel or any other
						// error, then the exception propagates.
						prompt.TransformationView.Dispose();
						throw;
					}

					return prompt.TransformationView;
				}

				// Tests and preconfigured inserts use this path. The override is called with the
				// prompt model, and its prepared view is returned without showing a dialog.
				promptOverride(prompt);
				return prompt.TransformationView;
			}

			using (var inputReader = new LoadingViewReader(inputView, promptService, inputMeta))
			{
				// Connects the transformation to a reader over its input with prompting
				// disallowed, and releases the connection straight away. Only then is the loading
				// view created.
				promptService.ExecuteInPromptMode(PromptMode.NotAllowed, () =>
				{
					using (transformation.Connect(importContext, inputReader))
					{
					}
				});
			}

			return transformation.CreateLoadingView(inputView, importContext);
		}

		/// <summary>
		/// Presents the input's columns from its metadata without running the full view. Rows are
		/// computed only on the first MoveNext.
		/// </summary>
		private sealed class LoadingViewReader : DataRowReader
		{
			private readonly LoadingView loadingView;
			private DataRowReader reader;
			private readonly DisposableCollection disposableCollection;
			private readonly ImmutableList<DataRowReaderColumn> columns;
			private readonly ResultProperties resultProperties;
			private readonly PromptService promptService;

			public LoadingViewReader(LoadingView loadingView, PromptService promptService, CxxViewResult inputMeta)
			{
				this.loadingView = loadingView;
				disposableCollection = new DisposableCollection();
				this.promptService = promptService;

				ImmutableListBuilder<DataRowReaderColumn> columnBuilder = new ImmutableListBuilder<DataRowReaderColumn>();
				foreach (CxxDataColumn col in inputMeta.Columns)
				{
					var colProps =
						new DataColumnProperties(new Data.DataProperties.WrappedPropertyContainer(col.Properties));
					// Each column gets a placeholder cursor for its data type. The placeholder is
					// bound to the real cursor once a reader exists.
					DataValueCursor cursor = colProps.DataType.Accept(new LateInitializingPropagationCursorCreator());

					columnBuilder.Add(new DataRowReaderColumn(colProps.Name, colProps.DataType, colProps, cursor, col.ColumnOrigin));
				}
				columns = columnBuilder.Build();

				// The result properties are cloned, so this reader holds its own copy.
				resultProperties = inputMeta.ResultProperties.Clone();
			}

			protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
			{
				return columns;
			}

			protected override ResultProperties GetResultPropertiesCore()
			{
				return resultProperties;
			}

			protected override bool MoveNextCore()
			{
				// On the first call, the full view is computed, a non-owning reader is opened on
				// it, and each placeholder cursor is bound by position. This relies on the full
				// view's column order matching the metadata.
				if (reader == null)
				{
					AsyncExecutor.Execute<CxxViewResult>(promptService, subTree => loadingView.GetFullView(subTree));
					reader = CxxViewReader.CreateNonOwningReader(loadingView.FullView, disposableCollection);
					for (int i = 0; i < columns.Count; i++)
					{
						((ILateInitializingCursor)columns[i].Cursor).Init(reader.Columns[i].Cursor);
					}
				}

				return reader.MoveNext();
			}

			protected override void ResetCore()
			{
				// Before the first read there is no reader, so a reset does nothing.
				if (reader != null)
				{
					reader.Reset();
				}
			}
		}
	}
}
