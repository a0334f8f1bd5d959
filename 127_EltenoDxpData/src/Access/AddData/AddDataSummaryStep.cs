/*
 * Wraps an existing AddDataSummary model as an add-data step whose only prompt is that model, and
 * which takes nothing from the previous step.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.AddData
{
    /// <summary>
    /// Custom step, currently only used for displaying circular dependency problems.
    /// </summary>
    internal class AddDataSummaryStep : AddDataStep
    {
        private readonly AddDataSummary model;

        public AddDataSummaryStep(AddDataSummary addDataSummary)
        {
            model = addDataSummary;
        }

        public override void Init(AddDataStep previousStep) { }

        public override IEnumerable<PromptRequest> EnumerateModels(DataManager dataManager, AddDataFlowContext context)
        {
            // Yields this single request on every enumeration and ignores dataManager and context.
            yield return new PromptRequest(model);
        }
    }
}
