/*
 * Builds context menu items for graphical table columns and moves those columns. Each insert item
 * captures the column collection and target index and, on click, adds a new miniature
 * visualization there and then runs the caller's extra action. The settings item only reports
 * clicks through the caller's handler, which identifies it by its item name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// GraphicalTableContextMenuUtilities
    /// </summary>
    /// <exclude/>
    [DoNotUseOutsideAssembly]
    internal static class GraphicalTableContextMenuUtilities
    {
        /// <summary>
        /// Creates a ContextMenuItem of visualization settings for a given Mini Visualization.
        /// </summary>
        internal static ToolStripMenuItem CreateMiniatureVisualizationSettingsItem(EventHandler itemClickEventHandler, string visualizationType, Image icon = null, string tooltip = "")
        {
            // The fourth constructor argument sets the item's Name to the shared settings
            // constant, which is how a common click handler can tell this item apart; the caption
            // is the resource text with the visualization type formatted in invariantly.
            return new ToolStripMenuItem(Localization.FormatInvariant(Resources.GraphicalTableContextMenuMiniatureVisualizationSettings, visualizationType), icon, itemClickEventHandler, TableHeaderContextMenuUtilities.HeaderContextMenuSettings)
            {
                ToolTipText = tooltip
            };
        }

        /// <summary>
        /// Creates a ContextMenuItem to insert a new given type of <see cref="GraphicalTableColumn"/>
        /// </summary>
        internal static ToolStripMenuItem CreateInsertMiniatureVisualizationItem<TColumn>(GraphicalTableColumnCollection columns, TypeIdentifier typeId, int columnIndex, Action additionalOnClickHandler) where TColumn : MiniatureVisualization
        {
            return new ToolStripMenuItem(typeId.DisplayName, null, (s, a) =>
            {
                // The type argument alone decides which kind of visualization InsertNew creates at
                // the captured index; the caller's action runs only after the insert.
                TColumn columnVisualization;
                columns.InsertNew(columnIndex, out columnVisualization);
                additionalOnClickHandler?.Invoke();
            });
        }

        internal static ToolStripItem[] CreateAddMiniVisMenuItems(GraphicalTableColumnCollection columns, int columnIndex, Action additionalOnClickHandler)
        {
            // A negative index means append: with 5 columns, -1 becomes 5, just past the last
            // column.
            columnIndex = columnIndex >= 0 ? columnIndex : columns.Count;

            // The four items appear in this order: sparkline, calculated value, icon, bullet
            // graph; all share the same index and action.
            return new List<ToolStripItem>
            {
                CreateInsertMiniatureVisualizationItem<SparklineMiniatureVisualization>(columns, VisualTypeIdentifiers.SparklineMiniatureVisualization, columnIndex, additionalOnClickHandler),
                CreateInsertMiniatureVisualizationItem<CalculatedValueMiniatureVisualization>(columns, VisualTypeIdentifiers.CalculatedValueMiniatureVisualization, columnIndex, additionalOnClickHandler),
                CreateInsertMiniatureVisualizationItem<IconMiniatureVisualization>(columns, VisualTypeIdentifiers.IconMiniatureVisualization, columnIndex, additionalOnClickHandler),
                CreateInsertMiniatureVisualizationItem<BulletGraphMiniatureVisualization>(columns, VisualTypeIdentifiers.BulletGraphMiniatureVisualization, columnIndex, additionalOnClickHandler)
            }.ToArray();
        }

        internal static void MoveGraphicalTableColumn(int fromIndex, int toIndex, GraphicalTableColumnCollection columns)
        {
            // Out-of-range or equal indexes are ignored without error: with 3 columns, moving 0 to
            // 3 or 1 to 1 does nothing.
            if ((fromIndex >= 0) && (fromIndex < columns.Count) &&
                (toIndex >= 0) && (toIndex < columns.Count) &&
                (fromIndex != toIndex))
            {
                columns.Move(fromIndex, toIndex);
            }
        }
    }
}
