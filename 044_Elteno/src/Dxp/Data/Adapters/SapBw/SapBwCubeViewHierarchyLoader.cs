/*
 * Builds the browsable column tree and the variable tree for a SAP BW cube view schema, orders
 * tree nodes, and estimates how large an import of the selected columns would be. The tree pass
 * files hierarchy levels under their hierarchies, measures under a key-figures node and the other
 * columns under a characteristics node, then prunes the characteristics subtree. Size estimation
 * multiplies metadata cardinalities when no measures are selected. Otherwise it runs a count query
 * through a SAP BW connection and retries without measures if that query fails. Every path ends in
 * CreateImportSizeInfo, where a row count of -1 marks a count error that reported more than one
 * million.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using System.Text;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
    /// <summary>
    /// Supplies the SAP BW specific tree layout, node ordering and import size estimation on top of
    /// the shared cube view loader.
    /// </summary>
    internal class SapBwCubeViewHierarchyLoader : CubeViewHierarchyLoader
    {
        /// <summary>
        /// Cell count at which an estimate is reported as over the limit; GetCells also derives its
        /// over-limit value from this number.
        /// </summary>
        private const long CellLimit = 1000000;
        /// <summary>
        /// Above this many selected measures, the count query drops all measures and the result is
        /// marked inexact.
        /// </summary>
        private const int MaxMeasuresForCount = 200;

        /// <summary>
        /// Orders nodes by node type, then by hierarchy level, then by ordinal text. For example,
        /// two level nodes of the same type at levels 1 and 2 sort by level, whatever their text.
        /// </summary>
        public override int Compare(MutableHierarchyNode tx, MutableHierarchyNode ty)
        {
            // Both NodeType strings must be names of HierarchyNodeType, since Enum.Parse throws
            // otherwise; the comparison follows the enum's numeric order.
            var comparisonResult = ((HierarchyNodeType)Enum.Parse(typeof(HierarchyNodeType), tx.NodeType)).CompareTo((HierarchyNodeType)Enum.Parse(typeof(HierarchyNodeType), ty.NodeType));
            if (comparisonResult == 0)
            {
                // Only consulted when the types tie, so level order applies within one node type.
                comparisonResult = tx.HierarchyLevel.CompareTo(ty.HierarchyLevel);
            }
            if (comparisonResult == 0)
            {
                // Ordinal comparison keeps the order independent of the current culture.
                comparisonResult = string.Compare(tx.Text, ty.Text, StringComparison.Ordinal);
            }
            return comparisonResult;
        }

        /// <summary>
        /// Picks one of four routes: empty selection, measures only, no measures (cardinality
        /// product) or mixed (count query with fallback). Every route returns through
        /// CreateImportSizeInfo.
        /// </summary>
        protected override ImportSizeInfo GetImportSizeInfoCore(IDataSourceLinkExecutionContext dataSourceLink, AdapterDataSchema schema, ICollection<string> selectedColumns, IDictionary<string, SqlExpression> filters, IDictionary<string, SqlParameterValue> namedParameters, CancellationToken cancellationToken)
        {
            // An empty selection returns zero rows, marked exact, and issues no query.
            if (!selectedColumns.Any())
            {
                return CreateImportSizeInfo(0, 0, 0, true);
            }
            // The non-measure columns also act as the fallback column set if the count query with
            // measures fails.
            var columnsWithoutMeasures = HierarchyLoaderFunctions.SelectColumnsExceptMeasures(schema, selectedColumns);
            int numberOfHierarchies = HierarchyLoaderFunctions.SelectHierarchies(schema, selectedColumns).Count;
            // Selected hierarchy entries are not counted as columns, so the reported column count
            // covers levels, attributes and measures only.
            int numberOfColumns = selectedColumns.Count - numberOfHierarchies;

            // If only measures are selected, the result is a single aggregated row, reported as
            // exact.
            if (columnsWithoutMeasures.Count == 0)
            {
                return CreateImportSizeInfo(1, numberOfColumns, numberOfHierarchies, true);
            }
            // At least one non-measure column is present here, so this is the number of selected
            // measures.
            int numberOfMeasures = selectedColumns.Count - columnsWithoutMeasures.Count;

            ICollection<string> columnsToUseForCount;
            // With no measures, the size comes from metadata cardinalities and no query runs
            // against the server.
            if (numberOfMeasures == 0)
            {
                //Fast path, possible to calculate the import size.
                var isExact = true;

                // The lookup below resolves each selected name to level or hierarchy metadata.
                var metadata = (SapBwMetadata)schema.AdapterSchemaInfo;
                // Maps each hierarchy to the deepest selected level, or to null when the hierarchy
                // itself is selected; a null entry means the hierarchy cardinality is used.
                var hierarchyToLevels = new Dictionary<MdolapHierarchyMetadata, MdolapLevelMetadata>();

                foreach (var column in selectedColumns)
                {
                    var item = metadata.LookUp(column);
                    // Names that do not resolve are skipped and do not make the estimate inexact.
                    if (item == null)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat(CultureInfo.InvariantCulture, "Estimating import size: The column {0} does not exist. Probably the measure node.", column);
                        }
                        continue;
                    }

                    // For each hierarchy, only its deepest selected level is kept. Selecting
                    // levels 2 and 3 of one hierarchy keeps level 3, because that level's
                    // cardinality already covers the combinations.
                    if (item is MdolapLevelMetadata levelMetadata)
                    {
                        // A level without hierarchy metadata as its parent adds nothing to the
                        // estimate.
                        if (!(levelMetadata.ParentHierarchy is MdolapHierarchyMetadata hierarchy))
                        {
                            continue;
                        }
                        if (hierarchyToLevels.TryGetValue(hierarchy, out var existingLevel))
                        {
                            // A null entry means the whole hierarchy was selected. It becomes
                            // int.MaxValue, so no level can replace it.
                            var previousLevelNumber = existingLevel?.LevelNumber ?? int.MaxValue;
                            if (previousLevelNumber >= levelMetadata.LevelNumber)
                            {
                                continue;
                            }
                        }
                        // Reached for a hierarchy's first level, or when this level lies deeper
                        // than the one already stored.
                        hierarchyToLevels[hierarchy] = levelMetadata;
                    }
                    else if (item is MdolapHierarchyMetadata hierarchyMetadata)
                    {
                        //When selecting the hierarchy itself, an empty filter value will be added. Something we don't really care about here.
                        hierarchyToLevels[hierarchyMetadata] = null;
                    }
                    else
                    {
                        // Any other metadata kind makes the estimate inexact, and an inexact
                        // estimate on this path ends in the exception below.
                        isExact = false;
                        if (Logger.IsWarnEnabled)
                        {
                            Logger.WarnFormat(CultureInfo.InvariantCulture, "Estimating import size: The column {0} was not a level or an hierarchy", column);
                        }
                    }
                }

                // Rows are the product of each hierarchy's cardinality. Two hierarchies with
                // cardinalities 12 and 50 give 600 rows.
                long estimatedRows = 1;
                foreach (var levelHierarchyPair in hierarchyToLevels)
                {
                    var levelMetadata = levelHierarchyPair.Value;
                    // A null level, or a missing or non-positive LEVEL_CARDINALITY, yields -1 here
                    // and triggers the hierarchy cardinality lookup.
                    var rows = levelMetadata?.ExtendedProperties.GetLongIntegerValue("LEVEL_CARDINALITY", -1) ?? -1;
                    if (rows <= 0)
                    {
                        // Falls back to the hierarchy's total cardinality when the level's own
                        // value is unusable.
                        rows = levelHierarchyPair.Key.ExtendedProperties.GetLongIntegerValue("HIERARCHY_CARDINALITY", -1);
                        if (rows <= 0)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat(CultureInfo.InvariantCulture, "Estimating import size: The cardinality for '{0}' ({1}) does not exist.", levelMetadata?.UniqueIdentifier ?? string.Empty, levelHierarchyPair.Key.UniqueIdentifier);
                            }
                            // One unknown cardinality makes the whole product meaningless, so the
                            // loop stops at once.
                            isExact = false;
                            break;
                        }
                    }
                    // Cardinalities here are at least 1, so each factor can only keep or raise the
                    // estimate.
                    estimatedRows *= rows;
                }

                // The fast path returns only a fully known product, reported as exact.
                if (isExact)
                {
                    return CreateImportSizeInfo(estimatedRows, numberOfColumns, numberOfHierarchies, false);
                }

                // Any inexact result on the fast path becomes an error rather than a guess.
                throw new DataAdapterException(Resources.CardinalitiesMissingForImportEstimation);
            }
            // Measures are present from here on, so a server count query is needed.
            bool tooManyMeasuresForCount = numberOfMeasures > MaxMeasuresForCount;
            if (tooManyMeasuresForCount)
            {
                Logger.Debug("Too many measures to include in count query");
            }
            
            //This is kind of pointless when measures are excluded. However, there may be useful metadata to add later.
            columnsToUseForCount = tooManyMeasuresForCount ? columnsWithoutMeasures : new HashSet<string>(selectedColumns);
            // The exact flag is the inverse of tooManyMeasuresForCount, because dropping measures
            // can change the row count.
            try
            {
                return CreateImportSizeInfo(RowCountWithMeasures(dataSourceLink, schema, columnsToUseForCount, filters, namedParameters, cancellationToken), numberOfColumns, numberOfHierarchies, !tooManyMeasuresForCount);
            }
            catch (DataAdapterMethodException)
            {
                // On this path some measures are always selected, so a failed count query is
                // retried once with the non-measure columns.
                if (selectedColumns.Count > columnsWithoutMeasures.Count)
                {
                    Logger.Debug("Count query with measures resulted in error, trying without measures.");
                    // The retry result is marked inexact because measures, which can affect which
                    // rows exist, were left out.
                    return CreateImportSizeInfo(RowCountWithMeasures(dataSourceLink, schema, columnsWithoutMeasures, filters, namedParameters, cancellationToken), numberOfColumns, numberOfHierarchies, false);
                }
                else
                {
                    // Reached only when no measures were selected; the original exception
                    // propagates unchanged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs one count query on the given connection and returns its count, or -1 when the error
        /// reports more than one million, or long.MaxValue when the count overflows.
        /// </summary>
        private static long ExecuteCountQuery(SqlQuery query, AdapterDataSchema schema, SapBwAdapterConnection adapterConnection, CancellationToken token)
        {
            try
            {
                // The detailed error text, rather than an exception, tells whether the count could
                // not be completed.
                var error = adapterConnection.ExecuteCountQuery(query, schema, new Dictionary<string, string>(), token, out var count);
                if (error != null)
                {
                    // IndexOf must exceed 0, so a message that begins with this phrase is treated
                    // as an ordinary error.
                    if (error.GetDetailedError().IndexOf("more than 1 million", StringComparison.Ordinal) > 0)
                    {
                        // -1 is the over-limit value that CreateImportSizeInfo and GetCells check
                        // for.
                        return -1;
                    }
                    // Callers catch this exception type to fall back to a count without measures.
                    throw new DataAdapterMethodException(error);
                }
                return count;
            }
            catch (OverflowException)
            {
                // A count too large for the target type is reported as the largest possible count
                // instead of failing.
                return long.MaxValue;
            }
        }

        /// <summary>
        /// Builds the column tree: a cube root holding a characteristics node and a key-figures
        /// node, with hierarchies and remaining columns distributed below them.
        /// </summary>
        protected override MutableHierarchyNode TransformCore(AdapterDataSchema schema)
        {
            //Only one table in the cube view.
            var table = schema.DataSchema.Tables[0];
            // The table name serves as both the text and the value of the root node.
            var tableName = table.Name;
            var rootNode = new MutableHierarchyNode
            {
                Text = tableName,
                IsSelectable = true,
                Value = tableName,
                IconId = Icon.Folder,
                IsAlwaysExpanded = true,
                NodeType = HierarchyNodeType.Cube.ToString(),
            };

            // Works on a copy of the table's columns, so removing hierarchy levels below leaves
            // the schema untouched.
            var columns = new List<DataColumnSchema>(table.Columns.ToList());
            // The fixed values of the two group nodes identify them apart from column names.
            var dimensionNode = HierarchyLoaderFunctions.FindOrCreateNode(rootNode, Resources.CubeViewHierarchyCharacteristics,
                 "EltenoHN__Characteristics", Icon.Dimension,
                 HierarchyNodeType.Dimension.ToString());
            dimensionNode.IsAlwaysExpanded = true;

            var factNode = HierarchyLoaderFunctions.FindOrCreateNode(rootNode, Resources.CubeViewHierarchyKeyFigures,
                "EltenoHN__KeyFigures", Icon.Fact,
                HierarchyNodeType.Fact.ToString());
            factNode.IsAlwaysExpanded = true;

            // Hierarchies are placed first so their level columns can be removed before the
            // remaining columns are placed.
            foreach (var hierarchy in table.Hierarchies)
            {
                var parentNode = dimensionNode;
                if (hierarchy.Attributes.TryGetValue(DisplayFolder, out var displayFolder) && !string.IsNullOrWhiteSpace(displayFolder))
                {
                    //A display folder were specified. Create a "tree" of folders and columns.
                    var folderNames = displayFolder.Split('\u00AD');
                    for (int i = 0; i < folderNames.Length; i++)
                    {
                        var folderName = folderNames[i];
                        // Only the last segment gets the dimension icon; outer segments get the
                        // folder icon.
                        var icon = i < folderNames.Length - 1 ? Icon.Folder :  Icon.Dimension;
                        parentNode = HierarchyLoaderFunctions.FindOrCreateNode(parentNode, folderName, folderName, icon, HierarchyNodeType.Dimension.ToString());
                    }
                }

                // The value of the hierarchy node will be the key. The name will be the name.
                var hierarchyNode = new MutableHierarchyNode
                {
                    Value = hierarchy.Name,
                    Text = hierarchy.DisplayName,
                    IsSelectable = true,
                    IsFilterable = true,
                    IconId = Icon.Hierarchy,
                    NodeType = HierarchyNodeType.Hierarchy.ToString(),
                    IsHierarchy = true
                };

                // The hierarchy node goes under the innermost display folder, or directly under
                // the characteristics node when it has no display folder.
                parentNode.Children.Add(hierarchyNode);
                // Incremented before use, so the first level gets 1 both as HierarchyLevel and as
                // the icon offset.
                var zeroBasedIndex = 0;
                foreach (var col in hierarchy.Columns)
                {
                    // Clamping method deliberately not used due to constants are value dependant.
                    zeroBasedIndex++;
                    // Icons step from HierarchyMember + 1 to HierarchyMember + 6. Levels 7 and
                    // deeper all reuse the sixth icon.
                    var levelNode = new MutableHierarchyNode
                    {
                        Value = col.Name,
                        Text = col.Caption,
                        IsSelectable = false,
                        IconId = Icon.HierarchyMember + Math.Min(zeroBasedIndex, 6),
                        NodeType = HierarchyNodeType.Hierarchy.ToString(),
                        HierarchyLevel = zeroBasedIndex
                    };

                    hierarchyNode.Children.Add(levelNode);

                    // Removes the level column so it does not also appear as a standalone column
                    // below. A name with no match is removed as null, which changes nothing.
                    columns.Remove(columns.Find(colSchema => colSchema.Name == col.Name));
                }
            }

            // Only columns not taken by a hierarchy remain in this list.
            foreach (var col in columns)
            {
                var parentNode = dimensionNode;
                var entityType = col.Attributes[EntityType];
                var isFilterable = false;
                Icon iconId;
                HierarchyNodeType nodeType;
                // Entity types are compared ordinally and exactly. Measures go under the
                // key-figures node; all other types start under the characteristics node.
                if ("Measure".Equals(entityType, StringComparison.Ordinal))
                {
                    parentNode = factNode;
                    iconId = Icon.Fact;
                    nodeType = HierarchyNodeType.Fact;
                }
                else if ("Level".Equals(entityType, StringComparison.Ordinal))
                {
                    // Uses the same soft-hyphen folder nesting as for hierarchies, but only for
                    // level columns.
                    if (col.Attributes.TryGetValue(DisplayFolder, out var displayFolder) && !string.IsNullOrWhiteSpace(displayFolder))
                    {
                        //A display folder were specified. Create a "tree" of folders and columns.
                        var folderNames = displayFolder.Split('\u00AD');
                        for (int i = 0; i < folderNames.Length; i++)
                        {
                            var folderName = folderNames[i];
                            var icon = i < folderNames.Length - 1 ? Icon.Folder : Icon.Dimension;
                            parentNode = HierarchyLoaderFunctions.FindOrCreateNode(parentNode, folderName, folderName, icon, HierarchyNodeType.Dimension.ToString());
                        }
                    }
                    iconId = Icon.Level;
                    nodeType = HierarchyNodeType.Hierarchy;
                    // Among standalone columns, only level columns can be filtered.
                    isFilterable = true;
                }
                else if ("NamedSet".Equals(entityType, StringComparison.Ordinal))
                {
                    iconId = Icon.NamedSet;
                    nodeType = HierarchyNodeType.NamedSet;
                }
                else
                {
                    iconId = Icon.Unknown;
                    nodeType = HierarchyNodeType.Unknown;
                }

                // Named sets and unknown entity types land directly under the characteristics
                // node.
                var children = parentNode.Children;
                var columnNode = new MutableHierarchyNode
                {
                    Value = col.Name,
                    Text = col.DisplayName,
                    IsSelectable = true,
                    IsFilterable = isFilterable,
                    IconId = iconId,
                    NodeType = nodeType.ToString()
                };

                children.Add(columnNode);
            }

            //A second pass to get rid of all uneeded character nodes.
            Prune(dimensionNode);

            // Prune may replace nodes under the characteristics node, but the root and its two
            // group nodes are returned as built.
            return rootNode;
        }

        /// <summary>
        /// Builds a flat list of cube variables under a variables root. Variables with a mandatory
        /// or mandatory-nullable entry type get the required icon.
        /// </summary>
        protected override MutableHierarchyNode TransformToParametersCore(AdapterDataSchema schema)
        {

            var rootNode = new MutableHierarchyNode
            {
                Text = Resources.VariablesHierarchyNode,
                Value = "Variables",
                IconId = Icon.Folder
            };

            var metadata = (SapBwMetadata)schema.AdapterSchemaInfo;

            foreach (var cubeVariable in metadata.Variables.Values)
            {
                var hasMandatoryEntryType = cubeVariable.VariableEntryType == VariableEntryType.Mandatory || cubeVariable.VariableEntryType == VariableEntryType.MandatoryNullable;
                var variableNode = new MutableHierarchyNode
                {
                    Value = cubeVariable.UniqueIdentifier,
                    Text = cubeVariable.Caption,
                    IconId = hasMandatoryEntryType ? Icon.RequiredParameter : Icon.Parameter,
                    NodeType = HierarchyNodeType.BexVariable.ToString()
                };

                rootNode.Children.Add(variableNode);

            }

            // Null signals that the cube has no variables, so no empty parameter tree is produced.
            return rootNode.Children.Any() ? rootNode : null;
        }

        /// <summary>
        /// Prunes the hierarchy made by the Cube adapter. It removes subfolders that have only one child.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static MutableHierarchyNode Prune(MutableHierarchyNode node)
        {
            // First, test if we need to be pruned ourselves:
            switch (node.Children.Count)
            {
                // A leaf is returned unchanged.
                case 0:
                    return node;
                case 1:
                    // A Level node with a single child of identical text collapses into that
                    // child. The parent then puts the child in the Level node's place.
                    var child = node.Children[0];
                    // Rule applies if current node is Level node, and if child node has the same name as the current node.
                    if (HierarchyNodeType.Level.ToString().Equals(node.NodeType, StringComparison.Ordinal) &&
                        node.Text.Equals(child.Text, StringComparison.Ordinal))
                    {
                        return child;
                    }
                    break;
            }

            // We need a list of substituted children.
            var substitutions = new List<KeyValuePair<int, MutableHierarchyNode>>();
            // Index of the current child, so each replacement can be put back at the same
            // position.
            int i = 0;
            // Iterate through children:
            foreach (var c in node.Children)
            {
                // Recursion goes depth first. Getting back a different instance means the child
                // collapsed into its own child.
                MutableHierarchyNode pr = Prune(c);
                if (!ReferenceEquals(pr, c))
                {
                    substitutions.Add(new KeyValuePair<int, MutableHierarchyNode>(i, pr));
                }
                ++i;
            }

            // Replacements are applied after enumeration so that Children is never changed while
            // it is being enumerated.
            foreach (KeyValuePair<int, MutableHierarchyNode> substitution in substitutions)
            {
                // Remove-then-insert at the same index keeps the order of siblings.
                i = substitution.Key;
                // This is a Replace operation: remove original child, and insert new value.
                node.Children.RemoveAt(i);
                node.Children.Insert(i, substitution.Value);
            }

            return node;
        }

        /// <summary>
        /// Returns the hierarchy's identifier followed by its levels' identifiers, in level order.
        /// </summary>
        private static ICollection<string> GetHierarchyColumns(HierarchyDefinition hierarchy)
        {
            var hierarchyColumns = new List<string> { hierarchy.UniqueIdentifier };
            hierarchyColumns.AddRange(hierarchy.Levels.Select(hierarchyLevel => hierarchyLevel.UniqueIdentifier));
            return hierarchyColumns;
        }

        /// <summary>
        /// Shared by all loader instances; CreateImportSizeInfo logs on every call without an
        /// enabled check.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SapBwCubeViewHierarchyLoader));

        /// <summary>
        /// Turns a row count into the displayed size table and message. A rows value of -1 selects
        /// the over-limit table.
        /// </summary>
        private static ImportSizeInfo CreateImportSizeInfo(long rows, int columns, int hierarchies, bool isExact)
        {
            Logger.DebugFormat(CultureInfo.InvariantCulture, "Creating import size for: rows: {0}, columns: {1}, isExact: {2}", rows, columns, isExact);
            IReadOnlyCollection<LocalizedKeyValuePair> importSizeTable;
            // Computed before the branch, so the over-limit case also gets a cell count above
            // CellLimit.
            long cells = GetCells(rows, columns);
            // -1 comes from ExecuteCountQuery when the server reported more than one million.
            if (rows == -1)
            {
                importSizeTable = CreateMoreThanLimitTable(rows, columns, hierarchies, isExact);
            }
            else
            {
                importSizeTable = new System.Collections.ObjectModel.ReadOnlyCollection<LocalizedKeyValuePair>(HierarchyLoaderFunctions.CreateImportSizeTable(rows, columns, hierarchies, cells, isExact));
            }
            var detailedMessage = new StringBuilder();

            // Only inexact results get an explanation; the maximum-size message always follows.
            if (!isExact)
            {
                // At or above CellLimit cells the over-estimate text is used, and that includes
                // every -1 result.
                var importSizeDetailedMessage = cells >= CellLimit ?
                    Resources.ImportSize_EstimateOver :
                    HierarchyLoaderFunctions.GetImportSizeDetailedMessage(true);
                detailedMessage.Append(importSizeDetailedMessage);
                detailedMessage.AppendLine().AppendLine();
            }
            detailedMessage.Append(Resources.ImportSize_MaxMessage);

            return new ImportSizeInfo(importSizeTable, detailedMessage.ToString());
        }

        /// <summary>
        /// Builds the size table for an over-limit count and adds a cells row showing a lower
        /// estimate derived from CellLimit.
        /// </summary>
        private static IReadOnlyCollection<LocalizedKeyValuePair> CreateMoreThanLimitTable(long rows, int columns, int hierarchies, bool isExact)
        {
            Logger.DebugFormat(CultureInfo.InvariantCulture, "Creating import size for: rows: {0}, columns: {1}, hierarchies: {2}, isExact: {3}", rows, columns, hierarchies, isExact);
            var table = HierarchyLoaderFunctions.CreateImportSizeTable(rows, columns, hierarchies, isExact);
            // The cells row is added separately, because the table itself is built without a cell
            // count.
            table.Add(new LocalizedKeyValuePair(Resources.ImportSize_CellsHeader, HierarchyLoaderFunctions.GetLowerEstimation(CellLimit)));
            return new System.Collections.ObjectModel.ReadOnlyCollection<LocalizedKeyValuePair>(table);
        }

        /// <summary>
        /// Multiplies rows by columns. For example, 1,000 rows and 5 columns give 5,000 cells.
        /// </summary>
        private static long GetCells(long rows, int columns)
        {
            // CellLimit + 1 guarantees that an over-limit count is treated as above the limit
            // wherever cells are compared.
            if (rows == -1)
            {
                return CellLimit + 1;
            }
            try
            {
                return rows * columns;
            }
            catch (OverflowException)
            {
                // A product that throws on overflow is reported as the largest possible cell
                // count.
                return long.MaxValue;
            }
            
        }

        /// <summary>
        /// Returns a partitioned collection of selected columns.
        /// </summary>
        /// <remarks>
        /// Removes any colums from <paramref name="selectedColumns"/> that is part of a hierarchy.
        /// If a sub-set of a hierarchy has not been selected, all selected items are still returned
        /// even if not the whole hierarchy has been selected.
        /// </remarks>
        /// <param name="schema">Schema hierarchies.</param>
        /// <param name="selectedColumns">Columns to partition into hierarchies.</param>
        /// <returns>An enumeration of partitioned hierarchy collections.</returns>
        private static IEnumerable<ICollection<string>> GroupByHierarchies(AdapterDataSchema schema, ICollection<string> selectedColumns)
        {
            // Collections are compared by reference, and GetHierarchyColumns builds a new list on
            // each call, so every selected hierarchy entry adds its own group.
            var groupedHierarchies = new HashSet<ICollection<string>>();
            foreach (var column in selectedColumns)
            {
                // Only columns that resolve to a hierarchy definition start a group; other columns
                // stay as they are.
                if (((MdolapMetadata)schema.AdapterSchemaInfo).LookUp(column) is HierarchyDefinition hierarchy)
                {
                    ICollection<string> uniqueIdentifiers = GetHierarchyColumns(hierarchy);
                    groupedHierarchies.Add(uniqueIdentifiers);
                }
            }

            // If any part of a hierarchy is utilized for selection/filtering, use it only for grouping.
            foreach (var hierarchyColumns in groupedHierarchies)
            {
                foreach (var hierarchyColumn in hierarchyColumns)
                {
                    // This changes the caller's collection, so the caller must not need
                    // selectedColumns intact afterwards.
                    selectedColumns.Remove(hierarchyColumn);
                }
            }

            //Remaining selection non-hierarchy columns
            foreach (var column in selectedColumns)
            {
                groupedHierarchies.Add(new List<string> { column });
            }
            // Each group is a complete hierarchy (identifier plus levels) or one remaining
            // standalone column.
            return groupedHierarchies;
        }

        /// <summary>
        /// Runs a single count query over all given columns on one SAP BW connection.
        /// </summary>
        private static long RowCountWithMeasures(IDataSourceLinkExecutionContext dataSourceLink, AdapterDataSchema schema, ICollection<string> selectedColumns, IDictionary<string, SqlExpression> filters, IDictionary<string, SqlParameterValue> parameters, CancellationToken cancellationToken)
        {
            var query = HierarchyLoaderFunctions.CreateCountQuery(schema, selectedColumns, filters, parameters);
            long count = 0;
            // The count is passed out of the callback through the captured local.
            dataSourceLink.ExecuteWithConnection<SapBwAdapterConnection>(cancellationToken, adapterConnection => 
            {
                count = ExecuteCountQuery(query, schema,adapterConnection, cancellationToken);
            });
            return count;
        }

        /// <summary>
        /// Counts each hierarchy group and standalone column separately, then multiplies the
        /// counts. Raw counts 3 and 4 become 4 × 5 = 20.
        /// </summary>
        private static long RowCountNoMeasures(IDataSourceLinkExecutionContext dataSourceLink, AdapterDataSchema schema, ICollection<string> selectedColumns, IDictionary<string, SqlExpression> filters, IDictionary<string, SqlParameterValue> parameters, CancellationToken cancellationToken)
        {
            long result = 0;
            dataSourceLink.ExecuteWithConnection<SapBwAdapterConnection>(cancellationToken, adapterConnection =>
            {
                // GroupByHierarchies removes hierarchy columns from selectedColumns during this
                // loop.
                foreach (var groupedHierarchies in GroupByHierarchies(schema, selectedColumns))
                {
                    var query = HierarchyLoaderFunctions.CreateCountQuery(schema, groupedHierarchies, filters, parameters);
                    long currentcount = ExecuteCountQuery(query, schema, adapterConnection, cancellationToken);
                    // The increment keeps a zero count from zeroing the whole product. A -1
                    // over-limit count becomes 0.
                    currentcount++;   //A SUM might return 0

                    // A zero product means nothing has been multiplied yet, so the current count
                    // is taken as is instead of multiplied.
                    if (result == 0)
                    {
                        result = currentcount;
                    }
                    else
                    {
                        result *= currentcount;
                    }
                }

            });
            return result;
        }
    }
}
