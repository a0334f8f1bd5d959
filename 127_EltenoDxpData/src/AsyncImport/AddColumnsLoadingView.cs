/*
 * Builds the result view of an add-columns operation from two upstream loading views: the target,
 * which is the first dependency, and the input, which is the second. When a request allows
 * arbitrary row values and must stay within the requested row count, it splits the row budget
 * between the two sides with AddRowsLoadingView.ComputeLimits. It then runs CalculateResult inside
 * a progress subtask and records execution info from the load report and the configuration result.
 * Questions about the origin column are answered by the target dependency.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using static Elteno.Dxp.Data.Operations.AddColumnsImplementation;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.AsyncImport {

	internal class AddColumnsLoadingView : LoadingViewWithInputs
    {
        private readonly AddColumnsSettings settings;
        private readonly CxxSession session;
        private readonly GlobalMethodRegistry globalMethodRegistry;

        /// <summary>
        /// The dependency list puts target before input, so Dependencies[0] and the value returned
        /// by GetTwoInputs are both the target.
        /// </summary>
        public AddColumnsLoadingView(AddColumnsSettings settings,
            LoadingView input,
			LoadingView target,
            CxxSession session,
            GlobalMethodRegistry globalMethodRegistry,
            IDataPropertyRegistry dataPropertyRegistry,
            IPendingViewRequestsTrackerService trackerService)
            : base(new List<LoadingView> { target, input }, globalMethodRegistry, dataPropertyRegistry, session, trackerService)
        {
            this.settings = settings;
            this.session = session;
            this.globalMethodRegistry = globalMethodRegistry;
        }

        protected override string DisplayName { get { return Resources.LoadingView_AddColumns_SubProgressTitle; } }

        public override string SuggestedOriginColumnName {
            get {
                // Delegates to the target view, which is Dependencies[0].
                return Dependencies[0].SuggestedOriginColumnName;
            }
        }

        public override bool TryGetAddRowsOriginColumn(out string columnName) {
			return Dependencies[0].TryGetAddRowsOriginColumn(out columnName);
        }

        protected override bool NeedsAllInputDataForSample(ProgressHandler currentSubTree, LoadingViewRequestOptions options)
		{
            // Reports that building a sample never needs all input data to be loaded first.
            return false;
        }

        protected override bool AllowLimitationForCache(ulong minimumRows, LoadingViewRequestOptions options)
        {/* AllowArbitraryRowValues can cause too small dependency requests, and we can then cache that result */
            // True for a zero-row request or for one without AllowArbitraryRowValues. For example,
            // minimumRows 500 with that flag set gives false.
            return minimumRows == 0 || !options.HasFlag(LoadingViewRequestOptions.AllowArbitraryRowValues);
        }

        protected override CxxViewResult CreateViewCore(LoadingViewWithInputsInput inputs, ulong minimumRows, LoadingViewRequestOptions options, IDataPropertyRegistry dataPropertyRegistry)
        {
            CxxViewResult target = inputs.GetTwoInputs<CxxViewResult>(out CxxViewResult input);

            int targetLimit = int.MaxValue;
            int inputLimit = int.MaxValue;

            // Both limits stay at int.MaxValue unless three things hold: the request is finite
            // (not ulong.MaxValue), AllowArbitraryRowValues is set and LimitToRequestedRowCount is
            // set.
            if (minimumRows < ulong.MaxValue
                    && options.HasFlag(LoadingViewRequestOptions.AllowArbitraryRowValues)
                    && options.HasFlag(LoadingViewRequestOptions.LimitToRequestedRowCount))
            {
                // Uses the add-rows split. For example, 7 rows with a 2-row target leaves the
                // target unlimited and gives the input a limit of 5.
                AddRowsLoadingView.ComputeLimits(minimumRows, target.RowCount, input.RowCount, out targetLimit, out inputLimit);
            }

            // Join-row mapping is always requested for this view.
            const bool generateJoinrowMapping = true;

            CxxViewResult view = null;
            ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressForAddColumnsProducer, () => {
                PartialDataLoadReport report = new PartialDataLoadReport();
                // The flag passed after dataPropertyRegistry is true only when minimumRows is
                // ulong.MaxValue. The view is assigned inside the subtask lambda.
                view = CalculateResult(settings, target, input, report, session, globalMethodRegistry, dataPropertyRegistry, minimumRows == ulong.MaxValue,
                    CalculationMode.Data | CalculationMode.ConfigurationResult, generateJoinrowMapping, out var configurationResult, out _, targetLimit, inputLimit);
                // Execution info combines the report that CalculateResult filled with its
                // configuration result, tagged with the requested minimumRows.
                SetDataExecutionInfo(AddColumnsColumnProducer.CreateDataExecutionInfo(report, configurationResult), minimumRows);
            });

            return view;
        }
    }
}
