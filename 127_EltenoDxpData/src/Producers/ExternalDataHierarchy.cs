/*
 * Describes a hierarchy by metadata alone: its name and, for each level, a name, display name,
 * data type and column origin, all supplied at construction. The hierarchy has no nodes or rows,
 * so every node-, row- and key-based member throws NotSupportedException, and the count and set
 * members report zero or empty. Expression builds a nested hierarchy definition that pairs each
 * level name with its display name. The level getters index straight into the constructor's lists,
 * so entry i of each list must describe level i.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Producers
{
    [DoNotUseOutsideAssembly]
    internal sealed class ExternalDataHierarchy : CxxDataHierarchy
    {
        /// <summary>
        /// Level names indexed by level number; LevelCount is this list's count, so the other
        /// per-level lists need at least as many entries for the level getters to succeed.
        /// </summary>
        private readonly IList<string> hierarchyLevels;
        /// <summary>
        /// Display names, used as the alias after AS for the level at the same index in Expression.
        /// </summary>
        private readonly IList<string> hierarchyLevelDisplayNames;
        /// <summary>
        /// Per-level data types returned by GetLevelDataType.
        /// </summary>
        private readonly IList<DataType> hierarchyLevelTypes;
        /// <summary>
        /// Per-level origins returned by GetLevelOrigin.
        /// </summary>
        private readonly ImmutableList<ColumnOrigin> origins;
        private readonly string hierarchyName;
        /// <summary>
        /// Reported unchanged by IsPartialHierarchy.
        /// </summary>
        private readonly bool isPartialHierarchy;

        /// <summary>
        /// Stores the arguments as given without validating them, so a null list or lists of
        /// unequal length only show up when a member reads them.
        /// </summary>
        public ExternalDataHierarchy(string name, IList<string> levels, IList<string> levelDisplayNames,
            IList<DataType> levelTypes, ImmutableList<ColumnOrigin> origins, IDataPropertiesAccessor properties, bool isPartialHierarchy)
            : base(properties)
        {
            hierarchyName = name;
            hierarchyLevels = levels;
            hierarchyLevelDisplayNames = levelDisplayNames;
            hierarchyLevelTypes = levelTypes;
            this.origins = origins;
            this.isPartialHierarchy = isPartialHierarchy;
        }

        public override bool IsPartialHierarchy => isPartialHierarchy;

        public override string Expression
        {
            get
            {
                // Zip stops at the shorter list, so a level without a display name is left out of
                // the expression. With levels Year and Month and display names Y and M, this
                // yields two entries: escaped Year AS escaped Y, then escaped Month AS escaped M.
                var levelDefinitions = hierarchyLevels.Zip(hierarchyLevelDisplayNames, (levelName, levelDisplayName)
                    => ExpressionUtilities.EscapeIdentifier(levelName) + " AS " + ExpressionUtilities.EscapeIdentifier(levelDisplayName)).ToList();
                // Uses nested mode to match the Nesting property below, and the level order of the
                // lists becomes the nesting order.
                var hierarchyDefinition = new HierarchyDefinition(HierarchyNestingMode.Nested, levelDefinitions);
                return hierarchyDefinition.GetHierarchyExpression(hierarchyName);
            }
        }

        /// <summary>
        /// Reported as valid regardless of the metadata it was given.
        /// </summary>
        public override bool IsValid => true;

        /// <summary>
        /// A new empty set is returned on each read because the hierarchy has no leaf nodes.
        /// </summary>
        public override IndexSet Leaves => new IndexSet();

        public override int LevelCount => hierarchyLevels.Count;

        public override string Name => hierarchyName;

        /// <summary>
        /// Zero nodes and zero rows follow from holding metadata only; callers must not index into
        /// nodes.
        /// </summary>
        public override int NodeCount => 0;

        public override IndexSet Roots => new IndexSet();

        public override int RowCount => 0;

        internal override NestingMode Nesting => NestingMode.Nested;

        /// <summary>
        /// Formatting and node lookups need node data, so they throw NotSupportedException, as do
        /// all other node and row members below.
        /// </summary>
        public override string FormatCategoryKey(IList<object> categoryKey)
        {
            throw new NotSupportedException();
        }

        public override IndexSet GetChildren(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        public override string GetFormattedNodeValue_POOR_PERFORMANCE(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        public override IList<string> GetFormattedNodeValues(IList<int> nodeIndices, bool formatInvalidValues)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<string> GetFormattedNodeValues(IndexSet nodeIndices)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<DataValue> GetNodeValues(IndexSet nodeIndices)
        {
            throw new NotSupportedException();
        }

        public override object[] GetHierarchyLevelValuesForHierarchyRowIndex(int hierarchyRowIndex)
        {
            throw new NotSupportedException();
        }

        public override int GetLevel(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// An out-of-range level throws from the list indexer, not from this class.
        /// </summary>
        public override DataType GetLevelDataType(int level)
        {
            return hierarchyLevelTypes[level];
        }

        public override ColumnOrigin GetLevelOrigin(int level)
        {
            return origins[level];
        }

        public override DataType GetLevelKeyDataType(int level)
        {
            throw new NotSupportedException();
        }

        public override Data.Formatters.IDataFormatter GetLevelFormatter(int level)
        {
            throw new NotSupportedException();
        }

        public override string GetLevelName(int level)
        {
            return hierarchyLevels[level];
        }
        
        /// <summary>
        /// Returns -1, a value outside the valid level range 0 to LevelCount - 1.
        /// </summary>
        public override int GetColumnNamesLevel()
        {
            return -1;
        }

        public override string GetLevelDisplayName(int level)
        {
            return hierarchyLevelDisplayNames[level];
        }

        public override int GetNode(int rowIndex, int level)
        {
            throw new NotSupportedException();
        }

        public override string GetNodePathDO_NOT_USE(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        public override object[] GetNodePathValues(int leafNodeIndex)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<object[]> GetNodePathValues(IndexSet leafNodeIndexes)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<object[]> GetNodePathValues()
        {
            throw new NotSupportedException();
        }

        public override object[] GetNodePathKeys(int leafNodeIndex)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<object[]> GetNodePathKeys(IndexSet leafNodeIndexes)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<KeyValuePair<object[], string>> GetNodePathKeysFormatted(IndexSet leafNodeIndexes)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<object[]> GetNodePathKeys()
        {
            throw new NotSupportedException();
        }

        public override object GetNodeValue_POOR_PERFORMANCE(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        public override DataValue GetNodeDataValue_POOR_PERFORMANCE(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<object> GetNodeKeys(IndexSet nodes)
        {
            throw new NotSupportedException();
        }
        
        public override IndexSet GetNodesForLevel(int level)
        {
            throw new NotSupportedException();
        }

        public override IndexSet GetNodesForRows(IndexSet rowIndexes)
        {
            throw new NotSupportedException();
        }

        public override int GetParent(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        public override IndexSet GetRowsForNode(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        public override IndexSet GetRowsForNodes(IndexSet nodeIndexes)
        {
            throw new NotSupportedException();
        }

        public override bool HasParent(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        public override bool IsLeaf(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        public override IndexSet Siblings(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        public override int ValueIndex_POOR_PERFORMANCE(int nodeIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cloning under a new name or expression throws, so callers that copy hierarchies cannot
        /// use this type.
        /// </summary>
        internal override CxxDataHierarchy Clone(string hierarchyName, string hierarchyExpression)
        {
            throw new NotSupportedException();
        }

        internal override void GetHierarchyCursorPreRequisites(out QualifiedTypeCheckContext originalLevelTableContext, out string originalTableName)
        {
            throw new NotSupportedException();
        }

        internal override CxxDataColumn GetHierarchyLevelColumn(int level)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Hashing throws, so any code that feeds this hierarchy into a HashValueBuilder gets
        /// NotSupportedException.
        /// </summary>
        internal override void AddToHashValueBuilder(Collections.HashValueBuilder hvb)
        {
            throw new NotSupportedException();
        }

        internal override DataColumnProperties GetHierarchyLevelColumnProperties(int level)
        {
            throw new NotSupportedException();
        }

        public override string GetFormattedValueForKey_POOR_PERFORMANCE(object key, int level)
        {
            throw new NotSupportedException();
        }
    }
}
