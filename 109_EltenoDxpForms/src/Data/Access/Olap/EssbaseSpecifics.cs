/*
 * Tracks which calculated measures of an Essbase cube may be aggregated in MDX, and moves that
 * choice between settings controls and a VirtualJoinViewBuilder's additional query parameters.
 * RetrieveAllowedMdxAggregateMeasuresFrom loads the state from a builder. CreateSettingsControl
 * builds a cube or measure control for a selected tree node, and the control's change events
 * update the shared measure set and the all-measures flag. UpdateAllowedMdxAggregateMeasures
 * writes the state back as one parameter: a sentinel value for "all", or the measure names joined
 * with semicolons. A cube metadata attribute can force "all", in which case the checkboxes are
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
    /// <summary>
    /// Essbase cube metadata specific
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class EssbaseSpecifics
    {
        /// <summary>
        /// Key under which the selection is stored in AdditionalQueryParameters; Retrieve reads it
        /// and Update writes or removes it.
        /// </summary>
        const string AllowedMdxAggregationMeasuresParameterName = "AllowedMdxAggregationMeasures\u001E";

        /// <summary>
        /// Semi-colon separator is used since the name of a calculated measure can include a comma or a semi-colon.
        /// This will have to do for now. A better solution would be to uri encode an xml similar to
        /// the one used for /root/cubes/cube/allowedMdxAggregationMeasures/allowedMdxAggregationMeasure/@unique_name
        /// </summary>
        const char AllowedMdxAggregationMeasuresSeparator = ';';

        /// <summary>
        /// Sentinel value meaning the user allowed MDX aggregation for every measure; it is stored
        /// instead of an explicit list.
        /// </summary>
        const string AllowMdxAggregationForAllMeasuresParameterValue = "_!ALL!_";
        /// <summary>
        /// Sentinel written when cube metadata forces all measures. Retrieve returns early in the
        /// metadata case, so it meets this value only when the metadata no longer forces it, and
        /// then it loads no selection.
        /// </summary>
        const string AllowMdxAggregationForAllMeasuresInMetadataParameterValue = "_!M_ALL!_";

        /// <summary>
        /// Unique names of individually allowed measures; being sorted, the parameter written by
        /// Update does not depend on the order of clicks, and duplicates collapse.
        /// </summary>
        readonly SortedSet<string> allowMdxAggregationMeasures = new SortedSet<string>();
        readonly TreeNode cubeRoot;
        readonly DataTableSchema cubeSchema;
        readonly bool isEssbaseCube;
        /// <summary>
        /// Set when the cube attribute equals TRUE ignoring case; it fixes the choice to all
        /// measures and disables both kinds of checkbox.
        /// </summary>
        readonly bool metadataAllowMdxAggregationForAllMeasures;

        /// <summary>
        /// User-level "all measures" flag; Update writes only the sentinel while it is set, and the
        /// measure handler turns it into an explicit list before clearing it.
        /// </summary>
        bool allowMdxAggregationForAllMeasures;
        /// <summary>
        /// Lazily built cache of every measure that passes TryEssbaseFormulaBasedMeasure, filled on
        /// the first per-measure change made while the all flag is set.
        /// </summary>
        SortedSet<string> allNonDynamicFormulaBasedMeasures;

        private static readonly ILog Log = LogManager.GetLogger(typeof(EssbaseSpecifics));

        internal EssbaseSpecifics(TreeNode cubeRoot, DataTableSchema cubeSchema)
        {
            this.cubeRoot = cubeRoot;
            this.cubeSchema = cubeSchema;
            // The presence of OUTLINE_TYPE alone marks an Essbase cube; its value is discarded.
            isEssbaseCube = cubeSchema.Attributes.TryGetValue("OUTLINE_TYPE", out var _);
            // For example "true" or "True" both give true; any other value, or a missing
            // attribute, gives false.
            metadataAllowMdxAggregationForAllMeasures = cubeSchema.Attributes.TryGetValue("_CALCMEASURES_ASSUME_ALLOW_MDX_AGGR_", out var allowMdxAggregation) && "TRUE".Equals(allowMdxAggregation.ToUpperInvariant(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns null for nodes with no Essbase settings: cubes that are not Essbase, measures
        /// that fail TryEssbaseFormulaBasedMeasure, and all other node types. NodeType is
        /// upper-cased first, so "cube" also matches, and a null NodeType reaches the final null.
        /// </summary>
        internal Control CreateSettingsControl(TreeNode treeNode)
        {
            var hierarchyNode = (MutableHierarchyNode)treeNode.Tag;
            switch (hierarchyNode.NodeType?.ToUpperInvariant())
            {
                case "CUBE":
                    if (!isEssbaseCube)
                    {
                        return null;
                    }

                    // In the metadata case Retrieve has set the flag to true, so this checkbox
                    // shows checked and disabled.
                    var eschierarchyControl = new EssbaseCubeControl(allowMdxAggregationForAllMeasures, !metadataAllowMdxAggregationForAllMeasures);
                    eschierarchyControl.MdxAggregationAllowedChanged += AllowMdxAggregationForAllMeasuresChanged;
                    return eschierarchyControl;

                case "FACT":
                    if (!TryEssbaseFormulaBasedMeasure(hierarchyNode.Value, out var formulaString))
                    {
                        return null;
                    }

                    var value = hierarchyNode.Value;
                    // A measure shows checked if all measures are allowed or its name is in the
                    // set.
                    var esmeasureControl = new EssbaseCalculatedMeasureControl(value, formulaString, allowMdxAggregationForAllMeasures || allowMdxAggregationMeasures.Contains(value), !metadataAllowMdxAggregationForAllMeasures);
                    esmeasureControl.MdxAggregationAllowedChanged += AllowedMdxAggregationMeasuresChanged;
                    return esmeasureControl;
            }
            return null;
        }

        /// <summary>
        /// Resets the state, then loads it. Metadata forcing all sets the flag and ignores the
        /// parameter; a missing or blank parameter leaves nothing allowed; the ALL sentinel sets
        /// the flag; any other value is split on ';', so "[A];[B]" yields the set {[A], [B]}.
        /// </summary>
        internal void RetrieveAllowedMdxAggregateMeasuresFrom(VirtualJoinViewBuilder vjv)
        {
            allowMdxAggregationMeasures.Clear();
            allowMdxAggregationForAllMeasures = false;

            if (metadataAllowMdxAggregationForAllMeasures)
            {
                allowMdxAggregationForAllMeasures = true;
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("RetrieveAllowedMdxAggregateMeasures: metadataAllowMdxAggregationForAllMeasures set");
                }
                return;
            }

            if (!vjv.AdditionalQueryParameters.TryGetValue(AllowedMdxAggregationMeasuresParameterName, out var value))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("RetrieveAllowedMdxAggregateMeasures: No query parameters");
                }
                return;
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug("RetrieveAllowedMdxAggregateMeasures: " + value);
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            switch (value)
            {
                case AllowMdxAggregationForAllMeasuresParameterValue:
                    allowMdxAggregationForAllMeasures = true;
                    break;

                case AllowMdxAggregationForAllMeasuresInMetadataParameterValue:
                    break;

                default:
                    foreach (var measureUniqueName in value.Split(AllowedMdxAggregationMeasuresSeparator))
                    {
                        allowMdxAggregationMeasures.Add(measureUniqueName);
                    }
                    break;
            }
        }

        /// <summary>
        /// The branches are checked in priority order, so only one form is ever stored; with
        /// nothing selected the parameter is removed rather than written empty.
        /// </summary>
        internal void UpdateAllowedMdxAggregateMeasures(VirtualJoinViewBuilder builder)
        {
            if (metadataAllowMdxAggregationForAllMeasures)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"{nameof(UpdateAllowedMdxAggregateMeasures)}: metadata all");
                }
                builder.AdditionalQueryParameters[AllowedMdxAggregationMeasuresParameterName] = AllowMdxAggregationForAllMeasuresInMetadataParameterValue;
            }
            else if (allowMdxAggregationForAllMeasures)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(nameof(UpdateAllowedMdxAggregateMeasures) + ": all");
                }
                builder.AdditionalQueryParameters[AllowedMdxAggregationMeasuresParameterName] = AllowMdxAggregationForAllMeasuresParameterValue;
            }
            else if (allowMdxAggregationMeasures.Count == 0)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(nameof(UpdateAllowedMdxAggregateMeasures) + ": removal");
                }
                builder.AdditionalQueryParameters.Remove(AllowedMdxAggregationMeasuresParameterName);
            }
            else
            {
                // Joins the sorted names with ';' and no trailing separator, e.g. {[A], [B]} gives
                // "[A];[B]", which Retrieve's default case splits back into the same set.
                var csv = new StringBuilder();
                var first = true;
                foreach (var uniqueName in allowMdxAggregationMeasures)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        csv.Append(AllowedMdxAggregationMeasuresSeparator);
                    }
                    csv.Append(uniqueName);
                }
                builder.AdditionalQueryParameters[AllowedMdxAggregationMeasuresParameterName] = csv.ToString();

                if (Log.IsDebugEnabled)
                {
                    Log.Debug(nameof(UpdateAllowedMdxAggregateMeasures) + ": " + csv);
                }
            }
        }

        /// <summary>
        /// True only for a column of an Essbase cube that has a non-blank EXPRESSION and whose
        /// DATA_STORAGE is missing or exactly "Dynamic Calc" (ordinal, case-sensitive). expression
        /// can hold a value even when the result is false, so callers go by the return value.
        /// </summary>
        bool TryEssbaseFormulaBasedMeasure(string measureUniqueName, out string expression)
        {
            expression = null;
            return isEssbaseCube &&
                   cubeSchema.Columns.TryGet(measureUniqueName, out var column) &&
                   column.Attributes.TryGetValue("EXPRESSION", out expression) &&
                   !string.IsNullOrWhiteSpace(expression) &&
                   (!column.Attributes.TryGetValue("DATA_STORAGE", out var storage) || "Dynamic Calc".Equals(storage, StringComparison.Ordinal));
        }

        /// <summary>
        /// Cube checkbox handler; the individual list is cleared both ways, since checked means the
        /// flag supersedes it and unchecked means nothing stays allowed.
        /// </summary>
        void AllowMdxAggregationForAllMeasuresChanged(bool allowMdxAggregation)
        {
            allowMdxAggregationForAllMeasures = allowMdxAggregation;
            allowMdxAggregationMeasures.Clear();
        }

        /// <summary>
        /// Measure checkbox handler. While the all flag is set it first expands "all" into every
        /// qualifying measure, so unchecking one keeps the rest: with M1, M2 and M3 qualifying and
        /// all on, unchecking M2 leaves {M1, M3} and the flag off.
        /// </summary>
        void AllowedMdxAggregationMeasuresChanged(string measureUniqueName, bool allowMdxAggregation)
        {
            if (allowMdxAggregationForAllMeasures)
            {
                allowMdxAggregationMeasures.Clear();

                if (allNonDynamicFormulaBasedMeasures == null)
                {
                    var stopwatch = new Stopwatch();

                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Determines all non-dynamically calculated formula based measures");
                        stopwatch.Start();
                    }

                    allNonDynamicFormulaBasedMeasures = new SortedSet<string>();
                    // Walks the whole cube tree once; nodes whose Tag is not a HierarchyNode are
                    // skipped.
                    HierarchyTreeViewTraverser.Traverse(cubeRoot, treeNode =>
                    {
                        var hierarchyNode = treeNode.Tag as HierarchyNode;
                        if (hierarchyNode == null)
                        {
                            return;
                        }

                        if ("FACT".Equals(hierarchyNode.NodeType?.ToUpperInvariant(), StringComparison.Ordinal) && TryEssbaseFormulaBasedMeasure(hierarchyNode.Value, out _))
                        {
                            allNonDynamicFormulaBasedMeasures.Add(hierarchyNode.Value);
                        }
                    });

                    if (Log.IsDebugEnabled)
                    {
                        stopwatch.Stop();
                        Log.DebugFormat($"Determines all non-dynamically calculated formula based measures took {{0}} ms. Returned {{1}} items", stopwatch.ElapsedMilliseconds, allNonDynamicFormulaBasedMeasures.Count);
                    }
                }
                allowMdxAggregationMeasures.UnionWith(allNonDynamicFormulaBasedMeasures);
            }

            if (allowMdxAggregation)
            {
                allowMdxAggregationMeasures.Add(measureUniqueName);
            }
            else
            {
                allowMdxAggregationMeasures.Remove(measureUniqueName);
            }
            // Cleared even if the set now covers every measure, so Update then writes an explicit
            // list rather than the sentinel.
            allowMdxAggregationForAllMeasures = false;
        }
    }
}
