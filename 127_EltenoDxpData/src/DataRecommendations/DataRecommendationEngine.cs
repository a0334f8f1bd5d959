/*
 * Proposes how a batch of new data inputs should be added to a document: as new tables, or as rows
 * or columns added to existing tables or to other inputs. GenerateRecommendations first takes any
 * fixed recommendation an input offers. It then samples the remaining inputs and the candidate
 * existing tables under a time budget, and scores input/table and input/input pairs with the
 * configured heuristics. The strongest pairs are linked into chains, and each chain becomes one
 * output configuration; inputs left over become fixed results or stand-alone new tables. Inputs,
 * loading views and configurations are reference counted, and one DisposableCollection releases
 * everything created during a call, so anything returned gets an extra reference first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataRecommendations
{
    /// <summary>
    /// Instance fields carry only configuration, timing budgets and the heuristics chosen in the
    /// constructor; all per-call state lives in locals of GenerateRecommendations and the methods
    /// it calls.
    /// </summary>
    internal sealed class DataRecommendationEngine
    {
        private readonly DataManager dataManager;
        /// <summary>
        /// Maps each permitted output type to the minimum confidence percentage a recommendation of
        /// that type must reach. Its keys also decide which heuristics exist, whether inputs are
        /// sampled, and whether new-table fallbacks are produced.
        /// </summary>
        private readonly Dictionary<AddDataOutputType, int> allowedTypesToMinConfidence;
        private readonly ImmutableList<DataRecommendationHeuristic> heuristics;
        /// <summary>
        /// Filters the document tables that may receive data; consulted only when producerOverride
        /// is null.
        /// </summary>
        private readonly Predicate<DataTable> allowedTargetTable;
        /// <summary>
        /// When non-null, this producer is the only target considered, and sampling runs with no
        /// deadline.
        /// </summary>
        private readonly DataColumnProducer producerOverride;
        /// <summary>
        /// Upper bound in milliseconds for the sampling phase; CreateSamples combines it with
        /// baseTime and timePerInput.
        /// </summary>
        private readonly int metadataCollectionMaxTime;
        /// <summary>
        /// Extra milliseconds of sampling budget granted for each sampled input.
        /// </summary>
        private readonly int timePerInput;
        /// <summary>
        /// Timeout in milliseconds handed to heuristics when they build recommendations.
        /// </summary>
        private readonly int sampleTimeout;
        /// <summary>
        /// Fixed part of the sampling budget, in milliseconds, before per-input time is added.
        /// </summary>
        private readonly int baseTime;
        private readonly NotificationService notificationService;

        /// <summary>
        /// Heuristics are added only for output types present in allowedTypesToMinConfidence, rows
        /// before columns, and CreatePairs tries them in that order. If only Table is allowed the
        /// list stays empty, so no pair is ever scored and every input falls back to a fixed result
        /// or a new table.
        /// </summary>
        public DataRecommendationEngine(DataManager dataManager, Dictionary<AddDataOutputType, int> allowedTypesToMinConfidence, Predicate<DataTable> allowedTargetTable, DataColumnProducer producerOverride,
            int metadataCollectionMaxTime = 60000,
            int timePerInput = 500,
            int sampleTimeout = 2500,
            int baseTime = 5000)
        {
            this.dataManager = dataManager;
            this.notificationService = dataManager.Context.GetService<NotificationService>();
            this.allowedTypesToMinConfidence = allowedTypesToMinConfidence;
            this.allowedTargetTable = allowedTargetTable;
            this.producerOverride = producerOverride;
            this.metadataCollectionMaxTime = metadataCollectionMaxTime;
            this.timePerInput = timePerInput;
            this.sampleTimeout = sampleTimeout;
            this.baseTime = baseTime;
            ImmutableListBuilder<DataRecommendationHeuristic> heuristics = new ImmutableListBuilder<DataRecommendationHeuristic>();

            if (allowedTypesToMinConfidence.ContainsKey(AddDataOutputType.Rows))
                heuristics.Add(new AddRowsRecommendationHeuristic(this.dataManager, true));
            if (allowedTypesToMinConfidence.ContainsKey(AddDataOutputType.Columns))
                heuristics.Add(new AddColumnsRecommendationHeuristic(this.dataManager));
            this.heuristics = heuristics.Build();
        }

        /// <summary>
        /// The cast selects the IList overload instead of calling this one again.
        /// </summary>
        public ImmutableList<MutableAddDataOutputConfiguration> GenerateRecommendations(params AddDataInput[] newData)
        {
            return GenerateRecommendations((IList<AddDataInput>)newData);
        }

        /// <summary>
        /// Returns one configuration per chain of matched pairs, followed by, for each input no
        /// chain took, its fixed recommendation or a plain new-table configuration. An empty input
        /// list returns an empty result through the early return below, because zero inputs equal
        /// zero fixed results.
        /// </summary>
        public ImmutableList<MutableAddDataOutputConfiguration> GenerateRecommendations(IList<AddDataInput> newData)
        {
            var inputData = new List<ReferenceCounted<AddDataInput>>();
            var resultsList = new ImmutableListBuilder<MutableAddDataOutputConfiguration>();
            var inputToFixedResults = new Dictionary<AddDataInput, MutableAddDataOutputConfiguration>();
            // Everything registered here is released when the block exits, including on early
            // return or exception; objects that must outlive the call receive an extra reference
            // before that.
            using (var toDispose = new DisposableCollection())
            {
                // Built from the names of existing document properties; fixed recommendations
                // receive it when they are created.
                var nameGen = new UniqueNameGenerator(dataManager.Properties.DocumentProperties.Select(dp => dp.Name));
                bool fixedNewTable = false;
                foreach (var input in newData)
                {
                    var addition = new ReferenceCounted<AddDataInput>(input);
                    toDispose.Add(new DisposableRefCounted<AddDataInput>(addition));
                    // False only when the document has no tables, no earlier fixed result created
                    // a new table, every earlier input got a fixed result, and this input's index
                    // is not below Count - 1, i.e. it is the last one. Example: one input into an
                    // empty document gives 0 > 0 false and 0 < 0 false, so only Table stays
                    // allowed; with three inputs the first two always have index < 2.
                    var isAfterFirstInput = dataManager.Tables.Count > 0 || fixedNewTable || inputData.Count > resultsList.Count || inputData.Count < newData.Count - 1;
                    // A copy, so removing keys below never touches the engine's own map.
                    var allowedConfigTypes = new Dictionary<AddDataOutputType, int>(allowedTypesToMinConfidence);
                    if (!isAfterFirstInput)
                    {
                        foreach (var dataOutputType in new List<AddDataOutputType>(allowedConfigTypes.Keys))
                        {
                            if (dataOutputType != AddDataOutputType.Table)
                                allowedConfigTypes.Remove(dataOutputType);
                        }
                    }

                    inputData.Add(addition);
                    // Inputs are offered only the output types that remain allowed at this point.
                    if (input.TryCreateFixedRecommendation(nameGen, allowedConfigTypes, out MutableAddDataOutputConfiguration recommend))
                    {
                        // The extra reference keeps the input alive inside the fixed configuration
                        // after toDispose releases its original reference.
                        addition.IncreaseReferenceCount();
                        // Once any fixed result creates a new table, later inputs keep all allowed
                        // types.
                        fixedNewTable |= recommend.CreatesNewTable;
                        resultsList.Add(recommend);
                        inputToFixedResults.Add(input, recommend);
                    }
                }

                // Every input has a fixed result, so nothing is left to pair and no table is
                // sampled.
                if (inputData.Count == resultsList.Count)
                    return resultsList.Build();

                // A producer override means the caller named the target; CreateSamples then
                // samples without a deadline or cancellation token.
                var isExplicitAddRowsOrColumns = producerOverride != null;
                var existingData = new List<Pair<DataColumnProducer, ReferenceCounted<LoadingView>>>();

                IEnumerable<DataColumnProducer> remainingDataSources;
                if (!isExplicitAddRowsOrColumns)
                {
                    // External tables and tables rejected by allowedTargetTable are never targets.
                    // The query is lazy and is materialised into a list just below.
                    remainingDataSources = dataManager.Tables.Where(table => allowedTargetTable(table) && !table.IsExternal).Select(t => t.Producer);
                }
                else
                {
                    remainingDataSources = new[] { producerOverride };
                }

                var producers = new List<DataColumnProducer>(remainingDataSources);
                foreach (var producer in producers)
                {
                    // Each candidate producer gets its own loading view, registered for release
                    // when the call ends.
                    var viewRef = new ReferenceCounted<LoadingView>(ExistingViewLoadingView.CreateFromProducerWithAutomaticStart(producer));
                    toDispose.Add(new DisposableRefCounted<LoadingView>(viewRef));
                    existingData.Add(Pair.Create(producer, viewRef));
                }

                // Sampling new inputs only helps when a pair-based type is allowed; without it no
                // input is sampled, so no pair can form and every input falls through to the
                // fallbacks.
                var allowSamples = allowedTypesToMinConfidence.ContainsKey(AddDataOutputType.Rows) || allowedTypesToMinConfidence.ContainsKey(AddDataOutputType.Columns);

                // Sampling runs through AsyncExecutor with the PromptService, and the two returned
                // lists hold one item per sampled input and per existing producer.
                var (finishedInputs, finishedExisting) = AsyncExecutor.Execute(dataManager.Context.GetService<PromptService>(), (AsyncTree asyncTree) =>
                {
                    return CreateSamples(dataManager, inputData, existingData, inputToFixedResults, asyncTree, isExplicitAddRowsOrColumns, baseTime, timePerInput, metadataCollectionMaxTime, allowSamples);
                });

                // Passed to every heuristic call here and in the chain step; it maps loading views
                // to their sampled results.
                var dataSamplesCache = new Dictionary<LoadingView, CxxViewResult>();
                // Score pairs, link them into chains keyed by their ends, then build one
                // configuration per chain plus the fallbacks.
                var matchedPairs = CreatePairs(finishedInputs, finishedExisting, dataSamplesCache, toDispose);
                var suggestions = CreateLeafToTableSuggestions(matchedPairs);
                return CreateFinalConfigs(inputToFixedResults, inputData, suggestions, dataSamplesCache, toDispose);
            }
        }

        /// <summary>
        /// Runs work with a deadline: func receives a token and returns the action to run, and the
        /// timer starts only after func returns. If timeoutMilliseconds pass before the action
        /// ends, the token is cancelled; the action itself is not stopped by this method. Example:
        /// with 7000 ms and an action that takes 3000 ms, the delay is cancelled at 3000 ms and the
        /// token never fires.
        /// </summary>
        internal static void WithTimeOut(int timeoutMilliseconds, Func<CancellationToken, Action> func)
        {
            using (var timeoutCts = new CancellationTokenSource())
            using (var cts = new CancellationTokenSource())
            {
                var action = func(cts.Token);
                // OnlyOnRanToCompletion keeps the continuation from cancelling cts when the delay
                // was itself cancelled.
                var task = Task.Delay(timeoutMilliseconds, timeoutCts.Token).ContinueWith(_ => cts.Cancel(),
                    TaskContinuationOptions.OnlyOnRanToCompletion);
                action();
                // Stops the pending delay once the action is done, so the token is not cancelled
                // after the fact.
                timeoutCts.Cancel();
                try
                {
                    // Waiting ensures the continuation has run or been cancelled before both
                    // sources are disposed at the end of the using blocks.
                    task.Wait();
                }
                catch (AggregateException)
                {
                    // This will happen when cancelling the CancellationTokenSource
                }
            }
        }

        /// <summary>
        /// Requests a zero-row view of each sampleable input and of each existing producer, then
        /// reads the results back into configuration items whose Sample may be null. An input is
        /// sampleable only when samples are allowed, its import mode is not InDb and it has no
        /// fixed result. In explicit mode the work runs immediately with no deadline; otherwise the
        /// read-back runs under WithTimeOut. A progress cancellation check follows before the lists
        /// are returned.
        /// </summary>
        private static (List<InputConfigurationItem> finishedInputs, List<ProducerConfigurationItem> finishedExisting) CreateSamples(DataManager dataManager, List<ReferenceCounted<AddDataInput>> newData,
            List<Pair<DataColumnProducer, ReferenceCounted<LoadingView>>> existingData,
            Dictionary<AddDataInput, MutableAddDataOutputConfiguration> inputToFixedResults,
            AsyncTree asyncTree,
            bool isExplicitAddRowsOrColumns,
            int baseTime, int timePerInput, int metadataCollectionMaxTime, bool allowSamples)
        {
            // Sample all files and create InputConfigurationItem with actions
            var newAllowedData = new List<ReferenceCounted<AddDataInput>>();
            if (allowSamples)
            {
                newAllowedData.AddRange(newData.Where(n => n.Value.CurrentImportMode != AddDataInput.ImportMode.InDb && !inputToFixedResults.ContainsKey(n.Value)));
            }
            // Indexes line up with newAllowedData, which the read-back closure relies on.
            var inputSamples = new List<AsyncTree.AsyncResult<CxxViewResult>>(newAllowedData.Count);
            var finishedInputs = new List<InputConfigurationItem>();
            var finishedExisting = new List<ProducerConfigurationItem>();

            // The requests are issued inside this local function, before WithTimeOut starts its
            // timer; the closure it returns reads each Result, and that is the part the token can
            // cut short.
            Action ActionGenerator(CancellationToken token)
            {
                foreach (var input in newAllowedData)
                {
                    if (isExplicitAddRowsOrColumns)
                    {
                        // Explicit mode uses the call without a token, so a timeout never cancels
                        // these requests.
                        inputSamples.Add(input.Value.GetLoadingView().GetAtLeastFirstNRowsView(asyncTree,
                            0, LoadingViewRequestOptions.LimitToRequestedRowCount | LoadingViewRequestOptions.AllowArbitraryRowValues));
                    }
                    else
                    {
                        // The token from WithTimeOut is passed here. CreatePairs drops items whose
                        // Sample is null, so an input whose sample comes back null takes part in
                        // no pair.
                        inputSamples.Add(input.Value.GetLoadingView().GetAtLeastFirstNRowsViewOrNullOnException(asyncTree,
                            0, LoadingViewRequestOptions.LimitToRequestedRowCount | LoadingViewRequestOptions.AllowArbitraryRowValues, token));
                    }
                }

                var existingSamples = new List<AsyncTree.AsyncResult<CxxViewResult>>();

                // Existing producers are sampled even when allowSamples is false.
                foreach (var e in existingData)
                {
                    var view = e.Second.Value;
                    if (isExplicitAddRowsOrColumns)
                    {
                        existingSamples.Add(view.GetAtLeastFirstNRowsView(asyncTree, 0, LoadingViewRequestOptions.LimitToRequestedRowCount | LoadingViewRequestOptions.AllowArbitraryRowValues));
                    }
                    else
                    {
                        existingSamples.Add(view.GetAtLeastFirstNRowsViewOrNullOnException(asyncTree, 0, LoadingViewRequestOptions.LimitToRequestedRowCount | LoadingViewRequestOptions.AllowArbitraryRowValues, token));
                    }
                }

                return () =>
                {
                    // A running index pairs each result with the item it was requested for; this
                    // works because both lists were filled in the same order.
                    var currInput = 0;
                    foreach (var s in inputSamples)
                    {
                        finishedInputs.Add(new InputConfigurationItem(newAllowedData[currInput], dataManager, s.Result));
                        currInput++;
                    }

                    currInput = 0;
                    foreach (var s in existingSamples)
                    {
                        finishedExisting.Add(new ProducerConfigurationItem(existingData[currInput].First, existingData[currInput].Second, s.Result));
                        currInput++;
                    }
                };
            }

            // Explicit mode issues the requests and reads them straight away, with no deadline.
            if (isExplicitAddRowsOrColumns)
            {
                ActionGenerator(CancellationToken.None)();
            }
            else
            {
                // The budget grows with the number of sampled inputs but is capped. With the
                // defaults, 4 inputs give min(5000 + 4 * 500, 60000) = 7000 ms, while 200 inputs
                // give min(105000, 60000) = 60000 ms.
                var time = Math.Min(baseTime + newAllowedData.Count * timePerInput, metadataCollectionMaxTime);
                WithTimeOut(time, ActionGenerator);
            }

            // Lets a cancellation from the user during sampling stop the run before any pairing
            // starts.
            ProgressService.CurrentProgress.CheckCancel();
            return (finishedInputs, finishedExisting);
        }

        /// <summary>
        /// Scores every sampled input against every unused sampled existing table, then against
        /// every later input, and collects each pair that reaches its type's minimum confidence.
        /// Only a pair at the heuristic's MaxConfidence counts toward the limits: a producer is
        /// used up after one such pair, and an input after two. Pairs below the maximum are still
        /// returned, but they do not stop the search.
        /// </summary>
        private List<CombineConfigurationItem> CreatePairs(IEnumerable<InputConfigurationItem> finishedInputs,
            IEnumerable<ProducerConfigurationItem> finishedExisting,
            Dictionary<LoadingView, CxxViewResult> dataSamplesCache,
            DisposableCollection toDispose)
        {
            // Items whose sample came back null are left out of all matching.
            var allowedInputs = new List<InputConfigurationItem>(finishedInputs.Where(item => item.Sample != null));
            var allowedExisting = new List<ProducerConfigurationItem>(finishedExisting.Where(item => item.Sample != null));
            var matchedPairs = new List<CombineConfigurationItem>();
            // Inputs that already have two maximum-confidence partners; compared by reference.
            var addedInputsToMatch = new HashSet<InputConfigurationItem>(ReferenceEqualityComparer<InputConfigurationItem>.Default);
            var addedProducerToMatch = new HashSet<ProducerConfigurationItem>(ReferenceEqualityComparer<ProducerConfigurationItem>.Default);
            // Inputs with at least one maximum-confidence partner; a second one moves the input
            // into addedInputsToMatch.
            var counted = new HashSet<InputConfigurationItem>(ReferenceEqualityComparer<InputConfigurationItem>.Default);

            // Tries one heuristic on one target/input pair. CannotReachMinConfidence is an early
            // exit based on column counts alone. Otherwise the full recommendation is built, and
            // only if its confidence meets the minimum for the returned action's output type is a
            // combined loading view created and the pair recorded. confidencePercentage is 0
            // whenever false is returned.
            bool TryRecommend(DataRecommendationHeuristic heuristic, uint targetColumnCount, uint inputColumnCount,
                InputConfigurationItem inputItem, CxxViewResult inputSample, ConfigurationSuggestion targetItem, CxxViewResult targetSample, out ushort confidencePercentage)
            {
                confidencePercentage = 0;
                if (heuristic.CannotReachMinConfidence(targetColumnCount, inputColumnCount, allowedTypesToMinConfidence[heuristic.Type]))
                    return false;
                var combineAction = RecommendCore(inputItem, inputSample, heuristic, targetItem, targetSample, dataSamplesCache);
                // The threshold is looked up by the output type of the returned action.
                if (combineAction.ConfidencePercentage < allowedTypesToMinConfidence[combineAction.AddDataOutputType])
                    return false;
                // The combined view is registered for release; the chain step either reuses it or
                // builds its own.
                var combinedView = new ReferenceCounted<LoadingView>(combineAction.CreateLoadingView(inputItem.LoadingView, targetItem.LoadingView, dataManager));
                toDispose.Add(new DisposableRefCounted<LoadingView>(combinedView));
                var combineSuggestion = new CombineConfigurationItem(targetItem, inputItem, combineAction, dataManager, combineAction.ConfidencePercentage, combinedView);
                matchedPairs.Add(combineSuggestion);
                confidencePercentage = combineAction.ConfidencePercentage;
                return true;
            }

            // An index loop, because the input-to-input pass below only looks at later inputs.
            // Each unordered input pair is therefore tried once, with the earlier input as Input
            // and the later one as Target.
            for (var currInput = 0; currInput < allowedInputs.Count; currInput++)
            {
                var inputItem = allowedInputs[currInput];
                if (addedInputsToMatch.Contains(inputItem))
                    continue;
                var inputSample = inputItem.Sample;
                var inputColumnCount = (uint)inputSample.Columns.Count;
                var matched = false;

                foreach (var producerItem in allowedExisting)
                {
                    if (addedProducerToMatch.Contains(producerItem))
                        continue;
                    var targetSample = producerItem.Sample;
                    var targetColumnCount = (uint)targetSample.Columns.Count;
                    foreach (var heuristic in heuristics)
                    {
                        // Only a result exactly at the heuristic's MaxConfidence claims the
                        // producer and counts for the input; a weaker pair was still recorded by
                        // TryRecommend, and the next heuristic is tried.
                        if (TryRecommend(heuristic, targetColumnCount, inputColumnCount, inputItem, inputSample, producerItem, targetSample,
                                out var confidencePercentage) && confidencePercentage == heuristic.MaxConfidence)
                        {
                            // A second maximum-confidence partner fills the input, which ends its
                            // search.
                            if (counted.Contains(inputItem))
                            {
                                matched = true;
                                addedInputsToMatch.Add(inputItem);
                            }
                            else
                            {
                                counted.Add(inputItem);
                            }

                            // A producer takes part in at most one maximum-confidence pair.
                            addedProducerToMatch.Add(producerItem);
                            break;
                        }
                    }

                    if (matched)
                        break;
                }

                if (matched)
                    continue;

                // Input-to-input pass, with the later input as the target. Example: with inputs A,
                // B and C, A is tried against B and C, B against C, and C against nothing.
                for (var i = currInput + 1; i < allowedInputs.Count; i++)
                {
                    var otherInput = allowedInputs[i];
                    if (addedInputsToMatch.Contains(otherInput))
                        continue;
                    var otherInputSample = otherInput.Sample;
                    var otherInputColumnCount = (uint)otherInputSample.Columns.Count;
                    foreach (var heuristic in heuristics)
                    {
                        if (TryRecommend(heuristic, otherInputColumnCount, inputColumnCount, inputItem, inputSample, otherInput, otherInputSample, out var confidencePercentage) &&
                            confidencePercentage == heuristic.MaxConfidence)
                        {
                            // If both inputs already have one partner, the counts stay as they are
                            // and the next heuristic is tried. Otherwise each side gains one
                            // count, a side that already had one becomes full, and only a full
                            // inputItem ends its own search.
                            if (!counted.Contains(inputItem) || !counted.Contains(otherInput))
                            {
                                if (counted.Contains(inputItem))
                                {
                                    matched = true;
                                    addedInputsToMatch.Add(inputItem);
                                }
                                else
                                {
                                    counted.Add(inputItem);
                                }

                                if (counted.Contains(otherInput))
                                {
                                    addedInputsToMatch.Add(otherInput);
                                    break;
                                }
                                counted.Add(otherInput);
                                break;
                            }
                        }
                    }

                    if (matched)
                        break;
                }
            }

            return matchedPairs;
        }

        /// <summary>
        /// Links matched pairs into chains, strongest first. The dictionary maps each chain end
        /// that is a new input to its chain, so one chain can sit under two keys; an existing table
        /// is never a key and goes into added as soon as it joins a chain. added also holds nodes
        /// that have become interior, so no node gets a third link and no table is used twice. A
        /// pair is skipped when it would join a chain to itself or give one chain two existing
        /// tables.
        /// </summary>
        private static Dictionary<ConfigurationSuggestion, TableSuggestion> CreateLeafToTableSuggestions(IList<CombineConfigurationItem> matchedPairs)
        {
            // Stable sort by Confidence, highest first, so pairs with equal confidence keep the
            // order CreatePairs found them in.
            Sorter.Sort(matchedPairs, 0, matchedPairs.Count, new ConfigurationSuggestionComparer(), SorterPolicy.Stable);
            var suggestions = new Dictionary<ConfigurationSuggestion, TableSuggestion>();
            var added = new HashSet<ConfigurationSuggestion>(ReferenceEqualityComparer<ConfigurationSuggestion>.Default);

            foreach (var item in matchedPairs)
            {
                // A node in added is interior or an existing table already placed, so it cannot
                // take another link.
                if (added.Contains(item.Target) || added.Contains(item.Input))
                    continue;
                if (suggestions.TryGetValue(item.Target, out var targetSuggestion))
                {
                    if (suggestions.TryGetValue(item.Input, out var inputSuggestion))
                    {
                        // The same chain would close a loop, and two chains that each already
                        // reach an existing table cannot be joined because the result would reach
                        // two tables.
                        if (ReferenceEquals(targetSuggestion, inputSuggestion) || ((targetSuggestion.First.IsExisting || targetSuggestion.Last.IsExisting) && (inputSuggestion.First.IsExisting || inputSuggestion.Last.IsExisting)))
                            continue;
                        ConfigurationSuggestion finalKey = null;
                        // Joining two chains through this pair. finalKey is the far end of the
                        // input chain, which stays an end of the merged chain. Example: target
                        // chain [p1] with First equal to item.Target and input chain [q1, q2] with
                        // First equal to item.Input gives [q2, q1, item, p1], running from the
                        // input chain's far end through the new link into the target chain.
                        if (ReferenceEquals(targetSuggestion.First, item.Target))
                        {
                            var insertList = new List<CombineConfigurationItem>();
                            if (ReferenceEquals(inputSuggestion.First, item.Input))
                            {
                                finalKey = inputSuggestion.Last;
                                for (var c = inputSuggestion.Items.Count - 1; c > -1; c--)
                                {
                                    insertList.Add(inputSuggestion.Items[c]);
                                }
                            }
                            else
                            {
                                finalKey = inputSuggestion.First;
                                insertList.AddRange(inputSuggestion.Items);
                            }

                            insertList.Add(item);
                            insertList.AddRange(targetSuggestion.Items);
                            targetSuggestion.Items.Clear();
                            targetSuggestion.Items.AddRange(insertList);
                        }
                        else
                        {
                            // item.Target is the last end of its chain, so the link is appended
                            // and the input chain follows in the order that puts its far end last.
                            targetSuggestion.Items.Add(item);
                            if (ReferenceEquals(inputSuggestion.First, item.Input))
                            {
                                finalKey = inputSuggestion.Last;
                                foreach (var combineConfigurationItem in inputSuggestion.Items)
                                {
                                    targetSuggestion.Items.Add(combineConfigurationItem);
                                }
                            }
                            else
                            {
                                finalKey = inputSuggestion.First;
                                for (var c = inputSuggestion.Items.Count - 1; c > -1; c--)
                                {
                                    targetSuggestion.Items.Add(inputSuggestion.Items[c]);
                                }
                            }
                        }

                        // Both joined ends become interior. The target chain's other end keeps its
                        // key, and the input chain's far end is re-keyed to the merged chain
                        // unless it is an existing table.
                        suggestions.Remove(item.Target);
                        suggestions.Remove(item.Input);
                        added.Add(item.Target);
                        added.Add(item.Input);
                        if (!finalKey.IsExisting)
                            suggestions[finalKey] = targetSuggestion;
                    }
                    else
                    {
                        // Only the target is a chain end: the link is attached on that side, and
                        // the input replaces the target as the key.
                        if (ReferenceEquals(targetSuggestion.First, item.Target))
                        {
                            targetSuggestion.Items.Insert(0, item);
                        }
                        else
                        {
                            targetSuggestion.Items.Add(item);
                        }

                        suggestions.Remove(item.Target);
                        suggestions[item.Input] = targetSuggestion;
                        added.Add(item.Target);
                    }
                }
                else
                {
                    // Only the input is a chain end. The check below keeps a chain from reaching a
                    // second existing table.
                    if (suggestions.TryGetValue(item.Input, out var inputSuggestion))
                    {
                        if (item.Target.IsExisting && (inputSuggestion.First.IsExisting || inputSuggestion.Last.IsExisting))
                            continue;
                        if (ReferenceEquals(inputSuggestion.First, item.Input))
                        {
                            inputSuggestion.Items.Insert(0, item);
                        }
                        else
                        {
                            inputSuggestion.Items.Add(item);
                        }

                        suggestions.Remove(item.Input);
                        // An existing target closes that side of the chain, so it is marked used
                        // instead of becoming a key.
                        if (item.Target.IsExisting)
                            added.Add(item.Target);
                        else
                            suggestions[item.Target] = inputSuggestion;
                        added.Add(item.Input);
                    }
                    else
                    {
                        // Neither node is in a chain yet, so a one-link chain is started and keyed
                        // by its new-input ends.
                        var tableSuggestion = new TableSuggestion(item);
                        if (item.Target.IsExisting)
                            added.Add(item.Target);
                        else
                            suggestions.Add(item.Target, tableSuggestion);
                        suggestions.Add(item.Input, tableSuggestion);
                    }
                }
            }

            return suggestions;
        }

        /// <summary>
        /// Turns each distinct chain into a configuration, then adds the inputs that no chain took.
        /// takenInputs is filled by the chain step, and it is what keeps an input from appearing
        /// twice. Chain configurations and the inputs of fallback tables get an extra reference, so
        /// releasing toDispose leaves them alive.
        /// </summary>
        private ImmutableList<MutableAddDataOutputConfiguration> CreateFinalConfigs(Dictionary<AddDataInput, MutableAddDataOutputConfiguration> fixedResults,
            List<ReferenceCounted<AddDataInput>> newData,
            Dictionary<ConfigurationSuggestion, TableSuggestion> leafToTableSuggestions,
            Dictionary<LoadingView, CxxViewResult> dataSamplesCache,
            DisposableCollection toDispose)
        {
            var tablesAllowed = allowedTypesToMinConfidence.ContainsKey(AddDataOutputType.Table);
            var configurations = new ImmutableListBuilder<ReferenceCounted<MutableAddDataOutputConfiguration>>();
            var takenInputs = new HashSet<AddDataInput>();
            // Each chain can sit under two keys, so Values repeats it; identity by reference
            // removes the duplicates.
            var handledSuggestions = new HashSet<TableSuggestion>(ReferenceEqualityComparer<TableSuggestion>.Default);
            // A separate rows heuristic, built with false where the constructor passes true; the
            // chain step uses it to match leftover columns between links.
            var combinatorHeuristic = new AddRowsRecommendationHeuristic(dataManager, false);
            var result = new ImmutableListBuilder<MutableAddDataOutputConfiguration>();

            foreach (var suggestion in leafToTableSuggestions.Values)
            {
                if (handledSuggestions.Contains(suggestion))
                    continue;
                handledSuggestions.Add(suggestion);
                var configRef = suggestion.CreateAddDataOutputConfiguration(dataManager, notificationService, takenInputs, allowedTypesToMinConfidence, dataSamplesCache, toDispose,
                    combinatorHeuristic, sampleTimeout);
                var config = configRef.Value;
                // New table names are made unique against the configurations already built in this
                // loop.
                if (config.CreatesNewTable)
                {
                    config.UniqueTableName = AddDataSummary.MakeUniqueTableName(dataManager, configurations.Select(c => c.Value), config.UniqueTableName);
                }

                // Chain configurations are flagged as recommended only when the Table type is
                // allowed.
                if (tablesAllowed)
                    config.IsRecommended = true;
                configurations.Add(configRef);
            }

            // The extra reference keeps each configuration alive after toDispose releases the
            // original one.
            foreach (var configRef in configurations)
            {
                configRef.IncreaseReferenceCount();
                result.Add(configRef.Value);
            }

            {
                // Leftover inputs are handled in their original order. Each falls back to its
                // fixed result, or else to a plain new table when tables are allowed and the input
                // supports Table; if neither applies, the input is left out.
                foreach (var input in newData)
                {
                    if (takenInputs.Contains(input.Value))
                        continue;
                    if (fixedResults.TryGetValue(input.Value, out var fixedResult))
                    {
                        result.Add(fixedResult);
                    }
                    else if (tablesAllowed && input.Value.SupportedRecommendations.Contains(AddDataOutputType.Table))
                    {
                        // Keeps the input alive for the new-table configuration after toDispose
                        // releases it.
                        input.IncreaseReferenceCount();
                        // Name uniqueness is checked against everything already in result, both
                        // chain configurations and earlier fallbacks.
                        var newTableConfig = MutableNewTableOutputConfiguration.Create(input.Value, dataManager,
                            tableName => AddDataSummary.MakeUniqueTableName(dataManager, result, tableName), false);
                        result.Add(newTableConfig);
                    }
                }
            }

            return result.Build();
        }

        /// <summary>
        /// Orders suggestions by Confidence, highest first.
        /// </summary>
        private sealed class ConfigurationSuggestionComparer : IComparer<ConfigurationSuggestion>
        {
            public int Compare(ConfigurationSuggestion x, ConfigurationSuggestion y)
            {
                return y.Confidence.CompareTo(x.Confidence);
            }
        }

        /// <summary>
        /// A chain of links in which consecutive links share one node; First and Last are the outer
        /// nodes at its two ends. Items is exposed as a mutable list because chains are spliced in
        /// place while they are built.
        /// </summary>
        private sealed class TableSuggestion
        {
            private readonly List<CombineConfigurationItem> items;
            public TableSuggestion(CombineConfigurationItem item)
            {
                items = new List<CombineConfigurationItem> { item };
            }

            /// <summary>
            /// The outer node of items[0] is the one it does not share with items[1]; with a single
            /// link, Target counts as first. Example: with links [(C,B), (B,A)] written as (Target,
            /// Input), C does not appear in the second link, so First is C.
            /// </summary>
            public ConfigurationSuggestion First
            {
                get
                {
                    var firstItem = items[0];
                    if (items.Count == 1)
                        return firstItem.Target;
                    var secondItem = items[1];
                    if (ReferenceEquals(secondItem.Target, firstItem.Target) || ReferenceEquals(secondItem.Input, firstItem.Target))
                        return firstItem.Input;
                    return firstItem.Target;
                }
            }

            /// <summary>
            /// Mirrors First at the other end; with a single link, Input counts as last. With
            /// [(C,B), (B,A)], the link before shares B, the last link's Target, so Last is A.
            /// </summary>
            public ConfigurationSuggestion Last
            {
                get
                {
                    var lastItem = items[items.Count - 1];
                    if (items.Count == 1)
                        return lastItem.Input;
                    var beforeLastItem = items[items.Count - 2];
                    if (ReferenceEquals(beforeLastItem.Target, lastItem.Target) || ReferenceEquals(beforeLastItem.Input, lastItem.Target))
                        return lastItem.Input;
                    return lastItem.Target;
                }
            }

            public List<CombineConfigurationItem> Items
            {
                get { return items; }
            }

            /// <summary>
            /// Builds one configuration for the chain. The chain is oriented so that its outer
            /// first node becomes the base: an existing table if the chain has one, otherwise a new
            /// table made from that input. items[0].Input is added on top of the base, and each
            /// later link adds the next node on top of the previous combined view. Every input that
            /// is used goes into takenInputs.
            /// </summary>
            public ReferenceCounted<MutableAddDataOutputConfiguration> CreateAddDataOutputConfiguration(DataManager dataManager, NotificationService notificationService, HashSet<AddDataInput> takenInputs,
                Dictionary<AddDataOutputType, int> allowedTypesToMinConfidence, Dictionary<LoadingView, CxxViewResult> dataSamplesCache, DisposableCollection toDispose,
                AddRowsRecommendationHeuristic combinatorHeuristic, int sampleTimeout)
            {
                // Reversing puts an existing table end, when there is one, at the front.
                if (Last.IsExisting)
                {
                    items.Reverse();
                }

                var hardDeps = new ImmutableListBuilder<IDependentComponent>();

                if (items.Count > 1)
                {
                    // Here items[0].Input is the outer node, so the link is turned round: Target
                    // and Input swap, the column map is inverted and a new combined view is built
                    // in the swapped order. The casts require that this node is an input and that
                    // the action adds rows.
                    if (!ReferenceEquals(items[0].Input, items[1].Target) && !ReferenceEquals(items[0].Input, items[1].Input))
                    {
                        var pair = items[0];
                        var actuaInput = pair.Input;
                        var actuaTarget = (InputConfigurationItem)pair.Target;
                        var act = (AddRowsAction)pair.CombineAction;

                        var old = act.Settings;
                        var newSettings = old;
                        var dict = new Dictionary<DataColumnSignature, DataColumnSignature>();
                        foreach (var map in old.Map)
                        {
                            dict.Add(map.Value, map.Key);
                        }

                        newSettings = newSettings.WithMap(dict);
                        newSettings = newSettings.WithCreatedRowSourceColumn(old.RowSourceColumnName, old.OriginalRowSourceValue, old.NewRowSourceValue);
                        var newAct = act.CloneWithNewSettings(newSettings);
                        var loadingView = new ReferenceCounted<LoadingView>(newAct.CreateLoadingView(actuaTarget.LoadingView, actuaInput.LoadingView, dataManager));
                        toDispose.Add(new DisposableRefCounted<LoadingView>(loadingView));
                        items[0] = new CombineConfigurationItem(actuaInput, actuaTarget, newAct, dataManager, newAct.ConfidencePercentage, loadingView);
                    }
                }

                // hardDeps starts with the first added input; for an existing base, the target
                // follows it.
                hardDeps.Add(items[0].Input.Input);
                MutableAddDataOutputConfiguration conf;
                CxxViewResult targetMeta;
                // Existing base: an empty configuration for that table, whose metadata is the
                // starting point for the first link.
                if (items[0].Target.IsExisting)
                {
                    var existing = (ProducerConfigurationItem)items[0].Target;
                    var existingProducer = existing.GetExistingProducer();
                    var rcLoadingView = existing.ReferenceCountedLoadingView;
                    conf = MutableExistingTableOutputConfiguration.CreateEmpty(existingProducer, rcLoadingView, existing.Sample);
                    var existingTarget = new ExistingProducerTarget(existingProducer, rcLoadingView.Value, existing.Sample);
                    targetMeta = existingTarget.Metadata;
                    hardDeps.Add(existingTarget);
                }
                else
                {
                    // New-input base: the input becomes a new table through an AddTableAction
                    // created with 100, and it is the first configuration item, with its sample as
                    // both input and result metadata.
                    var matchedInput = (InputConfigurationItem)items[0].Target;
                    var matchedAction = new AddTableAction(dataManager, 100);
                    var newTableLoadingView = new ReferenceCounted<LoadingView>(matchedAction.CreateLoadingView(matchedInput.Input.GetLoadingView(), null, dataManager));
                    toDispose.Add(new DisposableRefCounted<LoadingView>(newTableLoadingView));
                    var matchedMetaData = matchedInput.Sample;
                    var mutableMatchedInput = MutableAddDataOutputConfiguration.MutableConfigurationItem.CloneFromImmutable(matchedInput.ReferenceCountedInput, newTableLoadingView, matchedAction,
                        hardDeps.Build(), matchedMetaData, matchedMetaData, DataExecutionInfo.CreateEmpty());
                    conf = new MutableNewTableOutputConfiguration(new[] { mutableMatchedInput }, false, matchedInput.Input.SuggestedTableName, false,
                        false);
                    targetMeta = matchedMetaData;
                    takenInputs.Add(matchedInput.Input);
                }

                var configRef = new ReferenceCounted<MutableAddDataOutputConfiguration>(conf);
                toDispose.Add(new DisposableRefCounted<MutableAddDataOutputConfiguration>(configRef));
                // For an existing base this holds the input and the existing target; for a new
                // base it holds only the input.
                var originalSignatures = hardDeps.Build();

                takenInputs.Add(items[0].Input.Input);
                // Metadata of the first combined result; it is registered for release and becomes
                // the base metadata for the next link.
                var metaData = items[0].CombineAction.ComputeMetadataAndConfigurationIssues(items[0].Input.Sample, targetMeta, dataManager, out var configIssues);
                toDispose.Add(metaData);
                conf.ConfigurationItems.Add(MutableAddDataOutputConfiguration.MutableConfigurationItem.CloneFromImmutable(items[0].Input.ReferenceCountedInput, items[0].ReferenceCountedLoadingView,
                    items[0].CombineAction, originalSignatures, items[0].Input.Sample, metaData, configIssues));

                // There were only 2 of them, we can return
                if (items.Count < 2)
                    return configRef;

                // lastTarget, targetMeta and currentAttachPoint are updated by every later link,
                // so each link builds on the previous result rather than on the base.
                var lastTarget = new OutputActionTarget(items[0].LoadingView, metaData, originalSignatures);
                targetMeta = metaData;
                // Inverts items[0]'s column map, so each Value points back to its Key. The cast
                // means a chain longer than one link must start with an add-rows action.
                var currentToOriginalSignatures = new Dictionary<DataColumnSignature, DataColumnSignature>();
                foreach (var sig in ((AddRowsAction)items[0].CombineAction).Settings.Map)
                {
                    currentToOriginalSignatures.Add(sig.Value, sig.Key);
                }

                // There are more files to add
                var currentAttachPoint = items[0].Input;

                // Adds one more input on top of lastTarget. reverseOrder means the link was
                // recorded with this input as its Target, so its map is inverted and the row
                // source value is taken from the original side. Every link reuses the row source
                // column named by items[0].
                void CreateConfigurationItemForInput(AddDataOutputAction pairAction, InputConfigurationItem input, bool reverseOrder, string columnName)
                {
                    var addRows = (AddRowsAction)pairAction;
                    var operationSettings = addRows.Settings;
                    var settings = operationSettings;
                    if (reverseOrder)
                    {
                        var dict = new Dictionary<DataColumnSignature, DataColumnSignature>();
                        foreach (var map in operationSettings.Map)
                        {
                            dict.Add(map.Value, map.Key);
                        }

                        settings = settings.WithMap(dict);
                        var originalSource = operationSettings.OriginalRowSourceValue;
                        // If the original side carries the default original value, the default new
                        // value is used instead.
                        if (originalSource.Equals(Resources.AddRowsDefaultOriginalValue, StringComparison.Ordinal))
                            originalSource = Resources.AddRowsDefaultNewValue;
                        settings = settings.WithExistingRowSourceColumn(columnName, originalSource);
                    }
                    else
                    {
                        settings = settings.WithExistingRowSourceColumn(columnName, operationSettings.NewRowSourceValue);
                    }

                    // Each map key is translated through currentToOriginalSignatures when it has
                    // an entry, and that entry is then moved to the map's value so the next link
                    // can follow it. matchedColumns collects both sides, so the heuristic below
                    // only looks at columns not yet matched.
                    var matchedColumns = new HashSet<DataColumnSignature>();
                    var currMatches = new Dictionary<DataColumnSignature, DataColumnSignature>();
                    foreach (var map in settings.Map)
                    {
                        var newColumn = map.Key;
                        var targetColumn = map.Value;
                        if (!currentToOriginalSignatures.TryGetValue(newColumn, out var originalColumn))
                            originalColumn = newColumn;

                        currMatches.Add(originalColumn, targetColumn);
                        matchedColumns.Add(originalColumn);
                        matchedColumns.Add(targetColumn);
                        currentToOriginalSignatures.Remove(newColumn);
                        currentToOriginalSignatures[targetColumn] = originalColumn;
                    }

                    settings = settings.WithMap(currMatches);
                    var previousLoadingView = lastTarget.GetLoadingView();
                    // Runs the combinator heuristic against the previous combined view, limited to
                    // unmatched columns; any pairs it maps are added to the settings map.
                    var numberOfColumnsToGoOver = combinatorHeuristic.CreateRecommendation(previousLoadingView, targetMeta, input.Input, input.Sample, notificationService,
                        allowedTypesToMinConfidence[combinatorHeuristic.Type],
                        dataSamplesCache, dcs => !matchedColumns.Contains(dcs), sampleTimeout);
                    if (numberOfColumnsToGoOver.Settings.Map.Count > 0)
                    {
                        var newDict = new Dictionary<DataColumnSignature, DataColumnSignature>(settings.Map);
                        foreach (var map in numberOfColumnsToGoOver.Settings.Map)
                        {
                            newDict.Add(map.Key, map.Value);
                        }

                        settings = settings.WithMap(newDict);
                    }

                    // The link's own action, cloned with the merged settings. Its metadata is
                    // computed against the previous link's result, and its view is stacked on the
                    // previous view.
                    var action = addRows.CloneWithNewSettings(settings);
                    metaData = action.ComputeMetadataAndConfigurationIssues(input.Sample, targetMeta, dataManager, out configIssues);
                    toDispose.Add(metaData);
                    var itemLoadingView = action.CreateLoadingView(input.LoadingView, previousLoadingView, dataManager);
                    var rcLoadingView = new ReferenceCounted<LoadingView>(itemLoadingView);
                    toDispose.Add(new DisposableRefCounted<LoadingView>(rcLoadingView));
                    // This item depends on its input and on the previous combined result.
                    originalSignatures = new ImmutableList<IDependentComponent>(input.Input, lastTarget);
                    conf.ConfigurationItems.Add(MutableAddDataOutputConfiguration.MutableConfigurationItem.CloneFromImmutable(input.ReferenceCountedInput, rcLoadingView, action, originalSignatures,
                        input.Sample,
                        metaData, configIssues));
                    lastTarget = new OutputActionTarget(itemLoadingView, metaData, originalSignatures);
                    currentAttachPoint = input;
                    takenInputs.Add(input.Input);
                    targetMeta = metaData;
                }

                {
                    var matchedAsDetector = (AddRowsAction)items[0].CombineAction;
                    var columnName = matchedAsDetector.Settings.RowSourceColumnName;

                    // Walks the rest of the chain in order. If a link's Target is the node added
                    // last, its Input comes next; otherwise the link was recorded the other way
                    // round, and its Target comes next. Example: after B is added, link (B,C) adds
                    // C normally, while link (C,B) adds C reversed.
                    for (var i = 1; i < items.Count; i++)
                    {
                        var item = items[i];
                        if (ReferenceEquals(item.Target, currentAttachPoint))
                        {
                            CreateConfigurationItemForInput(item.CombineAction, item.Input, false, columnName);
                            continue;
                        }

                        CreateConfigurationItemForInput(item.CombineAction, (InputConfigurationItem)item.Target, true, columnName);
                    }
                }

                return configRef;
            }
        }

        /// <summary>
        /// Asks the heuristic for a recommendation and sets its confidence to zero when the join
        /// would create a circular dependency. The check runs only when the target is an existing
        /// producer and the input has dependencies. It gathers the hard and soft dependencies of
        /// both, and when walking the graph it treats the producer as depending on all of them, so
        /// a cycle means the input already depends on the target.
        /// </summary>
        private AddDataOutputAction RecommendCore(InputConfigurationItem input, CxxViewResult inputSample, DataRecommendationHeuristic heuristic, ConfigurationSuggestion target,
            CxxViewResult targetSample,
            Dictionary<LoadingView, CxxViewResult> dataSamplesCache)
        {
            var inputItemDependencies = new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);
            inputItemDependencies.AddRange(input.Input.GetHardDependencies());
            inputItemDependencies.AddRange(input.Input.GetSoftDependencies());

            var circularReferenceExists = false;
            var targetProducer = target.GetExistingProducer();
            if (inputItemDependencies.Count > 0 && targetProducer != null)
            {
                IDependentComponent existingProducer = targetProducer;
                var newDependencies = new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);
                newDependencies.AddRange(existingProducer.GetHardDependencies());
                newDependencies.AddRange(existingProducer.GetSoftDependencies());
                newDependencies.AddRange(inputItemDependencies);
                if (TopologicalSort.CircularReferenceExists(newDependencies, dcp =>
                    {
                        // Using the combined set as the producer's dependencies models the
                        // producer after the input has been added.
                        if (dcp.Equals(targetProducer))
                            return newDependencies;
                        var deps = new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);
                        deps.AddRange(dcp.GetHardDependencies());
                        deps.AddRange(dcp.GetSoftDependencies());
                        return deps;
                    }))
                {
                    circularReferenceExists = true;
                }
            }

            var action = heuristic.CreateRecommendation(target.LoadingView, targetSample, input.Input, inputSample, notificationService, allowedTypesToMinConfidence[heuristic.Type], dataSamplesCache,
                sampleTimeout);
            // With zero confidence, TryRecommend drops the action against any minimum above zero.
            if (circularReferenceExists)
                action = action.CloneWithNewConfidence(0);

            return action;
        }

        /// <summary>
        /// Lets a DisposableCollection release one reference. Disposing twice does nothing, because
        /// the field is cleared.
        /// </summary>
        private class DisposableRefCounted<T> : IDisposable where T : IDisposable
        {
            private ReferenceCounted<T> referenceCounted;

            internal DisposableRefCounted(ReferenceCounted<T> referenceCounted)
            {
                this.referenceCounted = referenceCounted;
            }

            public void Dispose()
            {
                referenceCounted?.DecreaseReferenceCount();
                referenceCounted = null;
            }
        }

        /// <summary>
        /// Common base of chain nodes and links. Confidence is 0 for inputs and producers and holds
        /// the pair score for a link. IsExisting marks an existing table, the only kind that
        /// returns a producer.
        /// </summary>
        private abstract class ConfigurationSuggestion
        {
            protected ConfigurationSuggestion(ushort confidence)
            {
                Confidence = confidence;
            }

            public ushort Confidence { get; }
            public abstract bool IsExisting { get; }
            public abstract DataColumnProducer GetExistingProducer();

            public abstract LoadingView LoadingView { get; }
        }

        /// <summary>
        /// A new input with its sample. The sample may be null, and CreatePairs ignores such items.
        /// </summary>
        private sealed class InputConfigurationItem : ConfigurationSuggestion
        {

            private readonly DataManager dataManager;
            private readonly CxxViewResult sample;

            private readonly ReferenceCounted<AddDataInput> input;

            public InputConfigurationItem(ReferenceCounted<AddDataInput> input, DataManager dataManager, CxxViewResult sample) : base(0)
            {
                this.input = input;
                this.dataManager = dataManager;
                this.sample = sample;
            }

            public override bool IsExisting
            {
                get { return false; }
            }

            public override DataColumnProducer GetExistingProducer()
            {
                return null;
            }

            public ReferenceCounted<AddDataInput> ReferenceCountedInput
            {
                get { return input; }
            }

            /// <summary>
            /// Fetched from the input on every access rather than stored.
            /// </summary>
            public override LoadingView LoadingView
            {
                get
                {
                    return Input.GetLoadingView();
                }
            }

            public AddDataInput Input
            {
                get
                {
                    return input.Value;
                }
            }

            public CxxViewResult Sample
            {
                get { return sample; }
            }

            public override string ToString()
            {
                return "Input: " + Input.SuggestedTableName;
            }
        }
        /// <summary>
        /// An existing table's producer, together with its shared loading view and its sample.
        /// </summary>
        private sealed class ProducerConfigurationItem : ConfigurationSuggestion
        {
            private readonly DataColumnProducer producer;
            private readonly ReferenceCounted<LoadingView> loadingView;
            private readonly CxxViewResult sample;

            public ProducerConfigurationItem(DataColumnProducer producer, ReferenceCounted<LoadingView> loadingView, CxxViewResult sample) : base(0)
            {
                this.producer = producer;
                this.loadingView = loadingView;
                this.sample = sample;
            }

            public override bool IsExisting
            {
                get { return true; }
            }

            public override DataColumnProducer GetExistingProducer()
            {
                return producer;
            }

            public override LoadingView LoadingView
            {
                get
                {
                    return loadingView.Value;
                }
            }

            public ReferenceCounted<LoadingView> ReferenceCountedLoadingView
            {
                get { return loadingView; }
            }

            public CxxViewResult Sample
            {
                get { return sample; }
            }

            public override string ToString()
            {
                return "Producer" + producer.DisplayString;
            }
        }
        /// <summary>
        /// One scored link: Input is always a new input, Target is either an input or an existing
        /// table, and the loading view is the combined view built from the two.
        /// </summary>
        private sealed class CombineConfigurationItem : ConfigurationSuggestion
        {
            private readonly AddDataOutputAction combineAction;
            private readonly DataManager dataManager;

            private ReferenceCounted<LoadingView> loadingView;

            public CombineConfigurationItem(ConfigurationSuggestion target, InputConfigurationItem input, AddDataOutputAction combineAction, DataManager dataManager, ushort confidence, ReferenceCounted<LoadingView> loadingView) : base(confidence)
            {
                Target = target;
                Input = input;
                this.combineAction = combineAction;
                this.dataManager = dataManager;
                this.loadingView = loadingView;
            }

            public override bool IsExisting
            {
                get { return false; }
            }

            public override DataColumnProducer GetExistingProducer()
            {
                return null;
            }

            public override LoadingView LoadingView
            {
                get
                {
                    return loadingView.Value;
                }
            }

            public ReferenceCounted<LoadingView> ReferenceCountedLoadingView
            {
                get { return loadingView; }
            }

            public ConfigurationSuggestion Target { get; }
            public InputConfigurationItem Input { get; }

            public AddDataOutputAction CombineAction
            {
                get { return combineAction; }
            }

            public override string ToString()
            {
                return Target + "-" + Input;
            }
        }
    }
}
