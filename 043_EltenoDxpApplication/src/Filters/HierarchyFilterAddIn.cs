/*
 * Describes the checkbox hierarchy filter to the filter system: its model type, type identifier
 * and display names. CanBeModelFor decides which column selections it can represent. IconUrl
 * always throws, so callers must not read it for this add-in.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
    internal sealed class HierarchyFilterAddIn : IFilterAddIn
    {
        public Type ModelType
        {
            get { return typeof (CheckBoxHierarchyFilter); }
        }

        public TypeIdentifier TypeId
        {
            get { return FilterTypeIdentifiers.CheckBoxHierarchyFilter; }
        }

        public string DisplayName
        {
            get { return Resources.HierarchyFilterDisplayName; }
        }

        public string ContextMenuName
        {
            get { return Resources.HierarchyFilterContextMenuName; }
        }

        public string IconUrl
        {
            get { throw new NotImplementedException("HierarchyFilter is not used in any context menus."); }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public bool CanBeModelFor(IList<DataColumn> columns)
        {
            // If any column is a hierarchy column, the answer is false. Otherwise, two or more
            // columns qualify, one column qualifies only if it has a time data type, and an empty
            // list does not qualify. For example, Year and Month give true, a single Date column
            // gives true, and a single numeric column gives false.
            foreach (DataColumn column in columns)
            {
                // Hierarchies are not shared anymore.
                if (column.Properties.ColumnType == DataColumnType.Hierarchy)
                {
                    return false;
                }
            }
            if (columns.Count > 1)
            {
                return true;
            }
            if (columns.Count == 1)
            {
                return columns[0].Properties.DataType.IsTime;
            }
            return false;
        }
    }
}
