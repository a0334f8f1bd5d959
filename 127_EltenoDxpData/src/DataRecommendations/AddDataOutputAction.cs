/*
 * Defines the base for one way of adding input data to a target: a confidence score, an output
 * type, a session and method registry, and an editable flag. Subclasses fill in the abstract steps
 * for building a loading view, computing metadata and configuration issues, building and applying
 * prompt models, executing the add, and validating. They share ConfirmSelfJoin, which checks
 * whether adding the input would close a dependency cycle with the target and records how the
 * input will then be handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.DataRecommendations;

internal abstract class AddDataOutputAction {
    protected AddDataOutputAction(ushort confidencePercentage, AddDataOutputType type, CxxSession session, GlobalMethodRegistry globalMethodRegistry, bool isEditable) {
        ConfidencePercentage = confidencePercentage;
        AddDataOutputType = type;
        Session = session;
        GlobalMethodRegistry = globalMethodRegistry;
        IsEditable = isEditable;
    }

    public CxxSession Session { get; }

    public GlobalMethodRegistry GlobalMethodRegistry { get; }

    public ushort ConfidencePercentage { get; }

    public AddDataOutputType AddDataOutputType { get; }

    public bool IsEditable { get; }

    /// <summary>
    /// Subclasses override this to report that their output cannot carry transformations; the base
    /// allows them.
    /// </summary>
    public virtual bool OutputCanHaveTransformations => true;

    /// <summary>
    /// By default there is no input to adapt selections from: the out value is null and the result
    /// is false.
    /// </summary>
    public virtual bool TryGetInputToAdaptSelectionsFrom(out InputParameter input) {
        input = null;
        return false;
    }

    /// <summary>
    /// The default configuration is an empty bundle.
    /// </summary>
    public virtual JsonBundle GetActionConfiguration() {
        return new();
    }

    public abstract bool TryGetAddRowsOriginColumn(out string columnName);

    public abstract bool TryGetPropertyName(DataPropertyClass propertyClass, out string propertyName);

    public abstract AddDataOutputAction CloneWithNewConfidence(ushort newConfidence);

    public abstract LoadingView CreateLoadingView(LoadingView input, LoadingView target, DataManager dataManager);

    public abstract CxxViewResult ComputeMetadataAndConfigurationIssues(CxxViewResult input, CxxViewResult target, DataManager dataManager, out DataExecutionInfo configurationIssues);

    public abstract bool IsDependentOnInputDataForConfigurationIssues();

    public abstract DataRecommendationPromptModel CreatePromptModel(DataManager dataManager, CxxViewResult originalViewResult, CxxViewResult addedViewResult, AddDataInput input);

    public abstract AddDataOutputAction CloneWithNewSettings(DataRecommendationPromptModel promptModel);

    public abstract AddDataOutputExecutionResult Execute(AddDataInput input, CxxViewResult inputResult, CxxViewResult actionResult, DataColumnProducer target, ExecuteSettings settings, DataFunctionContextProvider dataFunctionContextProvider);

    public abstract AddDataValidation Validate(AddDataInput addedData, ICollection<IDependentComponent> targetHardDependencies, DataColumnProducer targetExistingProducer, DataManager dataManager);

    /// <summary>
    /// Returns an empty validation when the added input has neither hard nor soft dependencies.
    /// Otherwise the list holds the input's hard and soft dependencies plus the target's hard ones.
    /// The cycle check walks each component's hard dependencies, except that any component isTarget
    /// accepts is given the whole list as its dependencies. If a cycle is found, the input's
    /// display name goes into the embed or manual-refresh list according to its CyclicBehavior, and
    /// any other value throws.
    /// </summary>
    protected static AddDataValidation ConfirmSelfJoin(ICollection<IDependentComponent> targetHardDependencies, Func<IDependentComponent, bool> isTarget, AddDataInput addedData) {
        var result = new AddDataValidation();

        var dependencies = new List<IDependentComponent>(addedData.GetHardDependencies().Concat(addedData.GetSoftDependencies()));
        if (dependencies.Count == 0) {
            return result;
        }

        dependencies.AddRange(targetHardDependencies);

        var circularReferenceExists =  TopologicalSort.CircularReferenceExists(dependencies, (IDependentComponent dcp) => {
            if (!isTarget(dcp)) return dcp.GetHardDependencies();

            ICollection<IDependentComponent> x = dependencies;

            // Our dependents are our soft dependents and our current hard dependents, except for ourselves
            // NOTE: The soft dependents of addedData have been added to "dependencies"
            return x;
        });
        if (circularReferenceExists) {
            switch (addedData.CyclicBehavior) {
                case AddDataInput.CircularReferenceBehavior.Embed: result.InputsThatWillBeEmbeddedDueToCircularReference.Add(addedData.DisplayName); break;
                case AddDataInput.CircularReferenceBehavior.ManualRefresh: result.InputsThatWillUseManualRefreshDueToCircularReference.Add(addedData.DisplayName); break;
                default: throw new EnumNotImplementedException<AddDataInput.CircularReferenceBehavior>(addedData.CyclicBehavior);
            }
        }

        return result;
    }

    /// <summary>
    /// Per-run options passed to Execute: the name for a new table and whether filters are created
    /// automatically.
    /// </summary>
    public class ExecuteSettings {

        public ExecuteSettings(string newUniqueTableName, bool autoCreateFilters) {
            NewUniqueTableName = newUniqueTableName;
            AutoCreateFilters = autoCreateFilters;
        }

        public string NewUniqueTableName { get; }

        public bool AutoCreateFilters { get; }
    }
}
