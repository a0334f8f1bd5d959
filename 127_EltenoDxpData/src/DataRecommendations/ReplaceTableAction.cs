/*
 * Recommendation output that replaces a whole fixed data table with the added data, at confidence
 * 100 unless cloned with another value. It reports no property name or add-rows origin column and
 * supports no prompt model. Metadata and loading pass through unchanged, apart from cloning or
 * wrapping the input view. Validate extends the self-join check with the names of tables to be
 * embedded and columns to be removed when the input reports external capabilities. Execute has the
 * input replace the table and returns the table's producer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal sealed class ReplaceTableAction : AddDataOutputAction
    {
        /// <summary>
        /// The table to replace; it is fixed for the action's life and carried into every clone.
        /// </summary>
        private readonly DataTable targetTable;

        public ReplaceTableAction(DataTable targetTable, CxxSession session, GlobalMethodRegistry globalMethodRegistry) :
            this(100, targetTable, session, globalMethodRegistry)
        { }

        private ReplaceTableAction(ushort confidence, DataTable targetTable, CxxSession session, GlobalMethodRegistry globalMethodRegistry) :
            base(confidence, AddDataOutputType.Replace, session, globalMethodRegistry, false)
        {
            this.targetTable = targetTable;
        }

        public override bool IsDependentOnInputDataForConfigurationIssues()
        {
            return false;
        }

        public override bool TryGetPropertyName(DataPropertyClass propertyClass, out string name)
        {
            name = null;
            return false;
        }

        public override bool TryGetAddRowsOriginColumn(out string columnName)
        {
            columnName = null;
            return false;
        }

        /// <summary>
        /// Copies the same target table, session and registry; only the confidence differs.
        /// </summary>
        public override AddDataOutputAction CloneWithNewConfidence(ushort newConfidence)
        {
            return new ReplaceTableAction(newConfidence, targetTable, Session, GlobalMethodRegistry);
        }

        /// <summary>
        /// Wraps the input view without taking ownership; the target view is not used.
        /// </summary>
        public override LoadingView CreateLoadingView(LoadingView input, LoadingView target, DataManager dataManager)
        {
            return new NonOwningLoadingViewWrapper(input, dataManager.Context.GetService<IPendingViewRequestsTrackerService>());
        }

        public override DataRecommendationPromptModel CreatePromptModel(DataManager dataManager, CxxViewResult originalViewResult, CxxViewResult addedViewResult, AddDataInput input)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Metadata is the input view cloned, with empty execution info.
        /// </summary>
        public override CxxViewResult ComputeMetadataAndConfigurationIssues(CxxViewResult input, CxxViewResult target, DataManager dataManager, out DataExecutionInfo info)
        {
            info = DataExecutionInfo.CreateEmpty();
            return input.CloneUnderlyingView();
        }

        public override AddDataOutputAction CloneWithNewSettings(DataRecommendationPromptModel promptModel)
        {
            throw new NotSupportedException();
        }

        public override AddDataValidation Validate(AddDataInput input, ICollection<IDependentComponent> targetHardDependencies,
            DataColumnProducer targetExistingProducer, DataManager dataManager)
        {
            // A self join here means a hard dependency equal to the table's existing producer.
            AddDataValidation validation =
                ConfirmSelfJoin(targetHardDependencies, candidate => candidate.Equals(targetExistingProducer), input);

            DataAdapterCapabilities capabilities;
            // Only inputs with external capabilities get these lists; otherwise the validation
            // holds only the self-join result.
            if (input.TryGetExternalCapabilities(out capabilities))
            {
                // Adds the names of the tables that the target table reports will be embedded when
                // it is replaced with an external source.
                validation.TablesThatWillBeEmdeddedByReplaceWithExternal.AddRange(this.targetTable.TablesThatWillBeEmdeddedByReplaceWithExternal().Select(t => t.Name));
                // The target table chooses these columns from the input's capabilities, so inputs
                // with different capabilities can give different lists.
                validation.ColumnsToRemoveBeforeReplaceWithExternal.AddRange(this.targetTable.ColumnsToRemoveBeforeReplaceWithExternal(capabilities).Select(c => c.Name));
            }

            return validation;
        }

        public override AddDataOutputExecutionResult Execute(AddDataInput input, CxxViewResult inputResult, CxxViewResult actionResult, DataColumnProducer target,
            ExecuteSettings settings, DataFunctionContextProvider dataFunctionContextProvider)
        {
            // The table object stays the same, so its own producer is returned as the new target.
            input.ReplaceTable(targetTable, inputResult, dataFunctionContextProvider);
            return new AddDataOutputExecutionResult(null, targetTable.Producer, false);
        }
    }
}
