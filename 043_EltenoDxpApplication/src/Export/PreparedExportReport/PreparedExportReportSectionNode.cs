/*
 * Models a report-tree section that holds ordered child nodes (sub-sections and leaves) and an
 * optional repeater. Preparation is a two-pass walk. AddRepeaterStatesToCache runs the repeater's
 * functions and records, for each repetition, a document snapshot plus a copy of the context stack
 * in a cache entry, then recurses into sub-sections under that entry.
 * GetPreparedExportReportSheetResults later revisits the entries recorded for this section and
 * yields its children's results. A thread-static counter caps repetitions across the whole walk
 * and keeps growing until ResetRepeaterCounter sets it back to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    /// <summary>
    /// Internal use only.
    /// </summary>
    [PersistenceVersion(33, 0)]
    [Serializable]
    [PersistenceCompatibilityTypeAddedAttribute(33, 0)]
    internal class PreparedExportReportSectionNode : PreparedExportReportBaseNode
    {
        /// <summary>
        /// Represents property names of the node class as well as const literals with these names.
        /// </summary>
        public new abstract class PropertyNames : PreparedExportReportBaseNode.PropertyNames
        {
            /// <summary>
            /// Not creatable.
            /// </summary>
            protected PropertyNames()
            {
                // Force as utility class.
            }

            /// <summary>
            /// Property name of <see cref="ReportRepeater"/>
            /// </summary>
            public static readonly PropertyName ReportRepeater = DocumentNode.PropertyNames.CreatePropertyName("ReportRepeater");
        }

        /// <summary>
        /// Holds the name of the child-collection property; it is private, unlike the repeater's
        /// name, which the public PropertyNames exposes.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Not creatable.
            /// </summary>
            protected PrivatePropertyNames()
            {
                // Force as utility class.
            }

            /// <summary>
            /// Property name of the collection that contains preparedExportReportNodes.
            /// </summary>
            internal static readonly PropertyName PreparedExportReportNodes = DocumentNode.PropertyNames.CreatePropertyName("PreparedExportReportNodes");
        }

        /// <summary>
        /// Keeps track of the number of generated repetitions.
        /// </summary>
        [ThreadStatic]
        [NonSerialized]
        private static int currentGeneratedRepetitions;

        /// <summary>
        /// Children in display and export order; both fields are assigned once as read-only
        /// document properties and round-trip through serialization under the same property names.
        /// </summary>
        private readonly PreparedExportReportNodeCollection preparedExportReportNodes;
        private readonly PreparedExportReportSectionRepeaterBase reportRepeater;

        /// <summary>
        /// The repeater may be null, in which case the section only groups its children and is
        /// cached once under the parent's state. The child collection starts empty, which
        /// ComputeIssues reports until nodes are added.
        /// </summary>
        internal PreparedExportReportSectionNode(PreparedExportReportSectionRepeaterBase repeater)
        {

            CreateReadOnlyProperty(PropertyNames.ReportRepeater, repeater, out reportRepeater);
            CreateReadOnlyProperty(PrivatePropertyNames.PreparedExportReportNodes,
                new PreparedExportReportNodeCollection(), out preparedExportReportNodes);
        }


        /// <summary>
        /// Reads the two properties under the same names that GetObjectData writes, so the names
        /// must stay in step between the two methods.
        /// </summary>
        public PreparedExportReportSectionNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PropertyNames.ReportRepeater, out reportRepeater);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PreparedExportReportNodes,
                out preparedExportReportNodes);
        }


        /// <inheritdoc />
        internal override bool HasEditableProperties => true;

        /// <summary>
        /// Null when the section has no repeater.
        /// </summary>
        internal string Description => ReportRepeater?.Description;

        public PreparedExportReportSectionRepeaterBase ReportRepeater => reportRepeater;

        /// <summary>
        /// Sub-section node or a report content node in the current node.
        /// </summary>
        public PreparedExportReportNodeCollection PreparedExportReportNodes => preparedExportReportNodes;

        /// <inheritdoc />
        internal override bool ExportRequiresLiveNode
        {
            get
            {
                // A section with a repeater always needs the live node; without one it needs it
                // only if some child does, so an empty child collection gives false.
                if (ReportRepeater == null)
                    return PreparedExportReportNodes.Any(n => n.ExportRequiresLiveNode);
                return true;
            }
        }

        /// <inheritdoc />
        internal override void UpdateContentAfterRepeaterHasExecuted()
        {
            foreach (var child in PreparedExportReportNodes)
            {
                // Child sections with their own repeater are skipped because their own repetition
                // loop calls this once their repeater has run; leaves and repeater-less sections
                // are updated now, and the latter pass the call on to their children.
                var sectionChild = child as PreparedExportReportSectionNode;
                if (sectionChild == null || sectionChild.ReportRepeater == null)
                    child.UpdateContentAfterRepeaterHasExecuted();
            }
        }

        [DoNotUseOutsideAssembly]
        internal static void ResetRepeaterCounter()
        {
            // The counter is thread-static, so this affects only the calling thread; the next walk
            // on it starts again with the full maxRepetitions budget.
            currentGeneratedRepetitions = 0;
        }

        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PropertyNames.ReportRepeater, reportRepeater);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PreparedExportReportNodes,
                preparedExportReportNodes);
        }


        protected override Trigger GetIssuesChangedTrigger()
        {
            // Issues are recomputed when any node in the child subtree changes its Issues, when a
            // child collection's items change (adding or removing nodes affects the empty-section
            // issue), or when a repeater in the subtree changes its Issues or raises
            // RepeaterUpdated.
            return Trigger.CreateCompositeTrigger(
                    Trigger.CreateSubTreeTrigger(
                        PreparedExportReportNodes,
                        typeof(PreparedExportReportBaseNode),
                        PreparedExportReportBaseNode.PropertyNames.Issues
                    ),
                    Trigger.CreateSubTreeTrigger(
                        this,
                        typeof(PreparedExportReportNodeCollection),
                        PreparedExportReportNodeCollection.PropertyNames.Items
                    ),
                    Trigger.CreateSubTreeTrigger(
                        this,
                        typeof(PreparedExportReportSectionRepeaterBase),
                        PreparedExportReportSectionRepeaterBase.PropertyNames.Issues,
                        PreparedExportReportSectionRepeaterBase.PropertyNames.RepeaterUpdated
                    )
            );
        }

        /// <inheritdoc />
        protected override ImmutableList<PreparedExportReport.Issue> ComputeIssues()
        {
            // Order of the result: the empty-section issue, then the repeater's issues, then each
            // child's issues in child order; a child section's issues already contain its own
            // subtree's.
            var issues = new List<PreparedExportReport.Issue>();
            if (!PreparedExportReportNodes.Any())
                issues.Add(new PreparedExportReport.Issue(this, Properties.Resources.PreparedExportReportIssueEmptySection));
            if (reportRepeater != null)
                issues.AddRange(reportRepeater.Issues);
            foreach (var x in PreparedExportReportNodes)
            {
                foreach (var issue in x.Issues)
                    issues.Add(issue);
            }
            return new ImmutableList<PreparedExportReport.Issue>(issues);
        }

        /// <inheritdoc />
        internal override void AutoConfigure()
        {
            // Only the repeater is auto-configured; children are not visited here.
            if (reportRepeater != null)
                reportRepeater.AutoConfigure();
        }

        /// <summary>
        /// Used for both validation and cache structure
        /// </summary>
        internal void AddRepeaterStatesToCache(PreparedExportReportRepeaterResultCache cache, ExportSheetContextStack currentContextStack, int maxRepetitions)
        {
            // A section without its own repeater is cached once under the parent's current state.
            if (ReportRepeater == null)
            {
                // The stack is stored through Clone() because the same stack object keeps being
                // pushed and popped as the walk continues.
                var state = cache.AddCacheEntryForRepeater(this, Snapshot<Document>.Create(Context.GetAncestor<Document>()), currentContextStack.Clone());
                // Sub-sections receive the returned entry as their cache, so their entries nest
                // under this one; leaves are not visited in this pass.
                foreach (var sectionNode in PreparedExportReportNodes.OfType<PreparedExportReportSectionNode>())
                    sectionNode.AddRepeaterStatesToCache(state, currentContextStack, maxRepetitions);
                return;
            }
            var repeaterActions = ReportRepeater.GetRepeaterFuncs();
            // One progress subtask whose step count equals the number of repeater functions; the
            // private overload reports one step per function.
            Framework.ApplicationModel.ProgressService.CurrentProgress.ExecuteSubtask(Properties.Resources.PreparingReportProgressTitle, repeaterActions.Length,
                Properties.Resources.PreparingReportProgressDescription, () =>
                AddRepeaterStatesToCache(cache, currentContextStack, repeaterActions, maxRepetitions));
        }


        /// <inheritdoc />
        internal override IEnumerable<PreparedExportReportSheetResult> GetPreparedExportReportSheetResults(
            PreparedExportReportRepeaterResultCache cache)
        {
            // One pass per entry recorded for this section, with all children in order inside each
            // pass, so results are grouped by repetition: two repetitions and children A, B give
            // A's and B's results for the first entry, then A's and B's for the second.
            foreach (var sectionCache in cache.GetCachesForSection(this))
            {
                foreach (var leaf in PreparedExportReportNodes)
                {
                    foreach (var result2 in leaf.GetPreparedExportReportSheetResults(sectionCache))
                        yield return result2;
                }
            }
        }

        /// <inheritdoc />
        internal override PreparedExportReportBaseNode ExtractPreparedExportReportTreeNode(Guid reportTreeNodeId, bool removeNode)
        {
            // Depth-first in child order; this node itself is never matched, only its descendants,
            // and a match is removed from its direct parent's collection when removeNode is set.
            for (var i = 0; i < preparedExportReportNodes.Count; i++)
            {
                if (preparedExportReportNodes[i].DocumentNodeId.Equals(reportTreeNodeId))
                {
                    var node = preparedExportReportNodes[i];
                    if (removeNode)
                        preparedExportReportNodes.RemoveAt(i);
                    return node;
                }
                var extractedNode = preparedExportReportNodes[i].ExtractPreparedExportReportTreeNode(reportTreeNodeId, removeNode);
                if (extractedNode != null)
                    return extractedNode;
            }
            return null;
        }

        /// <inheritdoc />
        internal override PreparedExportReportBaseNode GetReportTreeNode(Guid reportTreeNodeId)
        {
            // Checks its own id first, then searches children depth-first and returns the first
            // match.
            if (DocumentNodeId.Equals(reportTreeNodeId))
                return this;
            foreach (var child in PreparedExportReportNodes)
            {
                var node = child.GetReportTreeNode(reportTreeNodeId);
                if (node != null)
                    return node;
            }
            return null;
        }

        /// <inheritdoc />
        internal override void GetFlatList(List<PreparedExportReportBaseNode> flatList)
        {
            // Pre-order: the section comes before its descendants.
            flatList.Add(this);
            foreach (var node in preparedExportReportNodes)
                node.GetFlatList(flatList);
        }

        /// <inheritdoc />
        internal override string GetNodeIcon()
        {
            // The icon comes from the repeater.
            return reportRepeater.GetNodeIcon();
        }

        /// <summary>
        /// Evaluates the repeater and after that adds nodes to a cache, populate them with the information
        /// of the document and the report node. Does the repeater logic,
        /// </summary>
        private void AddRepeaterStatesToCache(PreparedExportReportRepeaterResultCache cache, ExportSheetContextStack currentContextStack, Func<ExportSheetContext>[] repeaterActions, int maxRepetitions)
        {
            // Each repeater function runs inside its own transient transaction, which the using
            // block ends when the iteration finishes, including on continue or break.
            for (var i = 0; i < repeaterActions.Length; i++)
            {
                // Before each repetition the code checks for cancellation and reports one progress
                // step.
                Framework.ApplicationModel.ProgressService.CurrentProgress.CheckCancel();
                Framework.ApplicationModel.ProgressService.CurrentProgress.TryReportProgress();
                using (BeginTransientTransaction())
                {
                    var document = Context.GetAncestor<Document>();
                    var tablesWithFilters = new HashSet<Data.DataTable>();
                    var filteringScheme = ReportRepeater.FilteringScheme;
                    if (ReportRepeater.SkipSectionsWithEmptyData &&
                        filteringScheme != null) //Filtering scheme may be null if using cross-table filtering scheme.
                    {
                        // Records the tables that have filtered rows before the repeater runs;
                        // afterwards the repetition is skipped if any of them has none. Example: A
                        // has 5 filtered rows and B has 0; if A drops to 0, the repetition is
                        // skipped, while B is never checked.
                        tablesWithFilters.AddRange(document.Data.Tables.Where(t => !filteringScheme[t].FilteredRows.IsEmpty));

                    }
                    // The repeater function yields this repetition's context, which is disposed at
                    // the end of the using block, also when the repetition is skipped.
                    using (var sheetContext = repeaterActions[i]())
                    {
                        if (ReportRepeater.SkipSectionsWithEmptyData && filteringScheme != null &&
                            tablesWithFilters.Any(t => filteringScheme[t].FilteredRows.IsEmpty))
                        {
                            continue;
                        }
                        // The counter is incremented only for repetitions that are not skipped,
                        // and it is shared by every section walked on this thread. The limit
                        // triggers only if more functions remain: with maxRepetitions 3 and 3
                        // functions the third repetition reaches 3 but i+1 equals Length, so no
                        // limit applies; with 5 functions the third triggers it.
                        var limitReached = ++currentGeneratedRepetitions >= maxRepetitions &&
                                           repeaterActions.Length > i + 1;
                        // At the limit, this repetition's context is wrapped in an exception
                        // context carrying the limit-exceeded message, so the last stored entry is
                        // marked.
                        using (ExportSheetContext inner = limitReached ? new ExportSheetExceptionContext(Properties.Resources.PreparedExportReportIssueRepeaterLimitExceeded, sheetContext) : sheetContext)
                        {
                            // The context is pushed before updating content and recursing, so both
                            // see this repetition.
                            currentContextStack.Push(inner);
                            UpdateContentAfterRepeaterHasExecuted();
                            // The snapshot is taken after the content update, so it reflects this
                            // repetition's state.
                            var repeaterState = cache.AddCacheEntryForRepeater(this, Snapshot<Document>.Create(Context.GetAncestor<Document>()), currentContextStack.Clone());
                            foreach (var sectionNode in PreparedExportReportNodes.OfType<PreparedExportReportSectionNode>() ) //This is to find all sub-sections
                            {
                                sectionNode.AddRepeaterStatesToCache(repeaterState, currentContextStack, maxRepetitions);
                            }
                            // Popping after the sub-sections are done returns the stack to the
                            // parent's state for the next iteration.
                            currentContextStack.Pop(inner);
                        }
                        // Breaks only after the marked entry has been stored; the remaining
                        // functions are not run.
                        if (limitReached)
                            break;
                    }
                }
            }
        }

    }
}
