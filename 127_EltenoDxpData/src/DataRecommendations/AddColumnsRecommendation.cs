/*
 * Defines add-data output actions that either add calculated columns to a fixed table or join
 * columns from an input onto a target, a prompt model that carries editable join settings, and a
 * heuristic that builds a join recommendation from column name matches. The heuristic runs its
 * matchers in sequence, turns the accumulated matches into AddColumnsSettings with a left outer
 * join, and wraps them in an AddColumnsAction at confidence 0. That action creates loading views,
 * computes metadata and issues, and checks for self joins. Its CreatePromptModel yields an
 * AddColumnsPromptModel, whose possibly replaced Settings come back through CloneWithNewSettings
 * as a new action.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Operations;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Producers.Visitors;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using properties = Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.DataRecommendations {
	/// <summary>
	/// Output action tied to one data manager and table, which adds calculated columns to that
	/// table; it throws for metadata computation, prompt UI and confidence cloning.
	/// </summary>
	internal class AddCalculatedColumnsAction : DataFunctionSpecificOutputAction {
		private readonly DataManager dataManager;
		private readonly DataTable dataTable;
		private readonly string dataTableName;
		private readonly ImmutableList<InputParameter> inputsWithSelections;
		private readonly InputParameter inputToAdaptSelectionsFrom;

		internal AddCalculatedColumnsAction(DataManager dataManager, DataTable dataTable, IList<InputParameter> inputsWithSelections, InputParameter inputToAdaptSelectionsFrom) : 
			base(AddDataOutputType.CalculatedColumns, dataManager, dataTable.Name, GetProgressName(dataTable))
		{
			// Precondition: a non-null input to adapt selections from must be one of the listed
			// inputs by reference identity, not merely an equal object; null means there is none.
			if (inputToAdaptSelectionsFrom != null) {
				Robustness.Validate(inputsWithSelections.Contains(inputToAdaptSelectionsFrom, ReferenceEqualityComparer<InputParameter>.Default), "Expected existing input parameter to adapt selections from.");
			}
			this.dataManager = dataManager;
			this.dataTable = dataTable;
			// GetActionConfiguration reports this stored name rather than reading dataTable.Name
			// again.
			dataTableName = dataTable.Name;
			this.inputToAdaptSelectionsFrom = inputToAdaptSelectionsFrom;
			// Copied into an immutable list, so later changes to the caller's list do not reach
			// this action.
			this.inputsWithSelections = new ImmutableList<InputParameter>(inputsWithSelections);
		}

		private static string GetProgressName(DataTable dataTable) {
			return Localization.Format(properties.Resources.SummaryView_CalculatedColumnsProgressName, dataTable.Name);
		}

		/// <summary>
		/// Calculated columns go straight into the stored table, so a target producer must be null;
		/// the result pairs that table with the new column.
		/// </summary>
		public override AddDataOutputExecutionResult Execute(AddDataInput input, CxxViewResult inputResult, CxxViewResult actionResult, DataColumnProducer target,
			ExecuteSettings settings, DataFunctionContextProvider dataFunctionContextProvider) {
			Robustness.Validate(target == null, "Should not have a target");
			DataColumn c = input.AddCalculatedColumns(dataManager, dataTable, inputResult, dataFunctionContextProvider);
			return AddDataOutputExecutionResult.CreateForColumn(dataTable, c);
		}

		/// <summary>
		/// Always throws.
		/// </summary>
		public override AddDataOutputAction CloneWithNewConfidence(ushort newConfidence) {
			throw new InvalidOperationException("Unexpected call to CloneWithNewConfidence");
		}

		public override bool OutputCanHaveTransformations {
			get {
				return false;
			}
		}

		public override bool TryGetAddRowsOriginColumn(out string columnName) {
			columnName = null;
			return false;
		}

		public override bool TryGetPropertyName(DataPropertyClass propertyClass, out string propertyName) {
			propertyName = null;
			return false;
		}

		/// <summary>
		/// Wraps the input view without taking ownership of it; there must be no target view.
		/// </summary>
		public override LoadingView CreateLoadingView(LoadingView input, LoadingView target, DataManager dataManager) {
			Robustness.Validate(target == null, "Should not have target");
			return new NonOwningLoadingViewWrapper(input, dataManager.Context.GetService<IPendingViewRequestsTrackerService>());
		}

		public override AddDataValidation Validate(AddDataInput addedData, ICollection<IDependentComponent> targetHardDependencies, DataColumnProducer targetExistingProducer, DataManager dataManager) {
			// No dependency is ever the target here, so ConfirmSelfJoin sees none of the hard
			// dependencies as a target.
			bool IsTarget(IDependentComponent candidate) {
				return false;
			}
			return ConfirmSelfJoin(targetHardDependencies, IsTarget, addedData);
		}

		public override CxxViewResult ComputeMetadataAndConfigurationIssues(CxxViewResult input, CxxViewResult target, DataManager dataManager, out DataExecutionInfo info) {
			throw ExceptionHelper.InvalidOperation("Should not compute any metadata for calculated columns action.");
		}

		public override bool IsDependentOnInputDataForConfigurationIssues() {
			return false;
		}

		public override DataRecommendationPromptModel CreatePromptModel(DataManager dataManager, CxxViewResult originalViewResult, CxxViewResult addedViewResult, AddDataInput input) {
			throw ExceptionHelper.InvalidOperation("Should not show any ui for editing add data table recommendation");
		}

		public override AddDataOutputAction CloneWithNewSettings(DataRecommendationPromptModel promptControl) {
			throw ExceptionHelper.InvalidOperation("Should not show any ui for editing add data table recommendation");
		}

		/// <summary>
		/// Try pattern: true with the stored input when one was given, otherwise false with null.
		/// </summary>
		public override bool TryGetInputToAdaptSelectionsFrom(out InputParameter input) {
			if (inputToAdaptSelectionsFrom != null) {
				input = inputToAdaptSelectionsFrom;
				return true;
			}
			input = null;
			return false;
		}

		/// <summary>
		/// Example: inputs A and B with B to adapt from give selectedDataTable = table name,
		/// inputsWithSelections = ["A","B"], inputToAdaptSelectionsFrom = 1; either key is left out
		/// when the list is empty or no input was given.
		/// </summary>
		public override JsonBundle GetActionConfiguration() {
			JsonBundle configuration = new JsonBundle();
			configuration["selectedDataTable"] = dataTableName;
			if (inputsWithSelections.Count > 0) {
				configuration["inputsWithSelections"] = inputsWithSelections.Select(input => input.DisplayName).ToList();
			}
			if (inputToAdaptSelectionsFrom != null) {
				// The constructor check makes this input a member of the list, so the index that
				// is stored is a position in the exported name list.
				int index = inputsWithSelections.IndexOf(inputToAdaptSelectionsFrom);
				configuration["inputToAdaptSelectionsFrom"] = index;
			}
			return configuration;
		}
	}
	/// <summary>
	/// Output action that joins columns from the added data onto the target according to Settings;
	/// the settings are never changed, and every clone builds a new action.
	/// </summary>
	internal sealed class AddColumnsAction : AddDataOutputAction {
		public AddColumnsAction(AddColumnsSettings settings, ushort confidencePercentage, CxxSession session, GlobalMethodRegistry globalMethodRegistry) : base(confidencePercentage, AddDataOutputType.Columns, session, globalMethodRegistry, true) {
			Settings = settings;
		}
		public AddColumnsSettings Settings {
			get;
		}
		public override bool IsDependentOnInputDataForConfigurationIssues() {
			return true;
		}
		public override bool TryGetAddRowsOriginColumn(out string columnName) {
			columnName = null;
			return false;
		}
		public override bool TryGetPropertyName(DataPropertyClass propertyClass, out string propertyName) {
			propertyName = null;
			return false;
		}
		/// <summary>
		/// Keeps the settings, session and registry; only the confidence changes.
		/// </summary>
		public override AddDataOutputAction CloneWithNewConfidence(ushort newConfidence) {
			return new AddColumnsAction(Settings, newConfidence, Session, GlobalMethodRegistry);
		}
		public override LoadingView CreateLoadingView(LoadingView input, LoadingView target, DataManager dataManager) {
			return new AddColumnsLoadingView(Settings, input, target, Session, GlobalMethodRegistry, dataManager.Context.GetService<IDataPropertyRegistry>(), dataManager.Context.GetService<IPendingViewRequestsTrackerService>());
		}
		public override AddDataOutputExecutionResult Execute(AddDataInput input, CxxViewResult inputResult, CxxViewResult actionResult, DataColumnProducer target,
			ExecuteSettings settings, DataFunctionContextProvider dataFunctionContextProvider) {
			// Builds a new producer from the target producer, both view results and the join
			// settings.
			DataColumnProducer producer = input.AddColumns(target, inputResult, actionResult, Settings, dataFunctionContextProvider);
			return new AddDataOutputExecutionResult(null, producer, false);
		}
		public override AddDataValidation Validate(AddDataInput addedData, ICollection<IDependentComponent> targetHardDependencies, DataColumnProducer targetExistingProducer, DataManager dataManager) {
			// Only the target's existing producer counts as the target when checking the hard
			// dependencies for a self join.
			return ConfirmSelfJoin(targetHardDependencies, candidate => candidate.Equals(targetExistingProducer), addedData);
		}
		/// <summary>
		/// Runs the join calculation in Data mode with int.MaxValue as both limits, inside a
		/// tracked data task; issues found go into addColumnsIssues.
		/// </summary>
		public override CxxViewResult ComputeMetadataAndConfigurationIssues(CxxViewResult input, CxxViewResult target, DataManager dataManager, out DataExecutionInfo info) {
			IPendingViewRequestsTrackerService tracker = dataManager.Context.GetService<IPendingViewRequestsTrackerService>();
			PartialDataLoadReport addColumnsIssues = new PartialDataLoadReport();
			CxxViewResult result = tracker.TrackDataTask("AddColumnsMetadata", default,
				() => {
					AddColumnsImplementation.AddColumnsConfigurationResult configurationResult;
					AddColumnsImplementation.Properties columnProperties;
					return AddColumnsImplementation.CalculateResult(Settings, target, input, addColumnsIssues, Session, GlobalMethodRegistry,
						dataManager.Properties, false, AddColumnsImplementation.CalculationMode.Data, false, out configurationResult, out columnProperties, int.MaxValue, int.MaxValue);
				});
			// Built only after the tracked task has returned, so the report already holds any
			// issues from the calculation.
			info = DataExecutionInfo.Create(addColumnsIssues);
			return result;
		}
		public override DataRecommendationPromptModel CreatePromptModel(DataManager dataManager, CxxViewResult originalViewResult, CxxViewResult addedViewResult, AddDataInput input) {
			// Uses the standard sample row count as the input row limit for the prompt.
			return new AddColumnsPromptModel(this, originalViewResult, addedViewResult, dataManager, properties.Resources.AddColumnsPrompt_AddTitle, DataRecommendationPromptModel.RowCountToComputeSampleValuesOn);
		}
		public override AddDataOutputAction CloneWithNewSettings(DataRecommendationPromptModel promptModel) {
			// The prompt model must be the AddColumnsPromptModel created by CreatePromptModel, or
			// the cast throws; the current confidence is kept.
			return new AddColumnsAction(((AddColumnsPromptModel)promptModel).Settings, ConfidencePercentage, Session, GlobalMethodRegistry);
		}
	}
	/// <summary>
	/// State behind the add-columns prompt; Settings is the single mutable member and holds what
	/// the user edits.
	/// </summary>
	internal sealed class AddColumnsPromptModel : DataRecommendationPromptModel {
		private AddColumnsSettings settings;
		private readonly CxxSession session;
		private readonly GlobalMethodRegistry globalMethodRegistry;
		private readonly string dialogTitle;
		private readonly uint maxInputRowCount;

		/// <summary>
		/// Built from an existing producer: views come from its original and added data, services
		/// from the data manager context, and uint.MaxValue means no input row limit.
		/// </summary>
		public AddColumnsPromptModel(AddColumnsColumnProducer producer, DataManager dataManager, string dialogTitle)
			: this(dialogTitle, dataManager, producer.Settings, producer.OriginalData.GetViewResult(), producer.AddedData.GetViewResult(), dataManager.Context.GetService<CxxSession>(),
				dataManager.Context.GetService<GlobalMethodRegistry>(), uint.MaxValue) {
		}

		/// <summary>
		/// Built from a recommendation action, reusing its session and registry, with the row limit
		/// the caller passes.
		/// </summary>
		public AddColumnsPromptModel(AddColumnsAction outputActions, CxxViewResult originalView, CxxViewResult addedView, DataManager dataManager, string dialogTitle, uint maxInputRowCount)
			: this(dialogTitle, dataManager, outputActions.Settings, originalView, addedView, outputActions.Session, outputActions.GlobalMethodRegistry, maxInputRowCount) {
		}

		private AddColumnsPromptModel(string dialogTitle, DataManager dataManager, AddColumnsSettings settings, CxxViewResult originalView, CxxViewResult addedView,
			CxxSession session, GlobalMethodRegistry globalMethodRegistry, uint maxInputRowCount)
			: base(dataManager, originalView, addedView) {
			this.dialogTitle = dialogTitle;
			this.settings = settings;
			this.session = session;
			this.globalMethodRegistry = globalMethodRegistry;
			this.maxInputRowCount = maxInputRowCount;
		}

		public uint MaxInputRowCount {
			get {
				return this.maxInputRowCount;
			}
		}
		public string DialogTitle {
			get {
				return this.dialogTitle;
			}
		}
		public AddColumnsSettings Settings {
			get {
				return this.settings;
			}
			set {
				this.settings = value;
			}
		}
		public GlobalMethodRegistry GlobalMethodRegistry {
			get {
				return this.globalMethodRegistry;
			}
		}
		public CxxSession Session {
			get {
				return this.session;
			}
		}
	}
	[DoNotUseOutsideAssembly]
	internal sealed class AddColumnsRecommendationHeuristic : DataRecommendationHeuristic {
		/// <summary>
		/// Matchers are tried in the order they are added, from exact names to relaxed data types,
		/// ignored separators and known abbreviations.
		/// </summary>
		private readonly ImmutableList<RowsMatcher> matchers;
		/// <summary>
		/// Upper bound on matched column pairs; reaching it stops the matching and it caps the
		/// pairs in the settings.
		/// </summary>
		private const int MaxMatches = 5;

		public AddColumnsRecommendationHeuristic(DataManager dataManager) : base(dataManager, AddDataOutputType.Columns) {
			ImmutableListBuilder<RowsMatcher> matchersBuilder = new ImmutableListBuilder<RowsMatcher>();
			matchersBuilder.Add(new RowsMatcherByExactName());
			matchersBuilder.Add(new NameMatcherWithRelaxedDatatype());
			matchersBuilder.Add(new IgnoreWhitespaceHyphenUnderscoreMatcher());
			matchersBuilder.Add(new KnownAbbreviationsMatcher());
			matchers = matchersBuilder.Build();
		}

		public override AddDataOutputAction CreateRecommendation(LoadingView target, CxxViewResult targetSample, AddDataInput input, CxxViewResult inputSample,
			NotificationService notificationService, int minConfidence, Dictionary<LoadingView, CxxViewResult> dataSamplesCache, int sampleTimeout) {
			// Only simple data types may be source columns, except Currency, Real and SingleReal.
			Predicate<DataColumnSignature> validSourceColumn = dcs => ((dcs.DataType.IsSimple) && (dcs.DataType != DataType.Currency) && (dcs.DataType != DataType.Real) &&
				(dcs.DataType != DataType.SingleReal));

			// An input column's type may be used for a target column only if it casts to the
			// target type without precision loss.
			MatcherContext context = new MatcherContext(target, targetSample, input, inputSample, notificationService,
				validSourceColumn, (targetDataType, inputDataType) => inputDataType.CastsWithoutPrecisionLoss.Contains(targetDataType),
				minConfidence, dataSamplesCache, sampleTimeout, DataManager.Context.GetService<PromptService>());

			// Each matcher adds its matches to the shared context; the loop stops early once no
			// unmatched target or input columns remain or five pairs are found.
			foreach (RowsMatcher matcher in matchers) {
				// Checks for cancellation before each matcher, so a cancelled request stops
				// between matchers.
				ProgressService.CurrentProgress.CheckCancel();

				Dictionary<DataColumnSignature, DataColumnSignature> matched = matcher.Match(context);

				context.AddNewMatches(matched);

				if (context.NonMatchingTarget.Count == 0 || context.NonMatchingInput.Count == 0 || context.Match.Count >= MaxMatches) {
					return CreateRecommendation(context);
				}
			}
			return CreateRecommendation(context);
		}

		/// <summary>
		/// Recommendations are built at confidence 0, so the maximum is 0 as well.
		/// </summary>
		public override uint MaxConfidence {
			get {
				return 0;
			}
		}

		/// <summary>
		/// True for any positive minimum: with minConfidence 1 it returns true, with 0 it returns
		/// false, whatever the column counts.
		/// </summary>
		public override bool CannotReachMinConfidence(uint targetColumnCount, uint inputColumnCount, int minConfidence) {
			return 0 < minConfidence;
		}

		private AddColumnsAction CreateRecommendation(MatcherContext context) {
			// One matcher can add several pairs at once; if the total reaches 7, Take keeps only
			// the first 5 the enumeration yields, and these feed a left outer join with an empty
			// column list.
			AddColumnsSettings settings = new AddColumnsSettings(context.Match.Take(MaxMatches).ToDictionary(), JoinType.LeftOuterJoin, new List<DataColumnSignature>());
			return new AddColumnsAction(settings, 0, Session, GlobalMethodRegistry);
		}
	}
}
