/*
 * Column filter contract for a hierarchy: expanded nodes, a check-state tree, search settings and
 * height settings.
 */
namespace Elteno.Dxp.Application.Filters
{
    using System.Collections.Generic;

    using Elteno.Dxp.Data;

    internal interface ICheckBoxHierarchyFilter : IColumnFilter
    {
        /// <summary>
        /// Keyed by DistinctDataValue, so each distinct value maps to at most one expanded-node
        /// entry.
        /// </summary>
        Dictionary<DistinctDataValue, ExpandedHierarchyNode> ExpandedNodes { get; set; }

        HierarchyFilterCheckStateNode CheckState { get; set; }

        bool SearchFieldVisible { get; set; }

        string SearchExpression { get; set; }

        bool SearchAllLevels { get; set; }

        int SearchLevel { get; set; }

        bool HasFixedHeight { get; set; }

        int Height { get; set; }

        DataType[] GetDataTypesForAllLevels();
    }
}
