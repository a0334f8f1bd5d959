/*
 * Builds the result view of an add-rows operation from two upstream loading views: the target,
 * which is the first dependency, and the input, which is the second. For requests that allow
 * arbitrary row values and must stay within the requested row count, ComputeLimits divides the row
 * budget between the two sides and passes rows one side cannot use to the other; the add-columns
 * view reuses this split. The view itself comes from CalculateResult, run in a progress subtask,
 * after which execution info is recorded from the load report. Origin-column answers come from the
 * settings rather than from a dependency.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using static Elteno.Dxp.Data.Producers.AddRowsImplementation;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.AsyncImport {
	internal class AddRowsLoadingView : LoadingViewWithInputs
	{
        private readonly AddRowsSettings settings;
        private readonly CxxSession session;
        private readonly GlobalMethodRegistry globalMethodRegistry;

        /// <summary>
        /// Target is listed first, which matches the order in which GetTwoInputs returns the two
        /// views in CreateViewCore.
        /// </summary>
        public AddRowsLoadingView(AddRowsSettings settings,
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

        protected override string DisplayName { get { return Resources.LoadingView_AddRows_SubProgressTitle; } }

        public override string SuggestedOriginColumnName {
            get {
                // Reads the configured original row source value instead of asking a dependency.
                return this.settings.OriginalRowSourceValue;
            }
        }

        public override bool TryGetAddRowsOriginColumn(out string columnName) 
        {
            // Succeeds only when the settings name a non-empty row source column. A null or empty
            // name returns false, with columnName still set to that value.
            columnName = settings.RowSourceColumnName;
            return !string.IsNullOrEmpty(columnName);
        }

        /// <summary>
        /// Splits maxRows between target and input, and the target gets the odd row. A side whose
        /// whole table fits in its half is left unlimited, and its unused share goes to the other
        /// side. For example, with maxRows 7 the halves are 3 and 4. A 2-row target and a 10-row
        /// input give targetLimit int.MaxValue and inputLimit 3 + (4 - 2) = 5, a total of 7. When
        /// both tables exceed their halves, the limits stay at 4 and 3.
        /// </summary>
        internal static void ComputeLimits(ulong maxRows, int targetRowCount, int inputRowCount, out int targetLimit, out int inputLimit)
        {
            int halfMaxRows = (int)maxRows / 2;
            // Adds one when maxRows is odd, so the two halves add up to maxRows; for example, 7
            // gives 3 and 4.
            int halfMaxRowsCeiling = halfMaxRows +  ((maxRows % 2 != 0) ? 1 : 0);

            targetLimit = halfMaxRowsCeiling;  
            inputLimit = halfMaxRows;

            if (targetRowCount <= halfMaxRowsCeiling)
            {
                targetLimit = int.MaxValue; // no limitation necessary for table that are very small
                if (inputRowCount > halfMaxRows)
                {		// shift of limit (by using 2 separate limits) can only help if target < 2*limit or input < 2*limit
                    inputLimit = halfMaxRows + (halfMaxRowsCeiling - targetRowCount); // shift "unused" rows from target over to input
                }
            }

            // This check runs after the target case, so when both tables fit in their halves, both
            // limits end up as int.MaxValue.
            if (inputRowCount <= halfMaxRows)
            {
                inputLimit = int.MaxValue; // no limitation necessary for table that are very small
                if (targetRowCount > halfMaxRowsCeiling)
                {		// shift of limit (by using 2 separate limits) can only help if target < 2*limit or input < 2*limit
                    targetLimit = halfMaxRowsCeiling + (halfMaxRows - inputRowCount); // shift "unused" rows from input over to target
                }
            }
        }

        protected override bool AllowLimitationForCache(ulong minimumRows, LoadingViewRequestOptions options)
        {/* AllowArbitraryRowValues can cause too small dependency requests, and we can then cache that result */
            // A zero-row request, or one without AllowArbitraryRowValues, may be limited for
            // caching. With that flag and any nonzero minimumRows, this returns false.
            return minimumRows == 0 || !options.HasFlag(LoadingViewRequestOptions.AllowArbitraryRowValues);
        }

        protected override bool NeedsAllInputDataForSample(ProgressHandler currentSubTree, LoadingViewRequestOptions options)
		{
            return false;
        }

		protected override CxxViewResult CreateViewCore(LoadingViewWithInputsInput inputs, ulong minimumRows, LoadingViewRequestOptions options, IDataPropertyRegistry dataPropertyRegistry)
        {
            CxxViewResult target = inputs.GetTwoInputs<CxxViewResult>(out CxxViewResult input);

            int targetLimit = int.MaxValue;
            int inputLimit = int.MaxValue;

            // Limits are computed only for a finite request that carries both
            // AllowArbitraryRowValues and LimitToRequestedRowCount. Otherwise both sides stay
            // unlimited at int.MaxValue.
            if (minimumRows < ulong.MaxValue
                    && options.HasFlag(LoadingViewRequestOptions.AllowArbitraryRowValues)
                    && options.HasFlag(LoadingViewRequestOptions.LimitToRequestedRowCount))
            {
                ComputeLimits(minimumRows, target.RowCount, input.RowCount, out targetLimit, out inputLimit);
            }

            CxxViewResult view = null;
            ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressForAddRowsColumnProducer, () => 
            {
                PartialDataLoadReport report = new PartialDataLoadReport();
                // The two limits go to CalculateResult together with a flag that is true only for
                // a ulong.MaxValue request. Of its three out values, only the second, the
                // configuration result, is kept.
                view = CalculateResult(settings, target, input, report, session, globalMethodRegistry, dataPropertyRegistry, minimumRows == ulong.MaxValue,
                    CalculationMode.Data | CalculationMode.ConfigurationResult, out _, out var configurationResult, out _, targetLimit, inputLimit);
                // Execution info combines the report filled by CalculateResult, that configuration
                // result and the requested minimumRows.
                SetDataExecutionInfo(AddRowsColumnProducer.CreateDataExecutionInfo(report, configurationResult), minimumRows);
            });

            return view;
		}
	}
}
