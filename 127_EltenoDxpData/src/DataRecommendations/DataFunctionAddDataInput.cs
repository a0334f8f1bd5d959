/*
 * Turns one output parameter of a data function into an add-data input, so the generic add-data
 * flow can place that output as a new table, rows, columns, calculated columns, replaced data or a
 * property. Each Core method first checks the instance's mode with ValidateUsage. It then
 * registers an output on the data function through an output builder, hands the producer-ready
 * view to the context provider and, where a producer exists, attaches it to the target table. One
 * factory builds inputs that add a new output; the other rebuilds the existing output's
 * transformation chain for inputs that only update it. Inputs of the same data function share a
 * reference-counted remover, and each RemoveUnused call gives back one reference.
 */
namespace Elteno.Dxp.Data.DataRecommendations
{
	using Elteno.Dxp.Data.AsyncImport;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataFunctions;
	using Elteno.Dxp.Data.DataOperations;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Data.Persistence;
	using Elteno.Dxp.Data.Producers;
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Data.Transformations;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.ScriptTrust;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using System;
	
	using System.Collections.Generic;
	using System.Linq;

	[DoNotUseOutsideAssembly]
	internal sealed class DataFunctionAddDataInput : AddDataInput, IDataFunctionAddDataInput
	{
		#region Private Members
		/// <summary>
		/// The data function whose output this input places; its Outputs collection is changed by
		/// every Core method and by RemoveExcludedParameters.
		/// </summary>
		private readonly DataFunction dataFunction;

		private readonly bool updateAutomatically;

		/// <summary>
		/// The single output parameter this input stands for; it decides the allowed output types
		/// and which output slot is set.
		/// </summary>
		private readonly OutputParameter outputParameter;

		/// <summary>
		/// Not readonly: SetNewSourceLoadingView and SetLoadingView replace it, and DisposeCore
		/// disposes the whole chain it heads.
		/// </summary>
		private LoadingView loadingView;

		/// <summary>
		/// Shared between the inputs created for one data function; see CreateDataFunctionRemover
		/// for how its count is set up.
		/// </summary>
		private ReferenceCounted<DisposableAction> dataFunctionRemover;

		private readonly bool useAddRowsAutoMatch;

		/// <summary>
		/// Read once in the constructor from the function definition's script trust identity and
		/// returned by GetHashOfTrustable.
		/// </summary>
		private readonly string hashOfTrustable;

		/// <summary>
		/// True only for instances from CreateForUpdatingOnly; ValidateUsage uses it to keep adding
		/// and updating calls apart.
		/// </summary>
		private readonly bool isUpdatingData;

		private readonly DataFunctionActionLogContext logContext;

		/// <summary>
		/// Import capabilities and import mode are fixed to plain import, circular references use
		/// manual refresh, and the allowed output types come from the parameter kind.
		/// </summary>
		private DataFunctionAddDataInput(string suggestedTableName, string displayName, DataFunction dataFunction, bool updateAutomatically, LoadingView loadingView, OutputParameter outputParameter, DataManager dataManager, ReferenceCounted<DisposableAction> dataFunctionRemover, bool useAddRowsAutoMatch, bool isUpdatingData, DataFunctionActionLogContext logContext)
			: base(suggestedTableName, GetAllowedOutputTypes(outputParameter), Access.AddData.SupportedImportCapabilities.Import, ImportMode.Import, dataManager, dataManager.Context.GetService<CxxSession>(), dataManager.Context.GetService<Computations.GlobalMethodRegistry>(), CircularReferenceBehavior.ManualRefresh)
		{
			this.dataFunction = dataFunction;
			this.updateAutomatically = updateAutomatically;
			this.outputParameter = outputParameter;
			DisplayName = displayName;
			this.loadingView = loadingView;
			this.dataFunctionRemover = dataFunctionRemover;
			this.useAddRowsAutoMatch = useAddRowsAutoMatch;
			this.isUpdatingData = isUpdatingData;
			this.logContext = logContext;
			hashOfTrustable = ((IScriptTrustIdentity)DataFunction.DataFunctionDefinition).Hash;
		}

		internal bool IsUpdatingData
		{
			get { return isUpdatingData; }
		}
		#endregion // Private Members

		#region Public Static Members
		/// <summary>
		/// Builds an input that creates a new output, so isUpdatingData is false and the auto-match
		/// flag comes from the caller.
		/// </summary>
		public static DataFunctionAddDataInput CreateFromDataFunction(string suggestedTableName, string displayName, DataFunction dataFunction, bool updateAutomatically, DataFunctionOutputLoadingView loadingView, OutputParameter outputParameter, DataManager dataManager, ReferenceCounted<DisposableAction> dataFunctionRemover, bool useAddRowsAutoMatch, DataFunctionActionLogContext logContext)
		{
			return new DataFunctionAddDataInput(suggestedTableName, displayName, dataFunction, updateAutomatically, loadingView, outputParameter, dataManager, dataFunctionRemover, useAddRowsAutoMatch, false, logContext);
		}

		/// <summary>
		/// Builds an input that only refreshes an output that already exists; rows auto-match is
		/// forced on and the suggested table name is the parameter's display name.
		/// </summary>
		public static DataFunctionAddDataInput CreateForUpdatingOnly(DataFunction dataFunction, bool updateAutomatically, DataFunctionOutputLoadingView inputLoadingView, OutputParameter outputParameter, DataManager dataManager, ReferenceCounted<DisposableAction> dataFunctionRemover, DataFunctionActionLogContext logContext)
		{
			var displayName = inputLoadingView.DisplayName;
			LoadingView loadingView = inputLoadingView;

			// When the output already exists, each of its transformations is cloned and wrapped
			// around the previous view in order, so the new view yields the same transformed
			// shape; with no existing output the raw loading view is used.
			if (dataFunction.Outputs.TryGetValue(outputParameter, out var currentOutput))
			{
				foreach (DataTransformation transformation in currentOutput.OutputMappingImpl.Transformations)
				{
					// A fresh snapshot-safe context is made for each transformation in the chain.
					var context = new SnapshotSafeImportContext(dataManager);
					loadingView = transformation.Clone().CreateLoadingView(loadingView, context);
				}
			}
			return new DataFunctionAddDataInput(outputParameter.DisplayName, displayName, dataFunction, updateAutomatically, loadingView, outputParameter, dataManager, dataFunctionRemover, true, true, logContext);
		}

		public override bool UseAddRowsAutoMatch
		{
			get { return useAddRowsAutoMatch; }
		}

		public bool UpdateAutomatically
		{
			get { return updateAutomatically; }
		}

		/// <summary>
		/// Drops the data function's outputs for parameters the user chose not to place.
		/// </summary>
		void IDataFunctionAddDataInput.RemoveExcludedParameters(IEnumerable<OutputParameter> excludedParameters)
		{
			foreach (var excludedParameter in excludedParameters)
			{
				dataFunction.Outputs.Remove(excludedParameter);
			}
		}
		#endregion // Public Static Memebers

		#region Private Static Members
		/// <summary>
		/// The five table-shaped types are always allowed; value parameters add the three property
		/// types. A column parameter therefore gets 5 types and a value parameter 8.
		/// </summary>
		private static HashSet<AddDataOutputType> GetAllowedOutputTypes(OutputParameter parameter)
		{
			var allowed = new HashSet<AddDataOutputType> { AddDataOutputType.Table, AddDataOutputType.Rows, AddDataOutputType.Columns, AddDataOutputType.CalculatedColumns, AddDataOutputType.Replace };
			if (parameter.ParameterType == ParameterType.Value)
			{
				allowed.Add(AddDataOutputType.DocumentProperty);
				allowed.Add(AddDataOutputType.DataTableProperty);
				allowed.Add(AddDataOutputType.DataColumnProperty);
			}
			return allowed;
		}
		#endregion // Private Static Members

		#region IAddDataInput
		public DataFunctionImpl Implementation  => DataFunction.ImplementationFunction;

		public DataFunction DataFunction => dataFunction;
		public OutputParameter OutputParameter => outputParameter;

		/// <summary>
		/// The loop runs once for each output parameter after the first: with 3 output parameters
		/// it runs for i = 1 and 2, adding two references. With 0 or 1 output parameters it does
		/// not run. RemoveUnused gives back one reference per input.
		/// </summary>
		internal static ReferenceCounted<DisposableAction> CreateDataFunctionRemover(DataManager dataManager, DataFunction dataFunction, DataFunctionActionLogContext logContext)
		{
			var remover = new ReferenceCounted<DisposableAction>(new DisposableAction(() => dataManager.DataFunctions.Remove(dataFunction, logContext)));
			for(int i = 1, count = dataFunction.DataFunctionDefinition.OutputParameters.Count;  i < count; ++i)
			{
				remover.IncreaseReferenceCount();
			}

			return remover;
		}

		/// <summary>
		/// Only value and column parameters get a fixed recommendation, and only when the matching
		/// output type is among the allowed types; any other case returns false with a null result.
		/// </summary>
		internal override bool TryCreateFixedRecommendation(UniqueNameGenerator documentPropertyUniqueNameGenerator, Dictionary<AddDataOutputType, int> allowedTypesToMinConfidence, out MutableAddDataOutputConfiguration result)
		{
			if (outputParameter.ParameterType == ParameterType.Value && allowedTypesToMinConfidence.ContainsKey(AddDataOutputType.DocumentProperty))
			{
				// The parameter's display name seeds a unique, valid custom property name in the
				// analysis property class.
				TryGetSuggestedPropertyName(out var name);
				result = MutableDataFunctionSpecificOutputConfiguration.CreateDocumentProperty(this, documentPropertyUniqueNameGenerator.CreateUniqueValidCustomPropertyName(suggestedName: name, DataPropertyClass.Analysis), this.DataManager);
				return true;
			}

			if (outputParameter.ParameterType == ParameterType.Column && allowedTypesToMinConfidence.ContainsKey(AddDataOutputType.CalculatedColumns))
			{
				DataTable inputTable = null;

				// With no tables in the document no input table is sought, so no
				// calculated-columns recommendation is made.
				if (this.DataManager.Tables.Count > 0)
				{
					foreach (var input in this.dataFunction.Inputs)
					{
						if (input.DataTableReference != null)
						{
							// The first referenced table is kept; if any later input references a
							// different table, inputTable is cleared and the search stops, because
							// calculated columns need one common table.
							if (inputTable == null)
							{
								inputTable = input.DataTableReference;
							}
							else if (input.DataTableReference != inputTable)
							{
								inputTable = null;
								break;
							}
						}
					}
				}
				

				if (inputTable != null)
				{
					InputParameter selectionsFromInputParameter = null;

					// Reference equality: inputs match only if they hold the same DataSelection
					// objects, not equal-valued copies.
					var selections = new HashSet<DataSelection>(ReferenceEqualityComparer<DataSelection>.Default);
					bool useFiltering = false;
					bool checkFirstSelection = true;

					// This pass checks that every non-value input that is bound uses the same
					// selections and filtering flag, so the new columns can take their selections
					// from one input.
					foreach (var input in this.dataFunction.DataFunctionDefinition.InputParameters)
					{
						//we can ignore Properties as they cannot have data selections
						if (input.ParameterType != ParameterType.Value && this.dataFunction.Inputs.TryGetValue(input, out var dfInput))
						{
							var currentSelections = dfInput.Selections;

							//for the first selection we can simply take the DF's input as we cannot compare it with another input
							if (checkFirstSelection)
							{
								//filtering /selection adaption does not work for empty output generators
								if (currentSelections.Count == 0 && !dfInput.IncludeActiveFiltering)
								{
									break;
								}

								useFiltering = dfInput.IncludeActiveFiltering;
								// The first bound input sets the baseline that the later inputs
								// are compared with.
								HashSetExtensionMethods.AddRange(selections, currentSelections);
								selectionsFromInputParameter = input;
								checkFirstSelection = false;
							}

							// The first input also falls through to these checks and passes them
							// against itself. A count check plus containment of every item means
							// the same set; e.g. baseline {A,B} against {A,C} passes the count but
							// fails on C.
							if (useFiltering != dfInput.IncludeActiveFiltering || selections.Count != currentSelections.Count)
							{
								selectionsFromInputParameter = null;
								break;
							}

							foreach (var selection in currentSelections)
							{
								// The break here only leaves the inner loop; the null check below
								// stops the outer loop.
								if (!selections.Contains(selection))
								{
									selectionsFromInputParameter = null;
									break;
								}
							}

							//we already failed with the current input so we can stop here
							if (selectionsFromInputParameter == null)
							{
								break;
							}
						}
					}

					// selectionsFromInputParameter may be null here, meaning no single input to
					// take selections from; the recommendation is still made.
					result = MutableDataFunctionSpecificOutputConfiguration.CreateCalculatedColumns(this, inputTable, this.DataManager, selectionsFromInputParameter);

					return true;
				}
			}
			
			result = null;
			return false;
		}

		/// <summary>
		/// Always succeeds, using the output parameter's display name as the suggestion.
		/// </summary>
		public override bool TryGetSuggestedPropertyName(out string name)
		{
			name = outputParameter.DisplayName;
			return true;
		}

		public override IList<InputParameter> GetDataFunctionInputParametersWithSelections()
		{
			return DataFunction.Inputs.InputParametersWithSelections;
		}

		public override string Description => outputParameter.Description;
		/// <summary>
		/// Soft dependencies are the producers of every table that the implementation's inputs
		/// reference; inputs without a table reference add nothing.
		/// </summary>
		public static ICollection<IDependentComponent> GetSoftDependencies(DataFunctionImpl impl)
		{
			return new List<IDependentComponent>(impl.InputsImpl.Where(p => p.TableReference != null).SelectMany(p => p.TableReference.Producers));
		}

		public override string DisplayName { get; }

		public override LoadingView GetLoadingView()
		{
			return loadingView;
		}

		/// <summary>
		/// Disposes the whole chain of views, including any transformation views wrapped around the
		/// source.
		/// </summary>
		protected override void DisposeCore()
		{
			loadingView.DisposeAllLoadingViews();
		}

		/// <summary>
		/// Gives back this input's reference on the shared remover.
		/// </summary>
		public override void RemoveUnused()
		{
			dataFunctionRemover.DecreaseReferenceCount();
		}

		public override ICollection<IDependentComponent> GetHardDependencies()
		{
			// The only hard dependency is the data function's implementation.
			return new ImmutableList<IDependentComponent>(new IDependentComponent[] { dataFunction.ImplementationFunction });
		}

		public override ICollection<IDependentComponent> GetSoftDependencies()
		{
			return ((IDependentComponent)dataFunction.ImplementationFunction).GetSoftDependencies();
		}

		/// <summary>
		/// Switching the import mode is not supported for data function outputs; any attempt
		/// throws.
		/// </summary>
		protected override AddDataInput CreateWithNewImportModeCore(ImportMode newImportMode, bool isRestart)
		{
			throw ExceptionHelper.InvalidOperation("Attempt to switch Data Function output to {0}", newImportMode.ToString());
		}

		/// <summary>
		/// The transformations must be read from the current view before loadingView is
		/// overwritten, otherwise they would be lost. They are then cloned and reapplied in their
		/// original order on top of the new source view; with none, the new source is used as is.
		/// </summary>
		public void SetNewSourceLoadingView(DataFunctionOutputLoadingView newSourceLoadingView)
		{
			var transformations = loadingView.GetTransformations();
			loadingView = newSourceLoadingView;
			if(transformations.Any())
			{
				LoadingView view = loadingView;

				var context = new SnapshotSafeImportContext(DataManager);
				foreach (TransformationLoadingView oldTransformationOnTransformedView in transformations)
				{
					view = oldTransformationOnTransformedView.Transformation.Clone().CreateLoadingView(view, context);
				}

				loadingView = view;
			}

			UpdateLoadingViewExceptionCallback();
		}

		/// <summary>
		/// Replaces the view without reapplying transformations or disposing the previous view.
		/// </summary>
		public override void SetLoadingView(LoadingView view)
		{
			loadingView = view;
		}


		/// <summary>
		/// Registers a table output for the parameter, then adds a new document table fed by the
		/// external producer.
		/// </summary>
		protected override DataTable AddDataTableCore(CxxViewResult inputView, DataManager dataManager, string tableName, bool autoCreateFilters, DataFunctionContextProvider dataFunctionContextProvider)
		{
			ValidateUsage();
			return Execute(inputView, dataFunctionContextProvider,
				() => new TableOutputBuilder(tableName) { AutoCreateFilters = autoCreateFilters },
				outputBuilder => dataFunction.Outputs.SetTableOutput(outputParameter, outputBuilder, logContext),
				(p, _) => dataManager.Tables.Add(tableName, p, autoCreateFilters, true));
		}

		/// <summary>
		/// Appends the output as rows to the target; the result view is cloned and added to the
		/// data pool for the add-rows operation.
		/// </summary>
		protected override DataColumnProducer AddRowsCore(DataTable table, DataColumnProducer target, CxxViewResult inputView, AddRowsSettings settings, DataFunctionContextProvider dataFunctionContextProvider, ResultViewGetter getResultView)
		{
			ValidateUsage();
			return Execute(inputView, dataFunctionContextProvider,
				() => new RowsOutputBuilder(table, target, settings),
				outputBuilder => dataFunction.Outputs.SetRowsOutput(outputParameter, outputBuilder, logContext),
				(p, inputResult) => table.AddRows(target, p, settings, true, AddViewToDataPool(getResultView(inputResult).CloneUnderlyingView())).AddedProducer);
		}

		/// <summary>
		/// Joins the output as columns onto the target, with the same view cloning as AddRowsCore.
		/// </summary>
		protected override DataColumnProducer AddColumnsCore(DataTable table, DataColumnProducer target, CxxViewResult inputView, AddColumnsSettings settings, DataFunctionContextProvider dataFunctionContextProvider, ResultViewGetter getResultView)
		{
			ValidateUsage();
			return Execute(inputView, dataFunctionContextProvider,
				() => new JoinOutputBuilder(table, target, settings),
				outputBuilder => dataFunction.Outputs.SetJoinOutput(outputParameter, outputBuilder, logContext),
				(p, inputResult) => table.AddColumns(target, p, settings, true, AddViewToDataPool(getResultView(inputResult).CloneUnderlyingView())).AddedProducer);
		}

		/// <summary>
		/// Replaces all data of the target table with the output's producer.
		/// </summary>
		protected override void ReplaceTableCore(DataTable target, CxxViewResult inputView, DataFunctionContextProvider dataFunctionContextProvider)
		{
			ValidateUsage();
			Execute(inputView, dataFunctionContextProvider,
				() => new ReplaceDataOutputBuilder(target),
				outputBuilder => dataFunction.Outputs.SetReplaceDataOutput(outputParameter, outputBuilder, logContext),
				(p, _) => target.ReplaceData(p, true));
		}

		/// <summary>
		/// Swaps the producer of one existing operation for the new producer and returns the new
		/// producer.
		/// </summary>
		protected override DataColumnProducer ReplaceDataSourceCore(DataTable target, DataOperation operationToReplace, CxxViewResult inputView, DataFunctionContextProvider dataFunctionContextProvider)
		{
			ValidateUsage();
			return Execute(inputView, dataFunctionContextProvider,
				() => new ReplaceDataOutputBuilder(target, operationToReplace.Producer),
				outputBuilder => dataFunction.Outputs.SetReplaceDataOutput(outputParameter, outputBuilder, logContext),
				(p, _) =>
				{
					target.ReplaceSourceProducer(operationToReplace.Producer, p, true);
					return p;
				});
		}

		/// <summary>
		/// Property outputs need no producer: the property output is registered, its result set,
		/// and the view handed on with no properties. An ArgumentException from either step is
		/// rethrown as an ImportException.
		/// </summary>
		protected override void SetDocumentPropertyCore(string propertyName, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
		{
			ValidateUsage();
			PropertyOutput propertyOutput;
			try
			{
				//Add the property to the source where is comes from 
				propertyOutput = dataFunction.Outputs.SetPropertyOutput(outputParameter, PropertyOutputBuilder.CreateDocumentPropertyOutput(propertyName, DataManager), logContext);
				propertyOutput.OutputMappingImpl.UpdateResult(view, Implementation);
			}
			catch (ArgumentException ex)
			{
				throw new ImportException("Could not set Document property output", ex);
			}

			var outcomingProducerReady = ProducerReadyResult.CreateWithNoProperties(view, DataManager);
			dataFunctionContextProvider.HandleResults(this, outcomingProducerReady, propertyOutput.OutputMappingImpl);
		}

		protected override void SetDataTablePropertyCore(string propertyName, DataTable dataTable, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
		{
			ValidateUsage();
			PropertyOutput propertyOutput;
			try
			{
				//Add the property to the source where is comes from 
				propertyOutput = dataFunction.Outputs.SetPropertyOutput(outputParameter, PropertyOutputBuilder.CreateDataTablePropertyOutput(propertyName, dataTable), logContext);
				propertyOutput.OutputMappingImpl.UpdateResult(view, Implementation);
			}
			catch (ArgumentException ex)
			{
				throw new ImportException("Could not set DataTable property output", ex);
			}

			var outcomingProducerReady = ProducerReadyResult.CreateWithNoProperties(view, DataManager);
			dataFunctionContextProvider.HandleResults(this, outcomingProducerReady, propertyOutput.OutputMappingImpl);
		}

		protected override void SetDataColumnPropertyCore(string propertyName, DataColumn dataColumn, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
		{
			ValidateUsage();
			PropertyOutput propertyOutput;
			try
			{
				//Add the property to the source where is comes from 
				propertyOutput = dataFunction.Outputs.SetPropertyOutput(OutputParameter, PropertyOutputBuilder.CreateDataColumnPropertyOutput(propertyName, dataColumn), logContext);
				propertyOutput.OutputMappingImpl.UpdateResult(view, Implementation);
			}
			catch (ArgumentException ex)
			{
				throw new ImportException("Could not set DataColumn property output", ex);
			}

			var outcomingProducerReady = ProducerReadyResult.CreateWithNoProperties(view, DataManager);
			dataFunctionContextProvider.HandleResults(this, outcomingProducerReady, propertyOutput.OutputMappingImpl);
		}

		/// <summary>
		/// When the provider names an input to adapt selections from, the builder records it and
		/// the view is transformed first. The temporary adapted view is disposed when the using
		/// block ends, after results are handled. Returns the last result column, or null if there
		/// is none.
		/// </summary>
		protected override DataColumn AddCalculatedColumnsCore(DataTable dataTable, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
		{
			ValidateUsage();
			using (var toDispose = new DisposableCollection())
			{
				var outputBuilder = new ColumnsOutputBuilder(dataTable);
				if (dataFunctionContextProvider.TryGetInputToAdaptSelectionsFrom(dataFunction.ImplementationFunction, outputParameter, out var adaptToParameterReference, out var transformation))
				{
					outputBuilder.InputToAdaptSelectionsFrom = adaptToParameterReference;
					view = AdaptToInputSelection(view, transformation, toDispose);
				}
				var output = dataFunction.Outputs.SetColumnsOutput(outputParameter, outputBuilder, logContext);
				var outcomingProducerReady = ProducerReadyResult.CreateForDataFunctionWithRegisteredProperties(dataFunction.ImplementationFunction, view, loadingView, DataManager);
				output.OutputMappingImpl.UpdateResult(outcomingProducerReady.GetView(), Implementation);
				dataFunctionContextProvider.HandleResults(this, outcomingProducerReady, output.OutputMappingImpl);
				return output.ResultColumns.LastOrDefault();
			}
		}

		/// <summary>
		/// Only valid on an updating instance. Table and property outputs get a plain
		/// producer-ready result; other output kinds get one with the implementation's registered
		/// properties.
		/// </summary>
		protected override void UpdateDataCore(CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
		{
			ValidateUsage(true);
			using var toDispose = new DisposableCollection();
			//Check if a new selection should be used
			if (dataFunctionContextProvider.TryGetInputToAdaptSelectionsFrom(dataFunction.ImplementationFunction, outputParameter, out var selectionSource, out var transformation))
			{

				view = AdaptToInputSelection(view, transformation, toDispose);
			}

			//Set the results on the output
			DataFunction.Outputs.TryGetValue(outputParameter, out var output);
			ProducerReadyResult outcomingProducerReady;
			if (output.OutputType == DataFunctionOutputType.Table ||
				output.OutputType == DataFunctionOutputType.DataTableProperty || output.OutputType == DataFunctionOutputType.DocumentProperty)
			{
				outcomingProducerReady = ProducerReadyResult.CreateWithNoProperties(view, DataManager);
			}
			else
			{
				outcomingProducerReady = ProducerReadyResult.CreateForDataFunctionWithRegisteredProperties(DataFunction.ImplementationFunction, view, loadingView, DataManager);
			}

			output.OutputMappingImpl.UpdateResult(outcomingProducerReady.GetView(), Implementation);
			dataFunctionContextProvider.HandleResults(this, outcomingProducerReady, output.OutputMappingImpl);
		}
		#endregion //IAddDataInput

		#region Private Member Functions

		/// <summary>
		/// Shared path for outputs backed by a producer. The order is: build the producer-ready
		/// result from the input view and loading view, register the output, make an external
		/// producer over the view, and set it as the output mapping's producer reference. Only then
		/// are results handed to the provider, the producer attached through attachProducer, and
		/// issues reported.
		/// </summary>
		private T2 Execute<T, T2>(CxxViewResult inputView, DataFunctionContextProvider dataFunctionContextProvider, Func<T> outputBuilderCreator, Func<T, DataFunctionOutput> outputSetter, Func<ExternalColumnProducer, ProducerReadyResult, T2> attachProducer) where T : DataFunctionOutputBuilder
		{
			ProducerReadyResult outcomingProducerReady = ProducerReadyResult.CreateForDataFunctionWithRegisteredProperties(dataFunction.ImplementationFunction, inputView, loadingView, DataManager);
			T outputBuilder = outputBuilderCreator();
			DataFunctionOutput output = outputSetter(outputBuilder);
			var hasReference = (IHasExternalProducerReference)output.OutputMappingImpl;
			var producer = new ExternalColumnProducer(outcomingProducerReady.GetView(), dataFunction.ImplementationFunction, null);
			hasReference.SetProducerReference(producer);
			dataFunctionContextProvider.HandleResults(this, outcomingProducerReady, output.OutputMappingImpl);
			var result = attachProducer(producer, outcomingProducerReady);
			producer.ReportIssuesForAttachedProducer(outcomingProducerReady.NotificationServiceInformation);
			return result;
		}

		/// <summary>
		/// Data function outputs never create producers this way; the Core methods use Execute
		/// instead.
		/// </summary>
		protected override void CreateProducer(DocumentNode attachedNode, CxxViewResult viewResult, Action<DataColumnProducer, ProducerReadyResult> attachProducer, DataFunctionContextProvider dataFunctionContextProvider)
		{
			throw new InvalidOperationException("Create producer should not be called for data functions");
		}

	#endregion // Private Member Functions

		public override string GetHashOfTrustable() => hashOfTrustable;

		/// <summary>
		/// Runs the selection-adapting transformation over a non-owning reader of the view and
		/// loads the result into a new table with no row limit. Column metadata is built in reader
		/// order, so reader column i maps to table[i]. The new view keeps the old view name and
		/// result properties and is added to toDispose, which ties its lifetime to the caller's
		/// using block.
		/// </summary>
		CxxViewResult AdaptToInputSelection(CxxViewResult view, AdaptToSelectionTransformation transformation, DisposableCollection toDispose)
		{
			using var reader = CxxViewReader.CreateNonOwningReader(view, null);
			using var connection = transformation.Connect(new ImportContext(DataManager), reader);
			using var transformedReader = connection.ExecuteTransformation();
			var columnNamesBuilder = new ImmutableListBuilder<string>(Array.Empty<string>());
			var columnIdsBuilder = new ImmutableListBuilder<CxxColumnId>(Array.Empty<CxxColumnId>());
			var columnPropertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>(Array.Empty<ImmutableDataColumnProperties>());
			var table = Cxx.CxxDataTransfer.CreateTable(transformedReader, Session, new PartialDataLoadReport(), true, ulong.MaxValue);
			var columnOriginsBuilder = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
			ulong i = 0;
			foreach (var column in transformedReader.Columns)
			{
				columnNamesBuilder.Add(column.Name);
				columnIdsBuilder.Add(table[i]);
				columnPropertiesBuilder.Add(new ImmutableDataColumnProperties(column.Properties));
				columnOriginsBuilder.Add(column.ColumnOrigin);
				++i;
			}
			view = new CxxViewResult(new CxxCreateViewResult(view.View.ViewName, table.Id, columnNamesBuilder.Build(), columnIdsBuilder.Build(), columnPropertiesBuilder.Build(), columnOriginsBuilder.Build(), 0, 0), view.ResultProperties, Session, GlobalMethodRegistry, false, null, null);
			toDispose.Add(view);
			return view;
		}

		/// <summary>
		/// An updating instance accepts only isUpdating = true and an adding instance only false;
		/// any other pairing throws InvalidOperationException.
		/// </summary>
		private void ValidateUsage(bool isUpdating = false)
		{
			if(isUpdatingData)
			{
				if(!isUpdating) throw new InvalidOperationException("Attempt to add data for an input which only should be updating old output.");
			}
			else if(isUpdating)
			{
				throw new InvalidOperationException("Attempt to update data for an input which should be creating a new output.");
			}
		}
	}
}
