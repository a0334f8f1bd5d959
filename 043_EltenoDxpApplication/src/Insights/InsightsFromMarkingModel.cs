/*
 * Builds correlation insights for a visualization's current marking. TryStart finds or writes a
 * hidden tags column in the active table that labels marked and unmarked rows, and asks
 * InsightService to prioritize that column as input. It then either passes already calculated
 * insights to the insightsAvailable callback at once, or subscribes to InputProcessed and passes
 * them on the application thread once that column is processed. Insights predicted by columns on
 * this visualization's axes are dropped. An ExternalEventManager tracks whether the column is used
 * on any axis and raises AnalyzedColumnRemoved when the column leaves the table; Dispose
 * unsubscribes and shows the column again if it is in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Application.Insights.DataCorrelation;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Insights
{
    internal class InsightsFromMarkingModel : IDisposable
    {
        /// <summary>
        /// Fraction of table rows below which SmallMarking is set. For example, 99 marked rows out
        /// of 100000 give 0.00099, which counts as small, while 100 rows give exactly 0.001, which
        /// does not.
        /// </summary>
        private const double SmallMarkingThreshold = 0.001;
        private readonly ApplicationThread applicationThread;
        private readonly Action<IEnumerable<MarkedDataInsight>> insightsAvailable;
        private readonly InsightService insightService;
        private readonly DocumentNodeHandle<Visualization> visualizationHandle;
        /// <summary>
        /// Set by TryStart to the tags column built from the marking. GetValidInsights,
        /// InputProcessed and the usage check all compare against it, so they rely on TryStart
        /// having succeeded.
        /// </summary>
        private DataColumn analyzedColumn;
        /// <summary>
        /// Columns referenced on this visualization's axes, filled by TryStart; any insight
        /// predicted by one of them is filtered out.
        /// </summary>
        private HashSet<DataColumn> excludedColumns;
        private ExternalEventManager eventManager;
        /// <summary>
        /// Kept current by CheckForAnalyzedColumnUsage and read by Dispose to decide whether the
        /// hidden column becomes visible again.
        /// </summary>
        private bool analyzedColumnIsUsed;
        private DisposeTracker disposeTracker;

        private static readonly ILog Logger = LogManager.GetLogger(typeof (InsightsFromMarkingModel));

        public InsightsFromMarkingModel(Visualization visualization, Action<IEnumerable<MarkedDataInsight>> insightsAvailable)
        {
            this.disposeTracker = DisposeTrackerLog<InsightsFromMarkingModel>.CreateDisposeTracker(DisposeTrackerLogOverhead.High);

            this.visualizationHandle = new DocumentNodeHandle<Visualization>(visualization);
            this.insightsAvailable = insightsAvailable;
            this.insightService = visualization.RequireService<InsightService>();
            this.applicationThread = visualization.RequireService<ApplicationThread>();
            this.eventManager = new ExternalEventManager();
            // Re-checks column usage whenever the set of visuals in the enclosing collection
            // changes.
            this.eventManager.AddEventHandler(this.CheckForAnalyzedColumnUsage, Trigger.CreatePropertyTrigger(visualization.Context.GetAncestor<VisualCollection>(), VisualCollection.PropertyNames.Items));
        }

        /// <summary>
        /// Computed in TryGetMarkingColumn after the early checks, so it keeps its previous value
        /// when that method returns early.
        /// </summary>
        public bool SmallMarking { get; private set; }

        private void CheckForAnalyzedColumnUsage()
        {
            Visualization visualization = this.visualizationHandle.AttachedLiveNode;
            if (visualization == null) return;
            // Resets the flag, then scans every visual in the collection, not only this one, so a
            // column dropped from all axes ends up reported as unused.
            this.analyzedColumnIsUsed = false;
            visualization.GetAncestor<VisualCollection>().ForEachNodeInSubTree(node =>
            {
                // Once a reference is found, later nodes are skipped here, although the traversal
                // still visits them.
                if (this.analyzedColumnIsUsed) return;
                Axis axis = node as Axis;
                if (axis != null)
                {
                    foreach (DataColumnReference reference in axis.QualifiedNameMapper.GetColumnReferences())
                    {
                        if (reference.HasReference && reference.Reference == this.analyzedColumn)
                        {
                            this.analyzedColumnIsUsed = true;
                        }
                    }
                }
            });
        }

        public event EventHandler AnalyzedColumnRemoved;

        public void Dispose()
        {
            DisposeTracker.DisposeAndClear(ref this.disposeTracker);

            this.insightService.InputProcessed -= this.InputProcessed;
            this.eventManager.Dispose();
            this.eventManager = null;
            // Only an attached, in-use column is made visible again; otherwise it stays hidden as
            // it was created.
            if (this.analyzedColumnIsUsed && this.analyzedColumn.IsAttached)
            {
                // If the column is used in a visualization we don't hide it for the user.
                this.analyzedColumn.Visible = true; 
            }
        }

        private IEnumerable<MarkedDataInsight> GetValidInsights()
        {
            // Queries insights keyed by the single analyzed column. The LINQ query is deferred, so
            // excludedColumns is read when the callback enumerates the result, not when this
            // method returns.
            InsightInput input = new InsightInput(this.analyzedColumn);
            return from insight in this.insightService.GetInsights<DataCorrelationInsight>(input)
                where !insight.PredictingColumns.Any(h => 
                {
                    bool isExcluded = this.excludedColumns.Contains(h.Node);
                    if (isExcluded && Logger.IsDebugEnabled)
                        Logger.DebugFormat("Disregarding insight with predictor '{0}'.", h.Node.Name);
                    return isExcluded;
                })
                select new MarkedDataInsight(insight);
        }

        /// <summary>
        /// Returns false when the visualization is detached or the marking cannot be analyzed
        /// (external or streaming table, missing, invalid or empty marking). On success the
        /// insights arrive through insightsAvailable, either during this call or later.
        /// </summary>
        public bool TryStart()
        {
            Visualization visualization = this.visualizationHandle.AttachedLiveNode;
            if (visualization == null) return false;
            DataColumn analysisColumn;
            bool foundMatch;
            if (!this.TryGetMarkingColumn(out analysisColumn, out foundMatch)) return false;
            this.analyzedColumn = analysisColumn;
            // Any change to the table's column list re-checks attachment, so removing the analyzed
            // column raises AnalyzedColumnRemoved.
            this.eventManager.AddEventHandler(
                () =>
                {
                    if (!this.analyzedColumn.IsAttached)
                    {
                        this.AnalyzedColumnRemoved?.Invoke(this, EventArgs.Empty);
                    }
                }, Trigger.CreatePropertyTrigger(analysisColumn.Context.GetAncestor<DataTable>().Columns, DataColumnCollection.PropertyNames.Items));

            // Rebuilt on each start from the axes of this visualization alone; a column placed on
            // one of its axes cannot appear as a predictor in the delivered insights.
            this.excludedColumns = new HashSet<DataColumn>();
            visualization.ForEachNodeInSubTree(node =>
            {
                Axis axis = node as Axis;
                if (axis != null)
                {
                    foreach (DataColumnReference reference in axis.QualifiedNameMapper.GetColumnReferences())
                    {
                        if (reference.HasReference)
                        {
                            Logger.DebugFormat("Column '{0}' is used on axis '{1}' and will not be included in the result.", reference.Reference.Name, axis.Name);
                            this.excludedColumns.Add(reference.Reference);
                        }
                    }
                }
            });

            bool wasPrioritized = this.insightService.Prioritize(new InsightInput(this.analyzedColumn));

            // Stored insights are delivered synchronously only when an existing column matched the
            // marking exactly and Prioritize returned false. A new or reused column always waits
            // for InputProcessed.
            if (foundMatch && !wasPrioritized)
            {
                Logger.DebugFormat("Returning already calculated insights for marked data.");
                this.insightsAvailable(this.GetValidInsights());
            }
            else
            {
                Logger.DebugFormat("Waiting for insights for marked data.");
                this.insightService.InputProcessed += this.InputProcessed;
            }
            return true;
        }

        /// <summary>
        /// Runs for every processed input. The work is moved onto the application thread before it
        /// touches the column or calls the callback.
        /// </summary>
        private void InputProcessed(object sender, InsightService.InputProcessedEventArgs args)
        {
            this.applicationThread.InvokeAsynchronously(() =>
            {
                // Only a single-column input whose live column is the analyzed one counts; any
                // other input leaves the subscription in place.
                if (args.Input.Columns.Length == 1 && this.analyzedColumn.Equals(args.Input.Columns[0].AttachedLiveNode))
                {
                    // Unsubscribing before the callback means each wait delivers insights once.
                    this.insightService.InputProcessed -= this.InputProcessed;
                    this.insightsAvailable(this.GetValidInsights());
                }
            });
        }

        /// <summary>
        /// Sets foundMatch only when an existing tags column already holds exactly this marking.
        /// Otherwise it reuses a hidden column from an earlier run or creates a new one, writes the
        /// marking into it, and still returns true.
        /// </summary>
        private bool TryGetMarkingColumn(out DataColumn markingColumn, out bool foundMatch)
        {
            markingColumn = null;
            foundMatch = false;

            Visualization visualization = this.visualizationHandle.AttachedLiveNode;
            if (visualization == null) return false;
            DataTable activeTable = visualization.Data.DataTableReference;
            // With no marking reference the selection is null, and the method stops at the
            // trivial-marking check below.
            Selection currentSelection = visualization.Data.MarkingReference?.GetSelection2(activeTable);
            if (activeTable == null || activeTable.IsExternal || activeTable.IsContinuousStreaming)
            {
                Logger.DebugFormat($"Insights from marked data are not available for table {activeTable?.Name}.");
                return false; 
            }
            if (currentSelection == null || !currentSelection.IsValid || currentSelection.IsEmpty())
            {
                Logger.DebugFormat("Insights from marked data are not available for trivial marking.");
                return false;
            }

            IndexSet currentMarking = currentSelection.GetIndexSet(activeTable);
            // For example, 50 marked rows out of 10000 give 0.005, so SmallMarking is false.
            this.SmallMarking = (double) currentMarking.Count / activeTable.RowCount < SmallMarkingThreshold;

            // See if an existing marking column is exactly matching
            markingColumn = activeTable.Columns.FirstOrDefault(c =>
            {
                TagsColumnImpl original = c.Source as TagsColumnImpl;
                string origin;
                // A match needs a tags column stamped with the recommendations Origin whose first
                // tag covers exactly the current rows. Columns created below list Marked as their
                // first tag.
                return original != null &&
                       c.Properties.TryGetProperty("Origin", out origin) &&
                       Resources.InsightsFromMarking_Recommendations.EqualsOrdinal(origin) &&
                       original.TagValues.Any() &&
                       original.GetIndexSet(new List<string> { original.TagValues.First() }).Equals(currentMarking);
            });

            if (markingColumn != null)
            {
                Logger.DebugFormat("Re-using existing marking column '{0}'.", markingColumn.Name);
                foundMatch = true;
                return true;
            }

            // No existing column with same marking, try to find existing column that we can reuse
            DataColumn column = activeTable.Columns.FirstOrDefault(c =>
            c.Properties.TryGetProperty("Origin", out string value) ? (value != null && Resources.InsightsFromMarking_Recommendations.EqualsOrdinal(value) && c.ExplicitlyHidden) : false);

            // The reuse candidate above is any explicitly hidden column with the recommendations
            // Origin, whatever marking it held. Inside one invisible transaction it is renamed and
            // retagged, or else a new column is created.
            visualization.Transactions.ExecuteInvisibleTransaction(() =>
            {
                // The name embeds the current time and is made unique within the table, so
                // repeated runs get distinct names.
                string name = Localization.Format(Resources.InsightsFromMarking_ColumnName, DateTime.Now.ToLongTimeString());
                name = activeTable.Columns.CreateUniqueName(name);
                Logger.DebugFormat("Creating marking column '{0}'.", name);
                if (column == null)
                {
                    IList<string> tags = new[]
                    {
                        Resources.InsightsFromMarking_Marked,
                        Resources.InsightsFromMarking_Unmarked,
                        string.Empty
                    };

                    // Hiding it hides the column from most GUI.
                    column = activeTable.Columns.AddTagsColumn(name, tags);
                    // Origin is what later runs search for, both for an exact match and for reuse;
                    // ValidInsightPredictor is set to false.
                    column.Properties.SetProperty("ColumnType", DataColumnType.Mask);
                    column.Properties.SetProperty("Origin", Resources.InsightsFromMarking_Recommendations);
                    column.Properties.SetProperty("ValidInsightPredictor", false);
                    column.Visible = false;
                }
                else
                {
                    column.Name = name;
                }

                TagsColumn tagsColumn = column.As<TagsColumn>();
                IndexSetSelection finalMarking = new IndexSetSelection(currentMarking, activeTable);
                // Marked rows get the Marked tag and every other row the Unmarked tag, through the
                // complement of the same selection.
                tagsColumn.Tag(Resources.InsightsFromMarking_Marked, finalMarking);
                tagsColumn.Tag(Resources.InsightsFromMarking_Unmarked, finalMarking.Not());
            });
            // foundMatch stays false on this path, so TryStart waits for InputProcessed.
            markingColumn = column;
            return true;
        }
    }
}
