/*
 * Builds the tree of nodes shown for an SSAS cube schema, orders sibling nodes and estimates how
 * large an import will be. TransformCore walks the schema's hierarchies first and then every
 * column they did not claim, hanging each one under a dimension folder from
 * FindOrCreateDimensionFolder, under a measure-group fact node, or directly under the cube root.
 * AddGrouping tags each node with its measure group names and pushes those names up through its
 * ancestors. Compare sorts nodes by NodeType, then by level, then by text. GetImportSizeInfoCore
 * runs a count query over the selected non-measure columns on an SsasAdapterConnection and turns
 * the result into a table of rows, columns and hierarchies.
 */
namespace Elteno.Dxp.Data.Adapters.Ssas
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;

    using log4net;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Adapters.Internals.Common;
    using Elteno.Dxp.Data.Adapters.Mdolap;
    using Elteno.Dxp.Data.Adapters.Ssas.Properties;

    /// <summary>
    /// The hierarchy loader for MSOLAP.
    /// </summary>
    internal class SsasCubeViewHierarchyLoader : CubeViewHierarchyLoader
    {
        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SsasCubeViewHierarchyLoader));

        /// <summary>
        /// The magic value Prefix for Dimension nodes, to help us identify them later on.
        /// </summary>
        private const string HierarchyNodeValuePrefixForDimensions = "DIMENSION\u001D";

        /// <summary>
        /// Initializes a new instance of the <see cref="SsasCubeViewHierarchyLoader"/> class.
        /// </summary>
        public SsasCubeViewHierarchyLoader()
        {
        }

        /// <summary>
        /// A valid ordering identifier for nodes.
        /// </summary>
        private enum NodeType
        {
            /// <summary>
            /// Cube.
            /// </summary>
            Cube,

            /// <summary>
            /// Fact group.
            /// </summary>
            Fact,

            /// <summary>
            /// Dimension.
            /// </summary>
            Dimension,

            /// <summary>
            /// Hierarchy.
            /// </summary>
            Hierarchy,

            /// <summary>
            /// Level.
            /// </summary>
            Level,

            /// <summary>
            /// Named set.
            /// </summary>
            NamedSet,

            /// <summary>
            /// More fields.
            /// </summary>
            MoreFields,

            /// <summary>
            /// Unknown node.
            /// </summary>
            Unknown
        }

        /// <summary>
        /// Comparing two <see cref="MutableHierarchyNode"/>s.
        /// </summary>
        /// <param name="tx">The x node.</param>
        /// <param name="ty">The y node.</param>
        /// <returns>A value indicating the ordered index.</returns>
        public override int Compare(MutableHierarchyNode tx, MutableHierarchyNode ty)
        {
            // NodeType is stored as a string, so it is parsed back into the enum here; Enum.Parse
            // throws for a string that is not a member name, and every node built in this file
            // sets it from an enum member's ToString.
            NodeType xType = (NodeType)Enum.Parse(typeof(NodeType), tx.NodeType);
            NodeType yType = (NodeType)Enum.Parse(typeof(NodeType), ty.NodeType);
            // Ordering follows the enum's declaration order. For example, a Fact node (1) compared
            // with a Dimension node (2) gives a negative result, so facts come before dimensions
            // and Unknown nodes come last.
            int retval = xType.CompareTo(yType);
            if (retval == 0)
            {
                // Within one node type, the lower hierarchy level comes first, so level 1 sorts
                // before level 2 of the same hierarchy.
                retval = tx.HierarchyLevel.CompareTo(ty.HierarchyLevel);
            }

            if (retval == 0)
            {
                // The final tie-break is ordinal and case-sensitive, so "Zeta" sorts before
                // "alpha".
                retval = String.Compare(tx.Text, ty.Text, StringComparison.Ordinal);
            }

            return retval;
        }

        /// <summary>
        /// Returns information about the import size.
        /// </summary>
        /// <param name="dataSourceLink">The data source link.</param>
        /// <param name="schema">The schema.</param>
        /// <param name="selectedColumns">The selected columns.</param>
        /// <param name="filters">The filters.</param>
        /// <param name="namedParameters">The named parameters.</param>
        /// <param name="cancellationToken">A cancellationToken which can be used to cancel the metod call.</param>
        /// <returns>An ImportSizeInfo object.</returns>
        protected override ImportSizeInfo GetImportSizeInfoCore(IDataSourceLinkExecutionContext dataSourceLink, AdapterDataSchema schema, ICollection<string> selectedColumns, IDictionary<string, SqlExpression> filters, IDictionary<string, SqlParameterValue> namedParameters, CancellationToken cancellationToken)
        {
            // With nothing selected, no query runs and an exact, all-zero size is returned.
            if (!selectedColumns.Any())
            {
                return CreateImportSizeInfo(0, 0, 0, true);
            }

            // Worked example: 5 selected columns, of which 2 are measures and 1 is a hierarchy,
            // give 3 non-measure names, 2 omitted measures, 1 hierarchy and 4 plain columns.
            ICollection<string> columnNamesForExcludingMeasures = HierarchyLoaderFunctions.SelectColumnsExceptMeasures(schema, selectedColumns);
            int hierarchiesCount = HierarchyLoaderFunctions.SelectHierarchies(schema, selectedColumns).Count;
            int omittedMeasuresCount = (selectedColumns.Count - columnNamesForExcludingMeasures.Count);
            int columnsCount = (selectedColumns.Count - hierarchiesCount);

            // When only measures are selected, no query runs and one exact row is reported, since
            // measures alone return a single aggregated row.
            if (!columnNamesForExcludingMeasures.Any())
            {
                return CreateImportSizeInfo(1, columnsCount, hierarchiesCount, true);
            }

            // Older versions of Microsoft SQL Server Analysis Services (such as version 2008) cannot handle selecting null and not-null.
            // (E.g. selecting a measure and a column from y dimension with measure)).
            bool isExact = omittedMeasuresCount == 0;
            // The count query covers only the non-measure columns, so isExact is true only when no
            // measure had to be dropped.
            SqlQuery query = HierarchyLoaderFunctions.CreateCountQuery(schema, columnNamesForExcludingMeasures, filters, null);

            ImportSizeInfo result = null;
            // The callback fills result from inside the lambda, and the method returns whatever
            // the callback left in it.
            dataSourceLink.ExecuteWithConnection<SsasAdapterConnection>(
                cancellationToken,
                (adapterConnection) =>
                {
                    long rows;
                    try
                    {
                        // A non-null error from the count query is turned into an exception; only
                        // OverflowException is caught below.
                        DataAdapterMethodError errorCode = adapterConnection.ExecuteCountQuery(query, schema, new Dictionary<string, string>(), cancellationToken, out rows);
                        if ((object)errorCode != null)
                        {
                            throw new DataAdapterMethodException(errorCode);
                        }
                    }
                    catch (OverflowException)
                    {
                        // A count too large for a long is reported as long.MaxValue, and the
                        // isExact flag worked out above is kept.
                        result = CreateImportSizeInfo(long.MaxValue, columnsCount, hierarchiesCount, isExact);
                        return;
                    }

                    result = CreateImportSizeInfo(rows, columnsCount, hierarchiesCount, isExact);
                });

            return result;
        }

        /// <summary>
        /// Create a simple import size info object based on the rows, columns and hierarchies.
        /// </summary>
        /// <param name="rows">The number of rows.</param>
        /// <param name="columns">The number of columns.</param>
        /// <param name="hierarchies">The number of hierarchies.</param>
        /// <param name="isExact">Whether the count is exact or estimated.</param>
        /// <returns>An import size info object.</returns>
        private static ImportSizeInfo CreateImportSizeInfo(long rows, int columns, int hierarchies, bool isExact)
        {
            Logger.DebugFormat(CultureInfo.InvariantCulture, "Creating import size for: rows: {0}, columns: {1}, hierarchies: {2}, isExact: {3}", rows, columns, hierarchies, isExact);
            // The summary text depends on whether the count is only an estimate.
            var summary = HierarchyLoaderFunctions.GetImportSizeDetailedMessage(!isExact);

            return new ImportSizeInfo(new ReadOnlyCollection<LocalizedKeyValuePair>(HierarchyLoaderFunctions.CreateImportSizeTable(rows, columns, hierarchies, isExact)), summary);
        }

        /// <summary>
        /// Transforms a <see cref="AdapterDataSchema"/> tree into a <see cref="MutableHierarchyNode"/> tree.
        /// </summary>
        /// <param name="schema">The data schema.</param>
        /// <returns>The root node.</returns>
        protected override MutableHierarchyNode TransformCore(AdapterDataSchema schema)
        {
            // Only the first table of the schema is used, and its display name is both the text
            // and the value of the root node.
            DataTableSchema schemaTable = schema.DataSchema.Tables[0];
            string schemaName = schemaTable.DisplayName;

            MutableHierarchyNode root = new MutableHierarchyNode
            {
                Text = schemaName,
                IsSelectable = true,
                Value = schemaName,
                IconId = Icon.Cube,
                IsAlwaysExpanded = true,
                NodeType = NodeType.Cube.ToString()
            };
            // Turns the ValuesFormat resource into a regular expression by escaping the
            // parentheses and replacing {0} with a digit capture group. For example, a format "A
            // ({0})" becomes "A \((\d+)\)", and group 1 then captures the number.
            var regex = Strings.ReplaceOrdinal(
                Strings.ReplaceOrdinal(
                    Strings.ReplaceOrdinal(
                        Resources.ValuesFormat,
                        "(",
                        @"\("),
                    ")",
                    @"\)"),
                "{0}",
                @"(\d+)");

            // A copy of all columns is taken; each column that becomes a hierarchy level is
            // removed from it, so the second loop handles only the columns that are left.
            List<DataColumnSchema> usedColumns = new List<DataColumnSchema>(schemaTable.Columns.ToList());

            foreach (DataHierarchySchema hierarchySchema in schemaTable.Hierarchies)
            {
                // With isHierarchy true, the helper returns the dimension node itself, so
                // hierarchies sit directly under their dimension and the folder arguments have no
                // effect.
                MutableHierarchyNode node = FindOrCreateDimensionFolder(true, root, hierarchySchema.Attributes[Dimension], hierarchySchema.Attributes[DisplayFolder], hierarchySchema.Attributes[Dimension] + "." + hierarchySchema.Attributes[DisplayFolder]);
                MutableHierarchyNode newChild = new MutableHierarchyNode
                {
                    Value = hierarchySchema.Name,
                    Text = hierarchySchema.DisplayName,
                    IsSelectable = true,
                    IconId = Icon.Hierarchy,
                    NodeType = NodeType.Hierarchy.ToString(),
                    IsHierarchy = true,
                    IsFilterable = true
                };
                node.Children.Add(newChild);
                // level goes up before it is used, so the first level of each hierarchy is 1.
                int level = 0;
                foreach (DataColumnSchema col in hierarchySchema.Columns)
                {
                    level++;
                    // The icon is offset by 1 plus the level, capped at 6: level 1 gives
                    // Icon.Hierarchy + 2, and levels 6 and deeper all share Icon.Hierarchy + 7.
                    // Level nodes cannot be selected on their own.
                    MutableHierarchyNode newLevelChild = new MutableHierarchyNode
                        {
                            Value = col.Name,
                            Text = col.Caption,
                            IsSelectable = false,
                            IconId = Icon.Hierarchy + 1 + Math.Min(level, 6),
                            NodeType = NodeType.Hierarchy.ToString(),
                            HierarchyLevel = level
                        };
                    newChild.Children.Add(newLevelChild);
                    AddGrouping(newLevelChild, col);
                    // Only the first column with a matching name is removed; if Find returns null,
                    // Remove just returns false.
                    usedColumns.Remove(usedColumns.Find(colSchema => colSchema.Name == col.Name));
                }
            }

            // factNode remembers the first node built for measures that have no group; factMax
            // records the highest number found in existing "Values" group names, so the renamed
            // node below does not clash with them.
            MutableHierarchyNode factNode = null;
            int factMax = 0;
            foreach (DataColumnSchema col in usedColumns)
            {
                string entityType = col.Attributes[EntityType];

                if ("Measure".Equals(entityType, StringComparison.Ordinal))
                {
                    string measureGroup;
                    if (!col.Attributes.TryGetValue(MeasureGroup, out measureGroup) || string.IsNullOrEmpty(measureGroup))
                    {
                        // Measures with a missing or empty group share one placeholder group,
                        // which is renamed after the loop.
                        measureGroup = "*#_(none)*";
                    }
                    else if (measureGroup.Equals(Resources.Values, StringComparison.CurrentCulture))
                    {
                        // A group named exactly Resources.Values counts as number 1.
                        factMax = Math.Max(factMax, 1);
                    }
                    else
                    {
                        // Numbered variants of the values format give their captured number; names
                        // that do not match leave factMax unchanged.
                        Match m = Regex.Match(measureGroup, regex);
                        int parse;
                        if (m.Success && int.TryParse(m.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parse))
                        {
                            factMax = Math.Max(factMax, parse);
                        }
                    }

                    // The fact node's value is the raw group name, and its text is the stripped
                    // display name.
                    MutableHierarchyNode node = HierarchyLoaderFunctions.FindOrCreateNode(root, HierarchyLoaderFunctions.StripDisplayName(measureGroup), measureGroup, Icon.Fact, NodeType.Fact.ToString());
                    // Only the first placeholder node is recorded, for renaming at the end.
                    if (measureGroup.Equals("*#_(none)*", StringComparison.Ordinal) && factNode == null)
                    {
                        factNode = node;
                    }

                    MutableHierarchyNode newChild = new MutableHierarchyNode
                    {
                        Value = col.Name,
                        Text = col.DisplayName,
                        IsSelectable = true,
                        IconId = Icon.Fact,
                        NodeType = NodeType.Fact.ToString()
                    };
                    node.Children.Add(newChild);

                    // A measure is grouped by its own measure group string, which may be the
                    // placeholder.
                    AddGrouping(newChild, measureGroup);
                }
                else if ("NamedSet".Equals(entityType, StringComparison.Ordinal))
                {
                    MutableHierarchyNode node = FindOrCreateDimensionFolder(false, root, col.Attributes[Dimension], col.Attributes[DisplayFolder], col.Attributes[Dimension] + "." + col.Attributes[DisplayFolder]);

                    MutableHierarchyNode newChild = new MutableHierarchyNode
                    {
                        Value = col.Name,
                        Text = col.Caption,
                        IsSelectable = true,
                        IconId = Icon.NamedSet,
                        NodeType = NodeType.NamedSet.ToString()
                    };
                    // Named sets with no display folder go into a "Sets" folder of their dimension
                    // instead of the node found above.
                    if (string.IsNullOrEmpty(col.Attributes[DisplayFolder]))
                    {
                        node = FindOrCreateDimensionFolder(false, root, col.Attributes[Dimension], "Sets", col.Attributes[Dimension] + ".Sets");
                    }

                    node.Children.Add(newChild);
                    AddGrouping(newChild, col);
                }
                else if ("Level".Equals(entityType, StringComparison.Ordinal))
                {
                    MutableHierarchyNode node = FindOrCreateDimensionFolder(false, root, col.Attributes[Dimension], col.Attributes[DisplayFolder], col.Attributes[Dimension] + "." + col.Attributes[DisplayFolder]);

                    MutableHierarchyNode newChild = new MutableHierarchyNode
                    {
                        Value = col.Name,
                        Text = col.Caption,
                        IsSelectable = true,
                        IconId = Icon.Level,
                        IsFilterable = true,
                        NodeType = NodeType.Level.ToString()
                    };
                    node.Children.Add(newChild);
                    AddGrouping(newChild, col);
                }
                else
                {
                    // Columns with an unrecognized entity type go directly under the root as
                    // Unknown nodes, so Compare sorts them last.
                    IList<MutableHierarchyNode> list = root.Children;
                    list.Add(new MutableHierarchyNode { Value = col.Name, Text = col.Caption, IsSelectable = true, IconId = Icon.Unknown, NodeType = NodeType.Unknown.ToString() });
                }
            }

            // Renaming example: if groups "Values" and a variant numbered 3 exist, factMax is 3
            // and the placeholder becomes the format with 4. If only "Values" exists, it gets 2.
            // If neither exists, it is simply "Values".
            if (factNode != null)
            {
                string name = factMax > 0 ? string.Format(CultureInfo.CurrentCulture, Resources.ValuesFormat, factMax + 1) : Resources.Values;
                factNode.Text = name;
            }

            return root;
        }

        /// <summary>
        /// Finds or create a dimension.
        /// </summary>
        /// <param name="isHierarchy">The hierarchy.</param>
        /// <param name="root">The root node.</param>
        /// <param name="dimensionName">The dimension name.</param>
        /// <param name="folderName">The folder name.</param>
        /// <param name="folderValue">The folder value.</param>
        /// <returns>The node.</returns>
        private static MutableHierarchyNode FindOrCreateDimensionFolder(bool isHierarchy, MutableHierarchyNode root, string dimensionName, string folderName, string folderValue)
        {
            // The dimension node's value is the dimension name behind a fixed prefix that ends in
            // the group separator character U+001D, while its text is the stripped name.
            MutableHierarchyNode dim = HierarchyLoaderFunctions.FindOrCreateNode(root, HierarchyLoaderFunctions.StripDisplayName(dimensionName), HierarchyNodeValuePrefixForDimensions + dimensionName, Icon.Dimension, NodeType.Dimension.ToString());
            if (isHierarchy)
            {
                return dim;
            }

            NodeType nodeType = NodeType.Level;
            // An empty folder name sends the column to a MoreFields folder with the MoreFields
            // node type, which Compare sorts after levels and named sets.
            if (string.IsNullOrEmpty(folderName))
            {
                folderName = Resources.MoreFields;
                nodeType = NodeType.MoreFields;
            }

            // The folder's value comes from the caller (dimension plus "." plus folder), not from
            // the substituted folder name.
            return HierarchyLoaderFunctions.FindOrCreateNode(dim, HierarchyLoaderFunctions.StripDisplayName(folderName), folderValue, Icon.Folder, nodeType.ToString());
        }

        /// <summary>
        /// Add a grouping to a node based on a DataColumnSchema.
        /// </summary>
        /// <param name="theNode">The node to add the grouping to.</param>
        /// <param name="columnSchema">The column schema containing the information.</param>
        private static void AddGrouping(MutableHierarchyNode theNode, DataColumnSchema columnSchema)
        {
            string measureGroup;
            // Only a non-blank measure group attribute adds groupings; otherwise the node is left
            // ungrouped and a debug message is logged.
            if (columnSchema.Attributes.TryGetValue(MeasureGroup, out measureGroup) && !string.IsNullOrWhiteSpace(measureGroup))
            {
                AddGrouping(theNode, measureGroup);
            }
            else
            {
                Logger.DebugFormat("The element '{0}' does not belong to a measure group.", columnSchema.DisplayName);
            }
        }

        /// <summary>
        /// Add a grouping to a node given a grouping name.
        /// </summary>
        /// <param name="theNode">The node to add the grouping to.</param>
        /// <param name="measureGroupName">The measure group name containing the information.</param>
        private static void AddGrouping(MutableHierarchyNode theNode, string measureGroupName)
        {
            if (theNode != null)
            {
                // The group name is a comma-separated list. For example, "Sales, Budget" adds
                // "Sales" and "Budget" as separate trimmed entries.
                foreach (string memeberGroup in measureGroupName.Split(','))
                {
                    string trimmedValue = memeberGroup.Trim();

                    // A name is added once per node, and only a newly added name is passed on to
                    // the parent. The climb therefore stops at the first ancestor that already has
                    // it, or when Parent is null above the root.
                    if (!theNode.Groups.Contains(trimmedValue))
                    {
                        theNode.Groups.Add(trimmedValue);
                        AddGrouping(theNode.Parent, trimmedValue);
                    }
                }
            }
        }
    }
}
