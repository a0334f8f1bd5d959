/*
 * Builds a selectable node tree from an Essbase cube schema and estimates import size by running
 * count queries. TransformCore reads the first schema table. It puts each hierarchy under a
 * display-folder node, with one child per level, then adds the remaining columns by entity type,
 * nesting measures under folders taken from their bracketed full name. A last pass turns fact
 * nodes that have children into folders. GetImportSizeInfoCore splits the selection into measures
 * and other columns and counts rows through RowCount on a borrowed connection; if a count that
 * includes measures fails, it retries once without them. Compare orders nodes by type, then level,
 * then text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
    using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
    using System.Globalization;
    using System.Linq.Expressions;

    internal class EssbaseCubeViewHierarchyLoader : CubeViewHierarchyLoader
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EssbaseCubeViewHierarchyLoader));

        /// <summary>
        /// When more measures than this are selected, the count query is run with an empty measure
        /// list and the size is reported as not exact; 201 selected measures trigger this, 200 do
        /// not.
        /// </summary>
        private const int MaxMeasuresForCount = 200;
        /// <summary>
        /// The numeric values define the ordering used by Compare, so Cube nodes sort first and
        /// Unknown last. Nodes store the name as a string through ToString, and Compare parses it
        /// back.
        /// </summary>
        private enum NodeType
        {
            Cube = 0,
            FactParent = 1,
            Fact = 2,
            Dimension = 3,
            Hierarchy = 4,
            Level = 5,
            NamedSet = 6,
            Unknown = 7
        }
        /// <summary>
        /// Attribute read in FindOrCreatePath; its value is split on "].[" to build the folder path
        /// of a measure.
        /// </summary>
        private const string FullName = @"FULLNAME";

        public override int Compare(MutableHierarchyNode tx, MutableHierarchyNode ty)
        {
            // Enum.Parse throws if a node's NodeType string is not one of the enum names, so every
            // compared node must have been given its type through NodeType.ToString().
            NodeType nodeTypeX = (NodeType)Enum.Parse(typeof(NodeType), tx.NodeType);
            NodeType nodeTypeY = (NodeType)Enum.Parse(typeof(NodeType), ty.NodeType);

            // Ties fall through to hierarchy level and then to ordinal text, so two Fact nodes at
            // level 0 named "Amount" and "amount" sort uppercase first.
            int result = nodeTypeX.CompareTo(nodeTypeY);
            if (result == 0)
            {
                result = tx.HierarchyLevel.CompareTo(ty.HierarchyLevel);
            }
            if (result == 0)
            {
                result = string.Compare(tx.Text, ty.Text, StringComparison.Ordinal);
            }
            return result;
        }

        protected override ImportSizeInfo GetImportSizeInfoCore( IDataSourceLinkExecutionContext dataSourceLink,
                                                                        AdapterDataSchema schema,
                                                                        ICollection<string> selectedColumns,
                                                                        IDictionary<string, SqlExpression> filters,
                                                                        IDictionary<string, SqlParameterValue> namedParameters,
                                                                        CancellationToken cancellationToken)
        {
            // No selected columns, no trees
            if (!selectedColumns.Any())
            {
                // Reports zero rows, columns and hierarchies as an exact size with measures not
                // excluded.
                return CreateImportSizeInfo(0, 0, 0, true, false);
            }

            // Get measures and levels that are part of the selection
            ICollection<string> measures = HierarchyLoaderFunctions.SelectMeasures(schema, selectedColumns);
            ICollection<string> columns = HierarchyLoaderFunctions.SelectColumnsExceptMeasures(schema, selectedColumns);

            int hierarchies = HierarchyLoaderFunctions.SelectHierarchies(schema, selectedColumns).Count;
            // Every selected column that is not a hierarchy is counted here, measures included;
            // for example, 5 selected columns with 2 hierarchies give 3.
            int dimensions = selectedColumns.Count - hierarchies;

            // Add String "column" count of 1, no tree could be built
            if (columns.Count == 0)
            {
                // No count query runs in this case, so the result is exact and no connection is
                // opened.
                return CreateImportSizeInfo(1, dimensions, 0, true, false);
            }

            bool excludeMeasures = measures.Count > MaxMeasuresForCount;

            if (excludeMeasures != false) Logger.Debug("Too many measures to include in count query");

            // The full measure list is kept for IsExact, while countedMeasures decides what the
            // query actually counts.
            ICollection<string> countedMeasures = excludeMeasures ? new List<string>() : measures;

            try
            {
                // With filters and measures both present, the count is a product of separate
                // queries in FilteredRowCount, so it is flagged as inexact.
                bool isExact = IsExact(filters, excludeMeasures, measures.Count);
                return CreateImportSizeInfo(RowCount( dataSourceLink, schema, countedMeasures,
                                                     columns, filters, cancellationToken),
                                            dimensions, hierarchies, isExact, excludeMeasures);
            }
            catch (DataAdapterMethodException)
            {
                // Failed count query, this may be caused by too many measures, measures result in additional joins
                // Try one more time before excluding selection data source
                if (countedMeasures.Count > 0)
                {
                    Logger.Debug("Count query with measures resulted in error, trying without measures.");
                    // The retry reports isExact false and excludedMeasures true, so the tooltip
                    // describes a count made without measures.
                    return CreateImportSizeInfo(RowCount(dataSourceLink, schema, new List<string>(), columns, filters, cancellationToken), dimensions, hierarchies, false, true);
                }
                // A failure that happened without any measures in the query is passed on to the
                // caller unchanged.
                throw;
            }
        }

        protected override MutableHierarchyNode TransformCore(AdapterDataSchema schema)
        {
            // Only the first table of the schema is turned into a tree; its display name is both
            // the text and the value of the root.
            DataTableSchema cubeSchema = schema.DataSchema.Tables[0];
            string cubeName = cubeSchema.DisplayName;

            MutableHierarchyNode rootNodeForCube = new MutableHierarchyNode
            {
                Text = cubeName,
                IsSelectable= true,
                Value = cubeName, IconId = Icon.Cube, IsAlwaysExpanded = true,
                NodeType = NodeType.Cube.ToString()
            };
            

            // A copy is made so that hierarchy level columns can be removed as they are placed;
            // whatever is left becomes a flat or measure node below.
            List<DataColumnSchema> availableColumns = new List<DataColumnSchema>(cubeSchema.Columns.ToList());

            foreach (DataHierarchySchema hierarchy in cubeSchema.Hierarchies)
            {
                // Hierarchies with the same DisplayFolder attribute value share one folder node
                // under the cube root, which is found or created by that value.
                MutableHierarchyNode node = HierarchyLoaderFunctions.FindOrCreateNode(rootNodeForCube, hierarchy.Attributes[DisplayFolder],
                                                                            hierarchy.Attributes[DisplayFolder],
                                                                            Icon.Folder, NodeType.Level.ToString());

               
                MutableHierarchyNode hierarchyParent = new MutableHierarchyNode
                {
                    Value = hierarchy.Name,
                    Text = hierarchy.DisplayName,
                    IsSelectable = true,
                    IsFilterable = true,
                    IconId = Icon.Hierarchy,
                    NodeType = NodeType.Hierarchy.ToString(),
                    IsHierarchy = true
                };
                node.Children.Add(hierarchyParent);

                int hierarchyLevel = 0;
                foreach (DataColumnSchema col in hierarchy.Columns)
                {
                    // Levels are numbered from 1, and the icon offset is capped at 6; a level 8
                    // column gets Icon.HierarchyMember + 6.
                    hierarchyLevel++;
                    MutableHierarchyNode concreteNode = new MutableHierarchyNode
                    {
                        Value = col.Name,
                        Text = col.Caption,
                        IsSelectable = false,
                        IconId = Icon.HierarchyMember + Math.Min(hierarchyLevel, 6),
                        NodeType = NodeType.Hierarchy.ToString(),
                        HierarchyLevel = hierarchyLevel
                    };
                    hierarchyParent.Children.Add(concreteNode);
                    // If no column has that name, Find returns null and Remove leaves the list
                    // unchanged.
                    availableColumns.Remove(availableColumns.Find(colSchema => (colSchema.Name == col.Name)));
                }
            }

            foreach (DataColumnSchema col in availableColumns)
            {
                Icon iconId;
                NodeType nType;
                MutableHierarchyNode parentNode = rootNodeForCube;
                string entityType = col.Attributes[EntityType];
                bool isFilterable = false;
                string value = col.Name;

                // Entity types are matched ordinally and case-sensitively; any other value falls
                // to the Unknown branch.
                if ("Measure".Equals(entityType, StringComparison.Ordinal))
                {
                    // Create a path and investigate the full name attribute to group measures in a tree
                    parentNode = FindOrCreatePath(parentNode, col, NodeType.Fact);
                    iconId = Icon.Fact;
                    nType = NodeType.Fact;
                }
                else if ("Level".Equals(entityType, StringComparison.Ordinal))
                {
                    iconId = Icon.Level;
                    // Level columns that belong to no hierarchy are typed as Hierarchy and, unlike
                    // measures and named sets, are filterable.
                    nType = NodeType.Hierarchy;
                    isFilterable = true;
                }
                else if ("NamedSet".Equals(entityType, StringComparison.Ordinal))
                {
                    iconId = Icon.NamedSet;
                    nType = NodeType.NamedSet;
                }
                else
                {
                    iconId = Icon.Unknown;
                    nType = NodeType.Unknown;
                }

                IList<MutableHierarchyNode> children = parentNode.Children;
                children.Add(new MutableHierarchyNode
                {
                    Value = value,
                    Text = col.DisplayName,
                    IsSelectable = true,
                    IsFilterable = isFilterable,
                    IconId = iconId, 
                    NodeType = nType.ToString()
                });
            }
            // Runs after every node is in place so it can see which fact nodes ended up with
            // children.
            FixDuplicateNodeValues(rootNodeForCube);
            return rootNodeForCube;
        }

        private static void FixDuplicateNodeValues(MutableHierarchyNode startNode)
        {
            foreach (MutableHierarchyNode child in startNode.Children)
            {
                // A Fact-icon node with children is both a measure and a parent. A FactParent copy
                // holding its value is inserted as the first child, and the original becomes a
                // folder with a "LEVEL_" prefix, so the measure value appears on one node only.
                // For example, "[Sales]" becomes folder "LEVEL_[Sales]" with a first child
                // "[Sales]".
                if (child.IconId.Equals(Icon.Fact) && child.Children.Count > 0)
                {
                    IList<MutableHierarchyNode> children = child.Children;
                    int index = 0;
                    MutableHierarchyNode mergedNode = new MutableHierarchyNode
                                                          {
                                                              Value = child.Value,
                                                              Text = child.Text,
                                                              IsSelectable = child.IsSelectable,
                                                              IsFilterable = child.IsFilterable,
                                                              IconId = Icon.HierarchyMember,
                                                              NodeType = NodeType.FactParent.ToString()
                                                          };
                    children.Insert(index, mergedNode);
                    child.IconId = Icon.Folder;
                    child.Value = "LEVEL_" + child.Value;
                }
                // The recursion also visits the inserted copy, which has no children and a
                // HierarchyMember icon, so nothing changes there.
                FixDuplicateNodeValues(child);
            }
        }

        private static ImportSizeInfo CreateImportSizeInfo(long rows, int columns, int hierarchies, bool isExact, bool excludedMeasures)
        {
            // The excludedMeasures flag is not logged; it only selects the tooltip message below.
            Logger.DebugFormat(CultureInfo.InvariantCulture, "Creating import size for: rows: {0}, columns: {1}, hierarchies: {2}, isExact: {3}", new object[] { rows, columns, hierarchies, isExact });

            var tooltipMessage = HierarchyLoaderFunctions.GetImportSizeDetailedMessage(excludedMeasures);

            return new ImportSizeInfo(new System.Collections.ObjectModel.ReadOnlyCollection<LocalizedKeyValuePair>
                                          (HierarchyLoaderFunctions.CreateImportSizeTable(rows, columns, hierarchies,
                                                                                          isExact)),
                                      tooltipMessage);
        }

        private static long FilteredRowCount(AdapterDataSchema schema, ICollection<string> measures, IEnumerable<string> hierarchies, IDictionary<string, SqlExpression> filters, EssbaseAdapterConnection adapterConnection, CancellationToken cancellationToken)
        {
            // Starts with every non-measure column; columns covered by a filter are removed, and
            // the rest are counted together afterwards.
            List<string> columns = new List<string>(hierarchies);
            long result = 0;

            foreach (KeyValuePair<string, SqlExpression> pair in filters)
            {
                HierarchyDefinition hierarchy = ((MdolapMetadata)schema.AdapterSchemaInfo).LookUp(pair.Key) as HierarchyDefinition;

                // A filter key that resolves to a hierarchy definition brings in the hierarchy
                // identifier and all of its level identifiers; any other key stands for itself.
                List<string> neededColumns = hierarchy != null ? GetHierarchyColumns(hierarchy) : new List<string> { pair.Key };

                foreach (string fullname in neededColumns)
                {
                    columns.Remove(fullname);
                }

                neededColumns.AddRange(measures);

                // Each query receives the whole filters dictionary but only the current filter's
                // columns plus the measures.
                long value = ExecuteCountQuery(HierarchyLoaderFunctions.CreateCountQuery(schema, neededColumns, filters, null), schema, adapterConnection, cancellationToken);
                // Counts are multiplied, so filters giving 10 and 4 rows and unfiltered columns
                // giving 3 rows yield 120.
                result = result == 0 ? value : result*value;
            }

            if (columns.Count > 0)
            {
                IEnumerable<string> neededColumns = columns.Concat(measures);

                long value = ExecuteCountQuery(HierarchyLoaderFunctions.CreateCountQuery(schema, neededColumns, null, null), schema, adapterConnection, cancellationToken);
                result = result == 0 ? value : result*value;
            }

            return result;
        }

        private static long ExecuteCountQuery(SqlQuery query, AdapterDataSchema schema, EssbaseAdapterConnection adapterConnection, CancellationToken token)
        {
            try
            {
                long value;
                // An empty dictionary is passed as the third argument of every count query.
                DataAdapterMethodError error = adapterConnection.ExecuteCountQuery(query, schema, new Dictionary<string, string>(), token, out value);

                if (error != null)
                {
                    // Turning the error into an exception lets GetImportSizeInfoCore catch it and
                    // retry without measures.
                    throw new DataAdapterMethodException(error);
                }

                return value;
            }
            catch (OverflowException)
            {
                // An overflowing count is reported as the largest possible size instead of failing
                // the estimate.
                return long.MaxValue;
            }
        }

        private static List<string> GetHierarchyColumns(HierarchyDefinition hierarchy)
        {
            List<string> result = new List<string>
                                      {
                                          //The hierarchy identifier also contains the role so no need to use role as well
                                          hierarchy.UniqueIdentifier
                                      };
            result.AddRange(hierarchy.Levels.Select(hierarchyLevel => hierarchyLevel.UniqueIdentifier));
            return result;
        }
        
        private static MutableHierarchyNode FindOrCreatePath(MutableHierarchyNode parentNode, DataColumnSchema col, NodeType nodeType)
        {
            MutableHierarchyNode currNode = parentNode;
            var keys = new List<string>();
            // The first character, the leading bracket, is dropped, and every "].[" splits off one
            // folder key. "[Finance].[Sales].[Units]" yields the keys "[Finance]" and "[Sales]";
            // the last segment is not a folder, so the measure is placed under "[Sales]".
            string fullName = col.Attributes[FullName].Substring(1);
            while (fullName.Contains("].["))
            {
                fullName = GetNext(fullName, keys);
            }
            foreach (string key in keys)
            {
                // Each key becomes or finds a child of the previous node, with
                // StripDisplayName(key) as its text and the bracketed key as its value.
                currNode = HierarchyLoaderFunctions.FindOrCreateNode(currNode, HierarchyLoaderFunctions.StripDisplayName(key), key,
                                                                Icon.Folder, nodeType.ToString());
            }
            return currNode;
        }

        private static string GetNext(string fullname, ICollection<string> keys)
        {
            // Cuts at the first separator: "A].[B]" adds key "[A]" and returns "B]", skipping the
            // three separator characters.
            int index = fullname.IndexOf("].[", StringComparison.Ordinal);
            string retVal = fullname.Substring(index + 3);
            keys.Add("[" + fullname.Remove(index)+ "]");
            return retVal;
        }

        private static bool IsExact(IDictionary<string, SqlExpression> filters, bool excludeMeasures, int measuresCount)
        {
            // Exact only when measures were not dropped and there are either no measures or no
            // filters, because only then is a single query run over everything.
            return !excludeMeasures && (measuresCount == 0 || filters == null || filters.Count == 0);
        }

        private static long RowCount( IDataSourceLinkExecutionContext dataSourceLink, AdapterDataSchema schema,
                                    ICollection<string> measures, ICollection<string> hierarchies,
                                    IDictionary<string, SqlExpression> filters, CancellationToken cancellationToken)
        {
            long result = 0;
            // The count is assigned to the captured result from inside the delegate, which
            // receives the connection.
            dataSourceLink.ExecuteWithConnection<EssbaseAdapterConnection>(
                cancellationToken,
                delegate(EssbaseAdapterConnection adapterConnection)
                {
                    // Without filters, one query counts all columns and measures together;
                    // otherwise the filtered path multiplies separate per-filter counts.
                    if (filters == null || filters.Count == 0)
                    {
                        IEnumerable<string> columns = hierarchies.Concat(measures);
                        SqlQuery query = HierarchyLoaderFunctions.CreateCountQuery(schema, columns, null, null);

                        result = ExecuteCountQuery(query, schema, adapterConnection, cancellationToken);
                    }
                    else
                    {
                        result = FilteredRowCount(schema, measures, hierarchies, filters, adapterConnection,
                                                  cancellationToken);
                    }
                });
            return result;
        }
    }
}
