/*
 * Loads an expression transformation and merges it with consecutive expression transformations
 * upstream, so a chain can run as one operation. `GetExpressionTransformationCombination` first
 * asks the input for its combination, which recurses down the chain. In a deferred step it then
 * appends this transformation's info. When the new step can't be combined, the chain up to here
 * runs at once and the combination is reset to the resulting view. `CreateInputs` wraps that
 * combination task, and `CreateViewCore` runs it through `ExecuteTransformation` to produce the
 * final `CxxViewResult`.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;

namespace Elteno.Dxp.Data.AsyncImport
{
    internal sealed class ExpressionTransformationLoadingView : TransformationLoadingView
    {
        /// <summary>
        /// Optional; it only runs when all rows are requested.
        /// </summary>
        private readonly SpecificValidityCalculation specificValidityCalculation;
        /// <summary>
        /// Turns the wrapped `DataTransformation` into the `ExpressionTransformation` used each
        /// time a combination is built.
        /// </summary>
        private readonly Func<DataTransformation, ExpressionTransformation> expressionTransformationGetter;

        public ExpressionTransformationLoadingView(
            LoadingView input,
            DataTransformation expressionishTransformation,
            CxxSession session,
            Computations.GlobalMethodRegistry globalMethodRegistry,
            IDataPropertyRegistry dataPropertyRegistry,
            
            SpecificValidityCalculation specificValidityCalculation,
            Func<DataTransformation, ExpressionTransformation> expressionTransformationGetter,
            
            IPendingViewRequestsTrackerService trackerService)
            :base(input, expressionishTransformation,  session, globalMethodRegistry,  dataPropertyRegistry, trackerService)
        {
            this.specificValidityCalculation = specificValidityCalculation;
            this.expressionTransformationGetter = expressionTransformationGetter;
        }

        /// <summary>
        /// The clone keeps this view's validity calculation and getter but uses the cloned input,
        /// the cloned transformation and the new registry.
        /// </summary>
        protected override TransformationLoadingView CloneTransformationsCore(
            LoadingView clonedInput,
            DataTransformation clonedTransformation,
            IDataPropertyRegistry dataPropertyRegistry)
        {
            return new ExpressionTransformationLoadingView(
                clonedInput,
                clonedTransformation,
                Session,
                GlobalMethodRegistry,
                dataPropertyRegistry,
                specificValidityCalculation,
                expressionTransformationGetter,
                TrackerService);
        }

        public override AsyncTree.AsyncResult<ExpressionTransformationCombination> GetExpressionTransformationCombination(
            ProgressHandler currentSubTree,
            ulong minimumRows,
            LoadingViewRequestOptions options)
        {
            // Derives the row count and options to pass to the input from this request.
            ulong inputFlags = GetInputFlags(currentSubTree, minimumRows, options, out LoadingViewRequestOptions inputOptions);
            // The input task starts now; the deferred step below lists it as a dependency and
            // reads its result.
            AsyncTree.AsyncResult<ExpressionTransformationCombination> inputTask = Input.GetExpressionTransformationCombination(currentSubTree, inputFlags, inputOptions);

            return currentSubTree.ExecuteDeferredAsyncSubOperation(DisplayName, _ =>
            {
                // One snapshot of data properties serves the whole step and is disposed once the
                // step ends.
                using (DataPropertyRegistrySnapshot dataPropertyRegistrySnapshot = TryCloneDataPropertyRegistrySnapshot())
                {
                    ExpressionTransformationCombination result = null;
                    // `Read` takes an action, so the combination leaves it through the captured
                    // `result` variable.
                    dataPropertyRegistrySnapshot.Read(dataPropertyRegistry =>
                    {
                        ExpressionTransformationCombination combination = inputTask.Result;
                        try
                        {
                            ExpressionTransformation transformationCopy = expressionTransformationGetter(Transformation);
                            var partialDataLoadReport = new PartialDataLoadReport();

                            ExpressionTransformationInfo lastTransformationCopy =
                                ExpressionTransformationInfo.Create(
                                    transformationCopy,
                                    combination.CreateInput(dataPropertyRegistry, GlobalMethodRegistry),
                                    partialDataLoadReport,
                                    Session,
                                    dataPropertyRegistry,
                                    GlobalMethodRegistry,
                                    specificValidityCalculation);

                            // Validity is computed only for full loads (`minimumRows ==
                            // ulong.MaxValue`), so partial loads such as previews skip it.
                            if (specificValidityCalculation != null &&
                                minimumRows == ulong.MaxValue)
                            {
                                lastTransformationCopy.PerformValidityCalculation(combination);
                            }

                            combination.Add(lastTransformationCopy);

                            // A step that can't be merged forces execution of the chain so far;
                            // the combination is reset to that materialized view so later steps
                            // build on it.
                            if (!lastTransformationCopy.CanBeCombined)
                            {
                                // Tracked as a data task under this view's name and requested row
                                // count.
                                CxxViewResult viewResult =
                                    TrackerService.TrackDataTask(
                                        DisplayName,
                                        minimumRows,
                                        () => ExecuteTransformation(combination));
                                combination.Reset(viewResult, true, combination.LastNotifications);
                            }

                            // Notifications from the latest execution are recorded against this
                            // row count.
                            SetDataExecutionInfo(
                                DataExecutionInfo.Create(combination.LastNotifications),
                                minimumRows);
                        }
                        catch
                        {
                            // On failure, the first input is disposed only if the combination
                            // created it, and the exception is then rethrown.
                            if (combination.WasCreated)
                            {
                                combination.FirstInput.Dispose();
                            }

                            throw;
                        }

                        // Reached only on success, so a failed step never returns a partly built
                        // combination.
                        result = combination;
                    });
                    return result;
                }
            },
            inputTask);
        }

        protected override LoadingViewWithInputsInput CreateInputs(
            ProgressHandler currentSubTree,
            ulong minimumRows,
            LoadingViewRequestOptions options)
        {
            AsyncTree.AsyncResult<ExpressionTransformationCombination> combinationTask = GetExpressionTransformationCombination(currentSubTree, minimumRows, options);
            // The label says "combined" when the input is also an expression transformation view,
            // and "single" otherwise.
            string operationName = this.Input is ExpressionTransformationLoadingView
                ? Properties.Resources.ExecutingCombinedExpressionTransformations
                : Properties.Resources.ExecutingSingleExpressionTransformation;

            return LoadingViewWithInputsInput.Create(new List<AsyncTree.AsyncResult<ExpressionTransformationCombination>> { combinationTask }, operationName);
        }

        protected override CxxViewResult CreateViewCore(
            LoadingViewWithInputsInput input,
            ulong minimumRows,
            LoadingViewRequestOptions options,
            IDataPropertyRegistry dataPropertyRegistry,
            out DataExecutionInfo notifications)
        {
            // The finally block below disposes a created first input whether or not execution
            // succeeds.
            ExpressionTransformationCombination combination = input.GetInput<ExpressionTransformationCombination>();
            try
            {
                CxxViewResult retVal = ExecuteTransformation(combination);

                notifications = DataExecutionInfo.Create(combination.LastNotifications);
                return retVal;
            }
            finally
            {
                if (combination.WasCreated)
                {
                    combination.FirstInput.Dispose();
                }
            }
        }

        private CxxViewResult ExecuteTransformation(ExpressionTransformationCombination combination)
        {
            // No query means nothing to transform, so the result is a clone of the first input's
            // view.
            if (combination.Query == null)
            {
                return combination.FirstInput.CloneUnderlyingView();
            }

            ExpressionTransformationInfo last = combination.LastTransformation;
            int columnCount = last.ColumnProperties.Count;

            // Builds the result table from the whole combination; the out flag says whether the
            // table returns added rows.
            CxxTable table = last.CreateTable(combination, out bool returnsAddedRows);

            // Column ids are taken by position; for three column properties the loop reads
            // `table[0]`, `table[1]` and `table[2]`.
            var cxxColumnIdsBuilder = new Framework.ImmutableCollections.ImmutableListBuilder<CxxColumnId>(
                columnCount);
            for (int i = 0; i < columnCount; i++)
            {
                cxxColumnIdsBuilder.Add(table[(ulong)i]);
            }

            // A new GUID makes the view name unique, and the result properties come from the first
            // input.
            var view = new CxxViewResult(
                new CxxCreateViewResult(
                    "___ExpressionTransformationTable___" + Guid.NewGuid(),
                    table.Id,
                    last.ColumnNames,
                    cxxColumnIdsBuilder.Build(),
                    last.ColumnProperties,
                    last.ColumnOrigins,
                    CxxQueryExecutionInfoCodes.None,
                    CxxQueryExecutionErrorCodes.None),
                combination.FirstInput.ResultProperties,
                Session,
                GlobalMethodRegistry);

            if (!returnsAddedRows)
            {
                view.CloneUnderlyingView();
            }

            return view;
        }
    }
}
