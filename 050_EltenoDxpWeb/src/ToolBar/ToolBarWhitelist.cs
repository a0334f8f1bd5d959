/*
 * Lists, as identifier sets, which dividers, menu items, panels, tools and visualization types are
 * allowed, and decides for a panel factory or a tool whether it passes. A panel passes when its
 * type id is listed or its panel type derives from CustomPanel. A tool passes when its toolbar id
 * is listed or its runtime type inherits from some construction of CustomTool<>. The sets are
 * static and filled once when the class is first used.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Web.ToolBar
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal static class ToolBarWhitelist
    {
        /// <summary>
        /// Identifiers of toolbar separators; HashSet&lt;string&gt; uses the default ordinal,
        /// case-sensitive string comparer, so ids must match exactly.
        /// </summary>
        public static readonly HashSet<string> Dividers = new HashSet<string>
        {
            "Elteno.Space",
            "Elteno.VerticalLine"
        };

        /// <summary>
        /// Menu commands that are allowed; membership relies on MenuItemIdentifier equality.
        /// </summary>
        public static readonly HashSet<MenuItemIdentifier> MenuItems = new HashSet<MenuItemIdentifier>
        {
            MenuItemIdentifiers.EditVisualizationProperties,
            MenuItemIdentifiers.VisualizationPropertiesPanel,
            MenuItemIdentifiers.EditResetAllFilters,
            MenuItemIdentifiers.EditResetVisibleFilters,
            MenuItemIdentifiers.ViewArrangeVisualizationsEvenly,
            MenuItemIdentifiers.ViewArrangeVisualizationsSideBySide,
            MenuItemIdentifiers.ViewArrangeVisualizationsStacked,
            MenuItemIdentifiers.ViewArrangeVisualizationsMaximizeActive,
            MenuItemIdentifiers.ToggleFixedSplitterEditMode,
            MenuItemIdentifiers.ReloadAllData,
            MenuItemIdentifiers.InsertCalculatedColumn,
            MenuItemIdentifiers.EditDataFunctions,
            MenuItemIdentifiers.FileScriptTrust,
            MenuItemIdentifiers.EditDocumentProperties,
            MenuItemIdentifiers.FileLibraryBrowser,
            MenuItemIdentifiers.FileSave,
            MenuItemIdentifiers.FileSaveAsFile,
            MenuItemIdentifiers.FileSaveAsLibrary,
            MenuItemIdentifiers.ToolsLibraryAdministration,
            MenuItemIdentifiers.ViewThemeEdit,
            MenuItemIdentifiers.EditResetAllMarkings,
            MenuItemIdentifiers.ToggleCommentMode,
            MenuItemIdentifiers.ToggleMarkingsPanel,
            MenuItemIdentifiers.ToggleFilteringSchemesPanel,
            MenuItemIdentifiers.ToolsFind,
            MenuItemIdentifiers.ToolsModCreate,
            MenuItemIdentifiers.ToolsModDeveloperMode,
            MenuItemIdentifiers.MaximizeCanvas
        };

        /// <summary>
        /// Built-in panel types that are allowed; custom panels are admitted by IsPanelWhitelisted
        /// without being listed here.
        /// </summary>
        public static readonly HashSet<TypeIdentifier> Panels = new HashSet<TypeIdentifier>
        {
            PanelTypeIdentifiers.TagPanel,
            PanelTypeIdentifiers.BookmarkPanel2,
            PanelTypeIdentifiers.ListsPanel,
            PanelTypeIdentifiers.FilterPanel,
            PanelTypeIdentifiers.DetailsOnDemandPanel,
            PanelTypeIdentifiers.CollaborationPanel
        };

        /// <summary>
        /// Built-in tool ids, compared against tool.ToolbarId.Id in IsToolWhitelisted; custom tools
        /// need no entry.
        /// </summary>
        public static readonly HashSet<string> Tools = new HashSet<string>
        {
            "Elteno.ExportToPDF",
            "Elteno.ExportToPowerPoint"
        };

        /// <summary>
        /// Allowed visualization types, matched by TypeIdentifier equality.
        /// </summary>
        public static readonly HashSet<TypeIdentifier> Visualizations = new HashSet<TypeIdentifier>
        {
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.Table,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.CrossTable,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.GraphicalTable,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.HtmlTextArea,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.BarChart,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.WaterfallChart,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.LineChart,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.CombinationChart,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.PieChart,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.ScatterPlot,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.ScatterPlot3D,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.MapChart2,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.Treemap,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.HeatMap,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.KpiChart,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.ParallelCoordinatePlot,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.SummaryTable,
            Elteno.Dxp.Application.Visuals.VisualTypeIdentifiers.BoxPlot
        };

        /// <summary>
        /// IsSubclassOf is strict, so a panel whose type is CustomPanel itself fails the second
        /// test and passes only if its id is listed.
        /// </summary>
        public static bool IsPanelWhitelisted(PanelFactory pf)
        {
            return Panels.Contains(pf.TypeId) || pf.PanelType.IsSubclassOf(typeof (CustomPanel));
        }

        public static bool IsToolWhitelisted(Tool tool)
        {
            return Tools.Contains(tool.ToolbarId.Id) || IsCustomTool(tool);
        }

        /// <summary>
        /// Walks the base-type chain because Type.IsSubclassOf cannot test against the open generic
        /// CustomTool&lt;&gt;. Example: for class MyTool : CustomTool&lt;X&gt;, MyTool is not
        /// generic, but its base CustomTool&lt;X&gt; is, and that base's generic definition equals
        /// CustomTool&lt;&gt;, so the result is true. A chain that reaches object without a match
        /// returns false.
        /// </summary>
        private static bool IsCustomTool(Tool tool)
        {
            var type = tool.GetType();
            Type customToolDefType = typeof(CustomTool<>);
            while (type != null)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == customToolDefType)
                {
                    return true;
                }
                type = type.BaseType;
            }

            return false;
        }
    }
}
