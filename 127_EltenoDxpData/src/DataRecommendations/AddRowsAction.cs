/*
 * Adds the input's rows below the target's as a Rows output action that is always editable. Its
 * AddRowsSettings drive every step: the loading view, the metadata preview with its issues, the
 * prompt model shown for editing, and the final AddRows call. Editing produces a new action
 * through CloneWithNewSettings instead of changing this one.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;

namespace Elteno.Dxp.Data.DataRecommendations;

internal sealed class AddRowsAction : AddDataOutputAction {
    /// <summary>
    /// Optional hook that receives the settings and the target producer right before rows are
    /// added; both clone methods keep the same hook.
    /// </summary>
    private readonly Action<AddRowsSettings, DataColumnProducer> beforeExecution;

    public AddRowsAction(AddRowsSettings settings, ushort confidencePercentage, Action<AddRowsSettings, DataColumnProducer> beforeExecution, CxxSession session, GlobalMethodRegistry globalMethodRegistry)
        : base(confidencePercentage, AddDataOutputType.Rows, session, globalMethodRegistry, true) {
        Settings = settings;
        this.beforeExecution = beforeExecution;
    }

    public static string DefaultOriginColumnName => Elteno.Dxp.Data.Properties.Resources.DataRecommendationsAddRowsNewColumnName;

    public AddRowsSettings Settings { get; }

    public override AddDataOutputAction CloneWithNewConfidence(ushort newConfidence) {
        return new AddRowsAction(Settings, newConfidence, beforeExecution, Session, GlobalMethodRegistry);
    }

    /// <summary>
    /// The origin column is reported only when the settings name one; a null or empty name gives
    /// false.
    /// </summary>
    public override bool TryGetAddRowsOriginColumn(out string columnName) {
        columnName = Settings.RowSourceColumnName;
        return !string.IsNullOrEmpty(columnName);
    }

    /// <summary>
    /// Adding rows maps no data property names, so this always reports none.
    /// </summary>
    public override bool TryGetPropertyName(DataPropertyClass propertyClass, out string propertyName) {
        propertyName = null;
        return false;
    }

    public override LoadingView CreateLoadingView(LoadingView input, LoadingView target, DataManager dataManager) {
        return new AddRowsLoadingView(Settings, input, target, Session, GlobalMethodRegistry, dataManager.Context.GetService<Elteno.Dxp.Data.DataProperties.IDataPropertyRegistry>(), dataManager.Context.GetService<Elteno.Dxp.Data.AsyncImport.IPendingViewRequestsTrackerService>());
    }

    /// <summary>
    /// The result has no table and is never a new table; it carries only the producer that AddRows
    /// returned.
    /// </summary>
    public override AddDataOutputExecutionResult Execute(AddDataInput input, CxxViewResult inputResult, CxxViewResult actionResult, DataColumnProducer target, ExecuteSettings settings, DataFunctionContextProvider dataFunctionContextProvider) {
        beforeExecution?.Invoke(Settings, target);

        var producer = input.AddRows(target, inputResult, actionResult, Settings, dataFunctionContextProvider);
        return new AddDataOutputExecutionResult(null, producer, false);
    }

    public override DataRecommendationPromptModel CreatePromptModel(DataManager dataManager, CxxViewResult originalViewResult, CxxViewResult addedViewResult, AddDataInput input) {
        return new AddRowsPromptModel(this, originalViewResult, addedViewResult, dataManager, Elteno.Dxp.Data.Properties.Resources.AddRowsPrompt_AddTitle, input.DisplayName);
    }

    /// <summary>
    /// The prompt model must be an AddRowsPromptModel or the cast throws; its current settings
    /// become the new action's.
    /// </summary>
    public override AddDataOutputAction CloneWithNewSettings(DataRecommendationPromptModel promptModel) {
        var c = (AddRowsPromptModel)promptModel;
        return CloneWithNewSettings(c.Settings);
    }

    /// <summary>
    /// In the cycle check, the target is whichever dependency equals the existing target producer.
    /// </summary>
    public override AddDataValidation Validate(AddDataInput addedData, ICollection<IDependentComponent> targetHardDependencies, DataColumnProducer targetExistingProducer, DataManager dataManager) {
        return ConfirmSelfJoin(targetHardDependencies, candidate => candidate.Equals(targetExistingProducer), addedData);
    }

    /// <summary>
    /// Runs the add-rows calculation in data mode, with both limits at int.MaxValue, as a task
    /// tracked under the name AddRowsMetadata. Issues found along the way collect in a partial load
    /// report that becomes the returned info, and the calculation's other outputs are discarded.
    /// </summary>
    public override CxxViewResult ComputeMetadataAndConfigurationIssues(CxxViewResult input, CxxViewResult target, DataManager dataManager, out DataExecutionInfo info) {
        var pendingViewRequestsTrackerService = dataManager.Context.GetService<IPendingViewRequestsTrackerService>();
        var addRowsIssues = new PartialDataLoadReport();
        var result = pendingViewRequestsTrackerService.TrackDataTask("AddRowsMetadata", 0, () => AddRowsImplementation.CalculateResult(Settings, target, input, addRowsIssues, Session, GlobalMethodRegistry, dataManager.Properties,
                false, AddRowsImplementation.CalculationMode.Data, out _, out _, out _, int.MaxValue, int.MaxValue));
        info = DataExecutionInfo.Create(addRowsIssues);
        return result;
    }

    public override bool IsDependentOnInputDataForConfigurationIssues() {
        return !Settings.PerformAutomaticMatch; // PerformAutomaticMatch changes which new rows are added, which may change type or transformation resulting in new or resolved issues
    }

    /// <summary>
    /// Keeps the confidence, hook, session and registry; only the settings change.
    /// </summary>
    internal AddRowsAction CloneWithNewSettings(AddRowsSettings settings) {
        return new AddRowsAction(settings, ConfidencePercentage, beforeExecution, Session, GlobalMethodRegistry);
    }
}
