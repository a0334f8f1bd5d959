/*
 * Links each visual feature to the rows of a data view. The rows table holds a per-row feature
 * number in the column "Feature_" plus the definition name. The feature map table holds one row
 * per feature, with axis level values, optional key and label columns, and a RowIndex column. The
 * feature list is built lazily by walking the feature map table with one cursor per hierarchy
 * level, and a second lazy dictionary keyed by each feature's FirstRowIndex is built on top of
 * that list. Feature-to-rows lookups use the feature column's distinct value map, and
 * row-to-feature lookups read the feature column directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Maps the relationship between the features in a visualization and the actual rows in the original DataSet.
    /// </summary>
    /// <remarks>
    /// Visualizations such as heat maps, have a different number of visual elements than the the underlying data
    /// has rows. This class represent the connection between the two.
    /// </remarks>
    [Immutable]
    internal sealed class FeatureMap
    {
        private readonly FeatureMapDefinition definition;
        private readonly CxxDataColumn featureColumn;
        private readonly DocumentNodeHandle<DataView2> featureMapTable;
        private readonly DocumentNodeHandle<DataView2> rowsTable;
        /// <summary>
        /// Kept in the caller's order, because level positions in the parts arrays and in
        /// FindFeatureKeyIndexForColumnNames come from this order.
        /// </summary>
        private readonly List<CxxDataHierarchy> implementationHierarchies;
        /// <summary>
        /// PublicationOnly lets concurrent first readers each build the list, but only one result
        /// is stored and handed to all callers.
        /// </summary>
        private readonly Lazy<IList<Feature>> features;
        private readonly Lazy<Dictionary<int, int>> firstRowToFeatureIndex;

        public FeatureMap(FeatureMapDefinition definition, DataView2 rowsTable, IEnumerable<CxxDataHierarchy> hierarchies, DataView2 featureMapTable) 
        {
            this.definition = definition;
            this.rowsTable = new DocumentNodeHandle<DataView2>(rowsTable);
            IDataColumn featureDataColumn = rowsTable.GetColumn("Feature_" + definition.Name);
            featureColumn = DataColumn.GetImplementationColumn(featureDataColumn);
            this.featureMapTable = new DocumentNodeHandle<DataView2>(featureMapTable);

            this.implementationHierarchies = new List<CxxDataHierarchy>();
            foreach (CxxDataHierarchy hierarchy in hierarchies)
                this.implementationHierarchies.Add(hierarchy);

            // The hierarchy list must hold at least as many entries as there are axis names,
            // because the loop below indexes it by axis position.
            this.features = new Lazy<IList<Feature>>(() =>
                {
                    int hierarchyCount = this.Definition.AxisNames.Count;
                    if (hierarchyCount == 0)
                        return new List<Feature>();

                    // Every cursor is created on this one builder before Build, so all of them
                    // advance together with the single row cursor below.
                    DataRowCursorBuilder builder = new DataRowCursorBuilder(this.featureMapTable.Node);

                    // These three lists stay parallel, with one entry per level across the
                    // hierarchies in order; for example, hierarchies with 2 and 3 levels give five
                    // entries, and the second hierarchy's levels sit at positions 2 to 4.
                    List<IDataRowCompatibleCursor> levelCursors = new List<IDataRowCompatibleCursor>();
                    List<IDataRowCompatibleCursor> levelKeyCursors = new List<IDataRowCompatibleCursor>();
                    List<IDataRowCompatibleCursor<string>> levelLabelCursors = new List<IDataRowCompatibleCursor<string>>();

                    // When no level has a key column, the level values themselves serve as the
                    // key.
                    bool anyLevelKeyCursors = false;
                    for (int hIndex = 0; hIndex < hierarchyCount; hIndex++)
                    {
                        CxxDataHierarchy hierarchy = this.implementationHierarchies[hIndex];
                        string name = hierarchy.Name;
                        int levelCount = hierarchy.LevelCount;

                        for (int lIndex = 0; lIndex < levelCount; lIndex++)
                        {
                            string columnName = PlotDataModelNames.GetAxisLevelColumnName(name, lIndex);
                            IDataColumn column = this.featureMapTable.Node.GetColumn(columnName);
                            IDataRowCompatibleCursor cursor = builder.Create(column);
                            levelCursors.Add(cursor);


                            string keyColumnName = PlotDataModelNames.GetAxisKeyColumnName(name, lIndex);
                            IDataColumn keyColumn;
                            if (this.featureMapTable.Node.TryGetColumn(keyColumnName, out keyColumn))
                            {
                                levelKeyCursors.Add(builder.Create(keyColumn));
                                anyLevelKeyCursors = true;
                            }
                            else
                            {
                                // A null placeholder keeps the key list aligned with the level
                                // list.
                                levelKeyCursors.Add(null);
                            }

                            string labelColumnName = PlotDataModelNames.GetAxisLabelColumnName(name, lIndex);
                            IDataColumn labelColumn;

                            if (this.featureMapTable.Node.TryGetColumn(labelColumnName, out labelColumn))
                            {
                                levelLabelCursors.Add(builder.Create<string>(labelColumn));
                            }
                            else
                            {
                                levelLabelCursors.Add(null);
                            }
                        }
                    }

                    // The RowIndex column is required, unlike the optional key and label columns.
                    IDataRowCompatibleCursor<int> rowCursor = builder.Create<int>(this.featureMapTable.Node.GetColumn("RowIndex"));

                    List<Feature> features = new List<Feature>();
                    
                    using (DataRowCursor2 cursor = builder.Build())
                    {
                        // Each row of the feature map table becomes one feature, so a feature's
                        // index equals its row position in that table.
                        int index = 0;

                        while (cursor.MoveNext())
                        {
                            object[] parts = new object[levelCursors.Count];
                            for (int i = 0; i < levelCursors.Count; i++)
                            {
                                IDataRowCompatibleCursor levelCursor = levelCursors[i];
                                // An invalid value leaves null in that slot.
                                if (levelCursor.IsCurrentValueValid)
                                    parts[i] = levelCursor.CurrentValueAsObject;
                            }

                            object[] keyParts;
                            if (anyLevelKeyCursors)
                            {
                                // A level with a key column uses the key (null if invalid), and a
                                // level without one reuses its level value; for example, level A
                                // with a key of 7 and level B with value "y" give [7, "y"].
                                keyParts = new object[levelKeyCursors.Count];
                                for (int i = 0; i < levelKeyCursors.Count; i++)
                                {
                                    IDataRowCompatibleCursor levelKeyCursor = levelKeyCursors[i];
                                    if (levelKeyCursor != null)
                                    {
                                        if (levelKeyCursor.IsCurrentValueValid)
                                            keyParts[i] = levelKeyCursor.CurrentValueAsObject;
                                    }
                                    else { keyParts[i] = parts[i]; }
                                }
                            }
                            else
                            {
                                // This reuses the same array as parts rather than a copy.
                                keyParts = parts;
                            }

                            // A label stays null where its column is absent or the value is
                            // invalid.
                            string[] labelParts = new string[levelLabelCursors.Count];
                            for (int i = 0; i < levelLabelCursors.Count; i++)
                            {
                                IDataRowCompatibleCursor<string> levelLabelCursor = levelLabelCursors[i];
                                if (levelLabelCursor != null)
                                {
                                    if (levelLabelCursor.IsCurrentValueValid)
                                        labelParts[i] = levelLabelCursor.CurrentValue;
                                }
                            }

                            Feature feature = new Feature(this, index, rowCursor.CurrentValue, keyParts, parts, labelParts);
                            features.Add(feature);
                            index++;
                        }
                    }
                    return features;
                },
                LazyThreadSafetyMode.PublicationOnly);

            this.firstRowToFeatureIndex = new Lazy<Dictionary<int, int>>(() =>
            {
                Dictionary<int, int> map = new Dictionary<int, int>();
                // Dictionary.Add throws if two features share a FirstRowIndex, so first use of
                // this map requires those values to be unique.
                foreach (Feature feature in this.features.Value)
                    map.Add(feature.FirstRowIndex, feature.Index);

                return map;
            },
            LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// Returns the position, within the flattened per-level arrays, of the level that holds
        /// column names, or -1 if no hierarchy has one. Example: hierarchies with 2 and 3 levels,
        /// where the second has its column names at level 1, give 2 + 1 = 3.
        /// </summary>
        public int FindFeatureKeyIndexForColumnNames()
        {
            int columnNamesHierarchyIndex = this.implementationHierarchies.FindIndex(h => h.GetColumnNamesLevel() > -1);

            if (columnNamesHierarchyIndex == -1) return -1;

            int levelCount = Enumerable.Take(this.implementationHierarchies, columnNamesHierarchyIndex).Sum<CxxDataHierarchy>(hierarchy => hierarchy.LevelCount);
            return levelCount + implementationHierarchies[columnNamesHierarchyIndex].GetColumnNamesLevel();
        }

        /// <summary>
        /// Gets the number of features in the feature map.
        /// </summary>
        public int FeatureCount
        {
            // Counts rows of the feature map table directly, so it does not force the lazy feature
            // list to be built.
            get { return this.featureMapTable.Node.GetRowCount(); }
        }

        /// <summary>
        /// Yields one tuple per level in the same flattened order as the parts arrays, covering
        /// every hierarchy held.
        /// </summary>
        public IEnumerable<Tuple<string, DataType, ColumnOrigin>> GetHierarchyLevelAttributes {
            get
            {
                foreach (CxxDataHierarchy hierarchy in this.implementationHierarchies)
                {
                    for (int level = 0; level < hierarchy.LevelCount; level++)
                        yield return new Tuple<string, DataType, ColumnOrigin>(hierarchy.GetLevelName(level), hierarchy.GetLevelDataType(level), hierarchy.GetLevelOrigin(level));
                }
            }
        }
   
        /// <summary>
        /// Returns true If the feature map has axes.
        /// </summary>
        public bool HasAxes
        {
            get { return this.Definition.AxisNames.Count > 0; }
        }

        /// <summary>
        /// Gets all implementation hierarchies used in this feature map.
        /// </summary>
        public IList<CxxDataHierarchy> ImplementationHierarches
        {
            get { return this.implementationHierarchies; }
        }

        #region Experimental

        [DoNotUseOutsideAssembly]
        internal FeatureMapDefinition Definition
        {
            get { return this.definition; }
        }

        public CxxDataColumn FeatureColumn
        {
            get { return this.featureColumn; }
        }

        public bool ContainsAxis(String axisName)
        {
            return Definition.AxisNames.Contains(axisName);
        }

        /// <summary>
        /// The column name is the axis name plus "LeafNodeIndex". The method returns -1 when that
        /// column is absent, and otherwise reads the value at the feature's row position.
        /// </summary>
        public int GetAxisLeafIndex(String axisName, int feature)
        {
            string columnId = axisName + "LeafNodeIndex";
            IDataColumn column;
            if (!this.featureMapTable.Node.TryGetColumn(columnId, out column))
                return -1;
            return (int) DataColumn.GetImplementationColumn(column).InternalRowValues[feature];
        }

        /// <summary>
        /// Same pattern as GetAxisLeafIndex, with the column name taken from PlotDataModelNames; it
        /// returns -1 when the column is absent.
        /// </summary>
        public int GetAxisNodeIndex(string axisName, int feature)
        {
            string columnId = PlotDataModelNames.GetAxisIndexColumnName(axisName);
            IDataColumn column;
            if (!this.featureMapTable.Node.TryGetColumn(columnId, out column))
                return -1;
            return (int)DataColumn.GetImplementationColumn(column).InternalRowValues[feature];
        }

        /// <summary>
        /// Out-of-range indexes give an empty string instead of throwing; checking the bounds
        /// builds the lazy list.
        /// </summary>
        public string GetDisplayValue(int feature, IList<string> excludedHierarchies)
        {
            if (feature < 0 || feature >= features.Value.Count)
                return String.Empty;
            return features.Value[feature].GetDisplayValue(excludedHierarchies);
        }

        #endregion

        #region Finder

        public int GetFeatureRow(int feature)
        {
            // Out-of-range indexes return -1; otherwise a single RowIndex value is read through
            // the slow per-value path.
            if (feature < 0 || feature >= FeatureCount)
                return -1;
            return (int)featureMapTable.Node.GetColumn("RowIndex").RowValues.GetValue_POOR_PERFORMANCE(feature).ValidValue;
        }

        /// <returns>Rows (together with exclusion) in the DataView corresponding to the given feature</returns>
        public IndexSet GetFeatureRows(int feature)
        {
            // The feature number serves as the distinct value whose row set is returned; no range
            // check is made here.
            return featureColumn.DistinctValueMap.GetRowIndexes(feature); 
        }

        /// <summary>
        /// Produces one entry per row the cursor visits, in that order, each holding that row's
        /// feature number.
        /// </summary>
        public IList<int> GetFeatureIndexesForAllRows()
        {
            var builder = new DataRowCursorBuilder(rowsTable.Node);
            var featureCursor = builder.Create<int>(featureColumn);
            var chunkedList = new Elteno.Dxp.Data.Collections.ChunkedList<int>();
            using (DataRowCursor2 cursor = builder.Build())
            {
                while (cursor.MoveNext())
                    chunkedList.Add(featureCursor.CurrentValue);
            }
            return chunkedList;
        }

        public int GetFeature_POOR_PERFORMANCE(int rowIndex)
        {
            // ValidValue is read without checking validity first.
            return (int)this.featureColumn.RowValues.GetValue_POOR_PERFORMANCE(rowIndex).ValidValue;
        }


        public Feature GetFeatureForFirstRow(int firstRowIndex)
        {
            int featureIndex;
            // A row that is some feature's FirstRowIndex resolves through the dictionary; any
            // other row falls back to reading its feature number from the feature column.
            if (!this.firstRowToFeatureIndex.Value.TryGetValue(firstRowIndex, out featureIndex))
                featureIndex = GetFeature_POOR_PERFORMANCE(firstRowIndex);

            return features.Value[featureIndex];
        }


        public IList<Feature> GetFeatures()
        {
            return this.features.Value;
        }
        public object[] GetKey(int feature)
        {
            // Without axes there are no key parts, so null is returned; otherwise the feature's
            // Parts array itself is returned.
            if (Definition.AxisNames.Count == 0)
                return null;
            return features.Value[feature].Parts;
        }

        #endregion

        /// <summary>
        /// Creates a <see cref="ExpressionCursor{T}"/> for the feature column of the feature map.
        /// </summary>
        /// <param name="cursorBuilder">The cursor builder used to create the cursor.</param>
        /// <returns>A <see cref="ExpressionCursor{T}"/> for the feature column of the feature map.</returns>
        public ExpressionCursor<int> CreateCursor(DataRowCursorBuilder cursorBuilder)
        {
            // Binding to the caller's builder makes this cursor advance with the caller's other
            // cursors.
            return cursorBuilder.Create<int>(this.featureColumn);
        }
    }
}
