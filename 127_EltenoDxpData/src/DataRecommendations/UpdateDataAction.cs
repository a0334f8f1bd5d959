/*
 * Recommendation output that passes the added data to UpdateData on the input, together with the
 * data manager, for a named output parameter. Execute requires a null target and returns no table
 * or column. Validation returns an empty result without checking dependencies, and loading wraps
 * the input view without owning it. Cloning, the add-rows lookup, metadata computation, prompt UI
 * and configuration export all throw. An optional input parameter is held only so that
 * TryGetInputToAdaptSelectionsFrom can hand it out.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal class UpdateDataAction : DataFunctionSpecificOutputAction
    {
        /// <summary>
        /// Stored directly for Execute, unlike PropertyAction, which reaches the manager through a
        /// handle.
        /// </summary>
        private readonly DataManager dataManager;
        /// <summary>
        /// May be null; TryGetInputToAdaptSelectionsFrom then reports false.
        /// </summary>
        private readonly InputParameter inputToAdaptSelectionsFrom;

        /// <summary>
        /// outputParameterName is used only for the progress text and is not stored.
        /// </summary>
        internal UpdateDataAction(DataManager dataManager, string outputParameterName, InputParameter inputToAdaptSelectionsFrom)
            : base(AddDataOutputType.UpdateData, dataManager, string.Empty, GetProgressName(outputParameterName))
        {
            this.dataManager = dataManager;
            this.inputToAdaptSelectionsFrom = inputToAdaptSelectionsFrom;
        }

        private static string GetProgressName(string outputParameterName)
        {
            return Localization.Format(Properties.Resources.SummaryView_UpdateDataFunctionParameterProgressName, outputParameterName);
        }

        public override AddDataOutputExecutionResult Execute(AddDataInput input, CxxViewResult inputResult, CxxViewResult actionResult, DataColumnProducer target, ExecuteSettings settings, DataFunctionContextProvider dataFunctionContextProvider)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.Validate(target == null, "Should not have a target");

            input.UpdateData(this.dataManager, inputResult, dataFunctionContextProvider);
            return new AddDataOutputExecutionResult(null, null, false);
        }

        /// <summary>
        /// Any call throws, so this action is never copied with another confidence.
        /// </summary>
        public override AddDataOutputAction CloneWithNewConfidence(ushort newConfidence)
        {
            throw new InvalidOperationException("Unexpected call to CloneWithNewConfidence");
        }

        /// <summary>
        /// Throws instead of reporting false, so callers must not ask this action for an origin
        /// column.
        /// </summary>
        public override bool TryGetAddRowsOriginColumn(out string columnName)
        {
            throw new InvalidOperationException("Unexpected call to TryGetAddRowsOriginColumn");
        }

        public override bool TryGetPropertyName(DataPropertyClass propertyClass, out string propertyName)
        {
            propertyName = null;
            return false;
        }

        /// <summary>
        /// Target must be null; the input view is wrapped without taking ownership.
        /// </summary>
        public override LoadingView CreateLoadingView(LoadingView input, LoadingView target, DataManager dataManager)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.Validate(target == null, "Should not have target");
            return new NonOwningLoadingViewWrapper(input, dataManager.Context.GetService<IPendingViewRequestsTrackerService>());
        }

        /// <summary>
        /// Never rejects: no hard dependencies or self joins are checked.
        /// </summary>
        public override AddDataValidation Validate(AddDataInput addedData,  ICollection<IDependentComponent> targetHardDependencies,  DataColumnProducer targetExistingProducer,  DataManager dataManager)
        {
            return new AddDataValidation();
        }

        /// <summary>
        /// Any call throws, so no metadata is ever computed for this action.
        /// </summary>
        public override CxxViewResult ComputeMetadataAndConfigurationIssues(CxxViewResult input, CxxViewResult target, DataManager dataManager, out DataExecutionInfo info)
        {
            throw new NotSupportedException();
        }

        public override bool IsDependentOnInputDataForConfigurationIssues()
        {
            return false;
        }

        public override DataRecommendationPromptModel CreatePromptModel(DataManager dataManager, CxxViewResult originalViewResult, CxxViewResult addedViewResult, AddDataInput input)
        {
            throw new NotSupportedException();
        }

        public override AddDataOutputAction CloneWithNewSettings(DataRecommendationPromptModel promptControl)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the stored input parameter when one was given; otherwise returns false with
        /// null.
        /// </summary>
        public override bool TryGetInputToAdaptSelectionsFrom(out InputParameter input)
        {
            if (inputToAdaptSelectionsFrom != null)
            {
                input = inputToAdaptSelectionsFrom;
                return true;
            }

            input = null;
            return false;
        }

        /// <summary>
        /// Unlike the property actions, this action exports no configuration; any call throws.
        /// </summary>
        public override JsonBundle GetActionConfiguration()
        {
            throw new NotSupportedException();
        }
    }
}
