/*
 * Describes one row of a column list: a plain column, a group header, a hierarchy, or one level of
 * a hierarchy. Each kind has its own factory, which builds it from a DataPanelColumn or from
 * header text. The factories fix which of IsHeader, IsHierarchy and IsHierarchyLevel is true.
 * Apart from First and Last, which stay publicly settable, every property is set only in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.WebView
{
    [Immutable]
    internal sealed class ColumnListItem
    {
        /// <summary>
        /// Arguments are positional, and expression comes before tableName in this parameter list
        /// even though the assignments run in a different order. Factories must follow the
        /// parameter list.
        /// </summary>
        private ColumnListItem(Guid id, bool isHeader, string displayName, string expression, string tableName,
            string dataType, ColumnCategory? category, bool isExternal, bool isHierarchy, bool isHierarchyLevel,
            List<string> hierarchyLevelDisplayNames, bool hasIcon, string description)
        {
            this.Id = id;
            this.IsHeader = isHeader;
            this.DisplayName = displayName;
            this.TableName = tableName;
            this.DataType = dataType;
            this.Category = category;
            this.IsExternal = isExternal;
            this.IsHierarchy = isHierarchy;
            this.IsHierarchyLevel = isHierarchyLevel;
            this.LevelDisplayNames = hierarchyLevelDisplayNames;
            this.HasIcon = hasIcon;
            this.Expression = expression;
            this.Description = description;
        }

        public ColumnCategory? Category { get; private set; }

        public string DataType { get; private set; }

        /// <summary>
        /// No factory sets First or Last; both stay false until a caller marks an item's position
        /// in the list.
        /// </summary>
        public bool First { get; set; }

        public bool HasIcon { get; private set; }

        public Guid Id { get; private set; }

        public bool IsExternal { get; private set; }

        public bool IsHeader { get; private set; }

        public bool IsHierarchy { get; private set; }

        public bool IsHierarchyLevel { get; private set; }

        public List<string> LevelDisplayNames { get; private set; }

        public string DisplayName { get; private set; }

        public string Expression { get; private set; }

        public string Description { get; private set; }

        public string TableName { get; private set; }

        public bool Last { get; set; }

        /// <summary>
        /// For a plain column, DisplayName and Expression both come from column.Name, and no level
        /// names or icon are set.
        /// </summary>
        public static ColumnListItem CreateColumnItem(DataPanelColumn column)
        {
            return new ColumnListItem(column.DocumentNodeId, false, column.Name, column.Name, column.TableName,
                column.DataTypeName, column.Category, column.IsExternal, false, false, null, false, column.Description);
        }

        /// <summary>
        /// A header has Guid.Empty as its Id, no table or data type, and reuses its text as the
        /// expression. It is the only kind whose factory lets the caller set HasIcon.
        /// </summary>
        public static ColumnListItem CreateHeaderItem(string text, ColumnCategory? category, bool hasIcon)
        {
            return new ColumnListItem(Guid.Empty, true, text, text, null, null, category, false, false, false, null, hasIcon, null);
        }

        /// <summary>
        /// This is the only factory that fills LevelDisplayNames, and it marks the item as a
        /// hierarchy rather than a level.
        /// </summary>
        public static ColumnListItem CreateHierarchyItem(DataPanelColumn hierarchyColumn)
        {
            return new ColumnListItem(hierarchyColumn.DocumentNodeId, false, hierarchyColumn.Name, hierarchyColumn.Name,
                hierarchyColumn.TableName, hierarchyColumn.DataTypeName, hierarchyColumn.Category, hierarchyColumn.IsExternal,
                true, false, hierarchyColumn.LevelDisplayNames, false, hierarchyColumn.Description);
        }

        /// <summary>
        /// A level item shares the hierarchy column's DocumentNodeId, so Id is not unique across a
        /// hierarchy and its levels. Category is left null.
        /// </summary>
        public static ColumnListItem CreateHierarchyLevelItem(DataPanelColumn hierarchyColumn, string levelDisplayName,
            string levelExpression)
        {
            return new ColumnListItem(hierarchyColumn.DocumentNodeId, false, levelDisplayName, levelExpression, hierarchyColumn.TableName,
                hierarchyColumn.DataTypeName, null, hierarchyColumn.IsExternal, false, true, null, false, hierarchyColumn.Description);
        }

        /// <summary>
        /// Wraps headers in angle brackets: a header with the text Sales prints as &lt;Sales&gt;.
        /// </summary>
        public override string ToString()
        {
            if (this.IsHeader)
            {
                return "<" + this.DisplayName + ">";
            }
            else
            {
                return this.DisplayName;
            }
        }
    }
}
