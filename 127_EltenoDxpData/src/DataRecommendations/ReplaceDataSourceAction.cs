/*
 * Recommendation output that swaps the data source behind an existing column producer for the
 * added data, with a default confidence of 100. Metadata computation returns a clone of the input
 * view with empty execution info, loading wraps the input view without owning it, and prompt
 * models and setting changes are not supported. Validate checks for a self join against the
 * existing producer. Execute then finds the producer's table, takes the operation that produces
 * the target from that table's source view, and has the input replace that source, returning the
 * new target column.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.Persistence;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal sealed class ReplaceDataSourceAction : AddDataOutputAction
    {
        /// <summary>
        /// Public entry point; passes 100 as the default confidence to the private constructor.
        /// </summary>
        public ReplaceDataSourceAction(CxxSession session, GlobalMethodRegistry globalMethodRegistry) :
            this(100, session, globalMethodRegistry)
        { }

        /// <summary>
        /// Shared by the public constructor and CloneWithNewConfidence; the output type is always
        /// Replace.
        /// </summary>
        private ReplaceDataSourceAction(ushort confidence, CxxSession session, GlobalMethodRegistry globalMethodRegistry) :
            base(confidence, AddDataOutputType.Replace, session, globalMethodRegistry, false)
        { }

        public override bool IsDependentOnInputDataForConfigurationIssues()
        {
            return false;
        }

        public override bool TryGetAddRowsOriginColumn(out string columnName)
        {
            columnName = null;
            return false;
        }

        public override bool TryGetPropertyName(DataPropertyClass propertyClass, out string propertyName)
        {
            propertyName = null;
            return false;
        }

        /// <summary>
        /// Keeps the same session and method registry; only the confidence changes.
        /// </summary>
        public override AddDataOutputAction CloneWithNewConfidence(ushort newConfidence)
        {
            return new ReplaceDataSourceAction(newConfidence, Session, GlobalMethodRegistry);
        }

        public override LoadingView CreateLoadingView(LoadingView input, LoadingView target, DataManager dataManager)
        {
            return new NonOwningLoadingViewWrapper(input, dataManager.Context.GetService<IPendingViewRequestsTrackerService>());
        }

        /// <summary>
        /// Nothing is computed: the input's underlying view is cloned and the info is empty, so the
        /// result mirrors the input.
        /// </summary>
        public override CxxViewResult ComputeMetadataAndConfigurationIssues(CxxViewResult input, CxxViewResult target, DataManager dataManager, out DataExecutionInfo info)
        {
            info = DataExecutionInfo.CreateEmpty();
            return input.CloneUnderlyingView();
        }

        public override DataRecommendationPromptModel CreatePromptModel(DataManager dataManager, CxxViewResult originalViewResult, CxxViewResult addedViewResult, AddDataInput input)
        {
            throw new NotSupportedException();
        }

        public override AddDataOutputAction CloneWithNewSettings(DataRecommendationPromptModel promptModel)
        {
            throw new NotSupportedException();
        }

        public override AddDataValidation Validate(AddDataInput addedData, ICollection<IDependentComponent> targetHardDependencies, DataColumnProducer targetExistingProducer, DataManager dataManager)
        {
            // A dependency counts as a self join only when it equals the producer being replaced.
            return ConfirmSelfJoin(targetHardDependencies, candidate => candidate.Equals(targetExistingProducer), addedData);
        }

        public override AddDataOutputExecutionResult Execute(AddDataInput input, CxxViewResult inputResult, CxxViewResult actionResult, DataColumnProducer target, ExecuteSettings settings, DataFunctionContextProvider dataFunctionContextProvider)
        {
            // The table is found through the target's ancestors, so the target must sit inside a
            // DataTable.
            DataTable targetTable = target.Context.GetAncestor<DataTable>();
            // The operation is taken from a freshly generated source view of the table, not from
            // the input.
            DataOperation dataSourceOperation = targetTable.GenerateSourceView().Internals.GetOperation(target);

            var newTargetColumn = input.ReplaceDataSource(targetTable, dataSourceOperation, inputResult, dataFunctionContextProvider);
            // No table is reported; the new column producer from ReplaceDataSource is returned
            // instead.
            return new AddDataOutputExecutionResult(null, newTargetColumn, false);
        }
    }
}
