/*
 * Runs a data function that takes one table and returns one table as a step in a data load,
 * feeding it only the selected input columns. The two persisted fields, functionDefinition and
 * selectedColumns, drive both execution paths. ConnectCore defers the work to an executor that
 * wraps the input reader in a column-selecting reader. DataFunctionTransformationLoadingView
 * instead rebuilds a view over the selected columns, runs the function and copies its output into
 * a new table and view. Both paths end in ExecuteFunction, which turns executor failures, other
 * than cancellation, into load-report errors and an empty result.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// Represents a data transformation that executes a data function.
	/// </summary>
	[Serializable]
	[ApiVersion("3.1.0")]
	[PersistenceVersion(6, 0)]
	public sealed class DataFunctionTransformation : DataTransformation
	{
		/// <summary>
		/// Normally set through the FunctionDefinition setter, which checks the signature; the
		/// serialization constructor assigns it directly from stored data. It stays null until a
		/// function is chosen.
		/// </summary>
		private DataFunctionDefinition functionDefinition;
		/// <summary>
		/// Which input columns are handed to the function; a new instance starts with
		/// ColumnSelection.All.
		/// </summary>
		private ColumnSelection selectedColumns;

		/// <summary>
		/// Built once, when the type is initialized, and reused by every library prompt this class
		/// opens.
		/// </summary>
		[NonSerialized]
		private static readonly string FunctionDefinitionSearchExpression = CreateLibrarySearchExpression();

		/// <summary>
		/// Initializes a new instance of the DataFunctionTransformation class.
		/// </summary>
		[ApiVersion("3.1.0")]
		public DataFunctionTransformation()
		{
			this.selectedColumns = ColumnSelection.All;
		}

		/// <summary>
		/// Initializes a new instance of the DataFunctionTransformation class from the specified data function definition.
		/// </summary>
		/// <param name="functionDefinition">The function definition to use.</param>
		[ApiVersion("3.1.0")]
		public DataFunctionTransformation(DataFunctionDefinition functionDefinition)
			: this()
		{
			// Goes through the property setter, so a definition that is not single table in,
			// single table out throws here instead of being stored.
			this.FunctionDefinition = functionDefinition;
		}

		/// <summary>
		/// The key names read here must stay identical to the ones GetObjectData writes, or stored
		/// documents stop loading.
		/// </summary>
		private DataFunctionTransformation(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
			base(info, context)
		{
			functionDefinition = (DataFunctionDefinition)info.GetValue("FunctionDefinition", typeof(DataFunctionDefinition));
			selectedColumns = (ColumnSelection)info.GetValue("selectedColumns", typeof(ColumnSelection));
		}

		/// <summary>
		/// Gets the function definition used by the transformation.
		/// </summary>
		public DataFunctionDefinition FunctionDefinition
		{
			[ApiVersion("3.1.0")]
			get
			{
				return functionDefinition;
			}
			internal set
			{
				// Validation runs before assignment, so a rejected definition leaves the previous
				// one in place.
				ValidateFunctionSignature(value);

				functionDefinition = value;
			}
		}

		internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, Elteno.Dxp.Data.Cxx.CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry)
		{
			return InputRowMapTo.Columns;
		}

		/// <summary>
		/// Returns true unconditionally, so an unchanged input is never treated as proof that this
		/// step's output is unchanged.
		/// </summary>
		internal override bool MayHaveDifferentOutputEvenIfInputIsIdentical()
		{
			return true;
		}

		/// <summary>
		/// The prompt is a library picker restricted to data function items, filtered by
		/// FunctionDefinitionSearchExpression and preselecting the current function through
		/// InitialSelector. Once an entry is picked, SetSelectedFunction stores it, then the
		/// transformation prompt t is shown, and the pick counts as accepted only when that prompt
		/// returns Ok.
		/// </summary>
		internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, LoadingView input, CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
		{
			promptRequest = new TransformationPromptModel<DataFunctionTransformation>(this, CreateLoadingView(input, importContext), importContext, inputMeta, t =>
			{
				var itemTypes = new List<InternalLibraryItemType>();
				itemTypes.Add(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFunction));
				return new PromptRequest(new LibraryOpenByKeyWordPromptModel(importContext, itemTypes, (libraryManager, selectedEntry) =>
				{
					// Throws ImportException when the chosen function does not fit, so no settings
					// prompt follows an unsuitable choice.
					SetSelectedFunction(libraryManager, selectedEntry, importContext);
					return importContext.PromptService.Prompt(t) == PromptResult.Ok;
				}, Resources.DataFunctionTransformationTitle, "205029", Resources.AvailableDataFunctions, FunctionDefinitionSearchExpression, InitialSelector));
			});
			return true;
		}

		internal override TransformationLoadingView CreateLoadingView(LoadingView input, SnapshotSafeImportContext importContext)
		{
			return new DataFunctionTransformationLoadingView(input, this, importContext.GetService<CxxSession>(), importContext.GetService<GlobalMethodRegistry>(), importContext.GetService<IDataPropertyRegistry>(), importContext);
		}

		internal ColumnSelection SelectedColumns
		{
			get
			{
				return selectedColumns;
			}
			set
			{
				// Null is rejected; ColumnSelection.All is how every column is selected.
				Robustness.ValidateArgumentNotNull("value", value);

				selectedColumns = value;
			}
		}

		internal override string DescriptiveName
		{
			get
			{
				// Falls back to the base name while no function has been chosen yet.
				if (FunctionDefinition == null)
					return base.DescriptiveName;

				return Localization.Format("{0}: {1}", Name, FunctionDefinition.DisplayName);
			}
		}

		internal override bool HasUiEditableSettings(ConnectivityService connectivityService)
		{
			// Settings can only be edited while online, which matches the factory hiding this
			// transformation when offline.
			return connectivityService.IsOnline;
		}

		internal static bool CanUseDataFunctionInTransformation(DataFunctionDefinition functionDefinition)
		{
			// Short-circuit evaluation means index 0 is read only after its list is known to hold
			// exactly one parameter. One table input with one table output passes; two inputs, or
			// a value output, fails.
			return functionDefinition.InputParameters.Count == 1 && functionDefinition.OutputParameters.Count == 1 && functionDefinition.InputParameters[0].ParameterType == ParameterType.Table && functionDefinition.OutputParameters[0].ParameterType == ParameterType.Table;
		}

		internal override bool DoesAddRowsOriginColumnSurvive(string inputOriginColumn)
		{
			return false;
		}

		/// <summary>
		/// Returns an empty set when no function is chosen or it has no library identifier,
		/// otherwise a set with that one id.
		/// </summary>
		internal override HashSet<Guid> GetLibraryDependencies()
		{
			HashSet<Guid> ids = new HashSet<Guid>();
			if (this.FunctionDefinition != null && this.FunctionDefinition.HasLibraryIdentifier)
				ids.Add(this.FunctionDefinition.LibraryIdentifier);
			return ids;
		}

		protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// The base class is written first; these two keys are the ones the serialization
			// constructor reads back.
			base.GetObjectData(info, context);
			info.AddValue("FunctionDefinition", functionDefinition, typeof(DataFunctionDefinition));
			info.AddValue("selectedColumns", selectedColumns, typeof(ColumnSelection));
		}

		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{
			// Requires functionDefinition to be set. The description is added only when it is
			// non-empty.
			builder.AddDetail(Resources.DataTableHistory_FunctionName, functionDefinition.DisplayName);
			if (!string.IsNullOrEmpty(functionDefinition.Description))
			{
				builder.AddPreformattedDetail(Resources.DataTableHistory_Description, functionDefinition.Description);
			}

			builder.AddNames(Resources.DataFunctionTransformationHistorySelectInput, selectedColumns.DataColumnSignatures);
			functionDefinition.GenerateDataHistory(builder, true);
		}

		protected override DataTransformationConnection ConnectCore(ImportContext importContext, DataRowReader input)
		{
			PromptService promptService = importContext.PromptService;
			// A prompt is needed when the function or the column selection is missing, or when the
			// prompt mode forces one. If prompting is not allowed, execution proceeds with the
			// current state.
			bool needsPrompt = functionDefinition == null || selectedColumns == null || promptService.PromptMode == PromptMode.Always;
			List<object> promptModels = new List<object>();
			DisposableCollection disposables = new DisposableCollection();
			if (needsPrompt && promptService.IsPromptingAllowed)
			{
				ExistingViewLoadingView existingView;
				promptModels.Add(CreateLoadingViewPromptModel(importContext, input, disposables, out existingView));
			}

			// Nothing runs until the executor is invoked. Columns are then resolved against the
			// live input, and the column-selecting reader is reset before the function reads it.
			return DataTransformationConnection.CreateConnection(new DataTransformationConnection.TransformationExecutor(() =>
			{
				List<DataRowReaderColumn> columns = new List<DataRowReaderColumn>(selectedColumns.GetColumns<DataRowReaderColumn>(input, LoadReport, null, false));
				SelectColumnsTransformationReader reader = new SelectColumnsTransformationReader(input, columns);
				reader.Reset();
				return ExecuteFunction(importContext, reader, LoadReport);
			}), promptModels, disposables);
		}

		private sealed class DataFunctionTransformationLoadingView : TransformationLoadingView
		{
			private readonly SnapshotSafeImportContext importContext;
			public DataFunctionTransformationLoadingView(LoadingView input, DataFunctionTransformation transformation, Elteno.Dxp.Data.Cxx.CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry dataPropertyRegistry, SnapshotSafeImportContext importContext)
				: base(input, transformation, session, globalMethodRegistry, dataPropertyRegistry, importContext.GetService<IPendingViewRequestsTrackerService>())
			{
				// Kept so that clones and ExecuteFunction reuse the same import context and its
				// services.
				this.importContext = importContext;
			}

			/// <summary>
			/// The clone keeps this view's session, method registry and import context, but binds
			/// to the cloned input and transformation.
			/// </summary>
			protected override TransformationLoadingView CloneTransformationsCore(LoadingView clonedInput, DataTransformation clonedTransformation, IDataPropertyRegistry dataPropertyRegistry)
			{
				return new DataFunctionTransformationLoadingView(clonedInput, (DataFunctionTransformation)clonedTransformation, Session, GlobalMethodRegistry, dataPropertyRegistry, importContext);
			}

			protected override bool DoesMostWorkOnEntireInput
			{
				get { return true; }
			}

			protected override CxxViewResult CreateViewCore(LoadingViewWithInputsInput input, ulong minimumRows, LoadingViewRequestOptions options, IDataPropertyRegistry dataPropertyRegistry, out DataExecutionInfo notifications)
			{
				CxxViewResult inputView = input.GetInput<CxxViewResult>();
				DataFunctionTransformation transformation = (DataFunctionTransformation)Transformation;

				using (DisposableCollection owned = new DisposableCollection())
				{
					// Select requested columns
					var loadReport = new PartialDataLoadReport();
					// The same loadReport is passed to column resolution, function execution and
					// table creation, and finally becomes the notifications output.
					var selectedColumns = transformation.selectedColumns.GetColumns<CxxDataColumn>(inputView, loadReport, null, false);
					var resultNames = new ImmutableListBuilder<string>();
					var ids = new ImmutableListBuilder<CxxColumnId>();
					var properties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
					var origins = new ImmutableListBuilder<ColumnOrigin>();
					// The four lists are filled in one pass, so the entry at index n in each one
					// describes the same column.
					foreach (var column in selectedColumns)
					{
						resultNames.Add(column.Properties.Name);
						ids.Add(column.Id);
						properties.Add(column.Properties);
						origins.Add(column.ColumnOrigin);
					}
					// Gives a view with the same underlying name and id but only the selected
					// columns, so the reader created from it exposes just those.
					inputView = new CxxViewResult(new CxxCreateViewResult(inputView.View.ViewName, inputView.View.ViewId, resultNames.Build(), ids.Build(), properties.Build(), origins.Build(), CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None), inputView.ResultProperties, Session, GlobalMethodRegistry, false);

					// Create reader for selected columns
					using (DataRowReader inputReader = CxxViewReader.CreateNonOwningReader(inputView, owned))
					using (DataRowReader transformationResultReader = transformation.ExecuteFunction(importContext, inputReader, loadReport))
					{
						// Convert back to (internal) view
						CxxTable resultTable = CxxDataTransfer.CreateTable(transformationResultReader, Session, loadReport, false, minimumRows);
						// Each list is sized to the function's output column count, which is also
						// the number of loop iterations below.
						var resultViewNames = new ImmutableListBuilder<string>(transformationResultReader.Columns.Count);
						var resultViewIds = new ImmutableListBuilder<CxxColumnId>(transformationResultReader.Columns.Count);
						var resultViewProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>(transformationResultReader.Columns.Count);
						var resultViewOrigins = new ImmutableListBuilder<ColumnOrigin>(transformationResultReader.Columns.Count);
						// Table column ids are paired with reader columns by position, so the i-th
						// output column takes resultTable[i].
						UInt64 i = 0;
						foreach (DataRowReaderColumn column in transformationResultReader.Columns)
						{
							resultViewNames.Add(column.Name);
							resultViewIds.Add(resultTable[i]);
							resultViewProperties.Add(new ImmutableDataColumnProperties((IDataPropertiesAccessor)column.Properties));
							resultViewOrigins.Add(column.ColumnOrigin);
							++i;
						}
						// The fresh GUID gives each run a distinct view name. For example, a
						// function shown as Sales yields "Dft_Sales_" followed by a new GUID.
						CxxViewResult outputView = new CxxViewResult(new CxxCreateViewResult(
							"Dft_" + transformation.FunctionDefinition.DisplayName + "_" + Guid.NewGuid().ToString(), resultTable.Id,
							resultViewNames.Build(),
							resultViewIds.Build(),
							resultViewProperties.Build(),
							resultViewOrigins.Build(), CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None),
							transformationResultReader.ResultProperties, Session, GlobalMethodRegistry, false);
						notifications = DataExecutionInfo.Create(loadReport);

						return outputView;
					}
				}
			}
		}

		/// <summary>
		/// Forwards row movement and resets to inputReader while reporting only selectedColumns.
		/// Its row cursor is therefore the input's own cursor.
		/// </summary>
		private sealed class SelectColumnsTransformationReader : DataRowReader
		{
			private readonly DataRowReader inputReader;
			private readonly IEnumerable<DataRowReaderColumn> selectedColumns;

			public SelectColumnsTransformationReader(DataRowReader inputReader, IEnumerable<DataRowReaderColumn> selectedColumns)
			{
				this.inputReader = inputReader;
				this.selectedColumns = selectedColumns;
			}

			protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
			{
				return selectedColumns;
			}

			protected override ResultProperties GetResultPropertiesCore()
			{
				return inputReader.ResultProperties;
			}

			protected override bool MoveNextCore()
			{
				return inputReader.MoveNext();
			}

			protected override void ResetCore()
			{
				inputReader.Reset();
			}
		}

		private static void ValidateFunctionSignature(DataFunctionDefinition functionDefinition)
		{
			if (!CanUseDataFunctionInTransformation(functionDefinition))
				throw ExceptionHelper.Argument("The data function must take a single table as input and produce a single table as output.");
		}

		/// <summary>
		/// Builds "(OptionalTableInputs:1 OR NonOptionalTableInputs:1) AND
		/// NonOptionalColumnInputs:0 AND NonOptionalValueInputs:0 AND (TableOutputs:1 OR
		/// (ValueOutputs:1 OR ValueInputs:1) OR ColumnOutputs:1)". This query is looser than
		/// CanUseDataFunctionInTransformation, so a listed function can still be rejected by
		/// SetSelectedFunction.
		/// </summary>
		private static string CreateLibrarySearchExpression()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("(");
			sb.Append("OptionalTableInputs");
			sb.Append(":1 OR ");
			sb.Append("NonOptionalTableInputs");
			sb.Append(":1) AND ");
			sb.Append("NonOptionalColumnInputs");
			sb.Append(":0 AND ");
			sb.Append("NonOptionalValueInputs");
			sb.Append(":0 AND (");
			sb.Append("TableOutputs");
			sb.Append(":1 OR (");
			sb.Append("ValueOutputs");
			sb.Append(":1 OR ");
			sb.Append("ValueInputs");
			sb.Append(":1) OR ");
			sb.Append("ColumnOutputs");
			sb.Append(":1)");
			return sb.ToString();
		}

		/// <summary>
		/// Preselects the library entry whose id matches the current function; returns false when
		/// none is chosen.
		/// </summary>
		private bool InitialSelector(LibraryEntry entry)
		{
			return FunctionDefinition != null && entry.Id == FunctionDefinition.LibraryIdentifier;
		}

		private void SetSelectedFunction(LibraryManager libraryManager, LibraryEntry selectedEntry, ImportContext importContext)
		{
			DataFunctionDefinition definition = DataFunctionDefinition.Load(new LibraryItem(selectedEntry), libraryManager);
			// When the newly loaded definition is neither approved nor trusted, the current user's
			// approval is carried over. This happens only if a current definition exists, has the
			// same TrustApproval hash, and was approved by the current user.
			if (!Framework.ScriptTrust.ScriptTrustExtensions.IsApprovedOrTrusted(definition) && FunctionDefinition != null && 
				FunctionDefinition.TrustApproval.Hash == definition.TrustApproval.Hash && Framework.ScriptTrust.ScriptTrustExtensions.IsApprovedByCurrentUser(FunctionDefinition))
			{
				definition = definition.CreateWithAdditionalApprovalForCurrentUser();
			}

			// Checked after the approval step. On failure an ImportException with a user message
			// is thrown and FunctionDefinition is left unchanged.
			if (!CanUseDataFunctionInTransformation(definition))
			{
				ImportException e = new ImportException("The selected data function cannot be used as a data function transformation.");
				ExceptionHelper.SetUserMessage(e, Resources.DataFunctionNotSuitableForTransformation, true);
				throw e;
			}

			FunctionDefinition = definition;
		}

		/// <summary>
		/// Binds the input reader to the single input parameter and runs the invocation. It answers
		/// each prompt request the executor yields, then returns the single output reader. The
		/// output reader takes ownership of the invocation.
		/// </summary>
		private DataRowReader ExecuteFunction(ImportContext importContext, DataRowReader input, PartialDataLoadReport loadReport)
		{
			try
			{
				var invocationBuilder = new DataFunctionInvocationBuilder(functionDefinition, importContext);
				invocationBuilder.AddInput(functionDefinition.InputParameters[0].Name, input);
				invocationBuilder.LoadReport = loadReport;
				DataFunctionInvocation invocation = null;
				try
				{
					invocation = invocationBuilder.Build();
					var service = new DataFunctionExecutorService(importContext.GetService<FunctionExecutorRegistry>());
					// Each yielded request gets its PromptResult set before foreach asks the
					// executor for the next one.
					foreach (PromptRequest ar in service.ExecuteFunction(invocation))
					{
						object model = ar.PromptModel;
						PromptResult response = importContext.GetService<PromptService>().PromptFromBackgroundThread(model);
						ar.PromptResult = response;
					}

					DataRowReader outputReader;
					invocation.TryGetOutput(functionDefinition.OutputParameters[0].Name, out outputReader);
					// The invocation is disposed together with the returned reader, so it lives
					// exactly as long as the caller reads output.
					outputReader.AddDisposable(invocation);
					return outputReader;
				}
				catch (Exception)
				{
					// Dispose happens only when Build succeeded; the bare throw preserves the
					// original exception.
					if (invocation != null)
					{
						invocation.Dispose();
					}
					throw;
				}
			}
			catch (Data.Exceptions.DataFunctionExecutorException ex)
			{
				// Cancellation is rethrown as the unwrapped cause instead of becoming a load
				// error.
				Exception cause = DataFunctions.DataFunctionImpl.UnwrapDataFunctionExecutorException(ex);
				if (cause is CanceledException)
				{
					throw cause;
				}

				string error = cause.Message;
				DataFunctions.Executors.DataFunctionExecutionError contextualData;
				// When the cause carries execution error data, it is posted as an error
				// notification if a NotificationService exists, and its Details replace the
				// message.
				if (ExceptionHelper.TryGetContextualData<DataFunctions.Executors.DataFunctionExecutionError>(cause, out contextualData))
				{
					importContext.GetService<NotificationService>()?.AddNotification(NotificationType.Error, contextualData);
					error = contextualData.Details;
				}
				loadReport.AddError(error);

				// The load continues with an empty result rather than failing; the error stays in
				// loadReport.
				return new EmptyDataRowReader();
			}
		}
	}
}
