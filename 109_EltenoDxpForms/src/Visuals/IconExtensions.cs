/*
 * Resolves the small images shown for visuals, panels, filters, bookmarks and bookmark components.
 * Visual, panel and filter lookups go through one static table keyed by type identifier. When the
 * table has no entry, visuals and panels fall back to the image their factory carries, while
 * filters get null. A bookmark's icon depends only on its public flag, and component icons come
 * from a switch over single flags.
 */
using System.Collections.Generic;
using System.Drawing;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// <see cref="Bitmap"/> extensions.
    /// </summary>
    internal static class IconExtensions
    {
        /// <summary>
        /// Built once, when the class is first used. Several identifiers share one image: the
        /// miniature visualizations use the graphical table image, the text area kinds use the text
        /// area image, and both map chart identifiers use the map chart image. The collection
        /// initializer calls Add, so a repeated key throws during type initialization and makes
        /// every lookup in this class fail.
        /// </summary>
        private static readonly Dictionary<TypeIdentifier, Image> typeIdToImage = new Dictionary<TypeIdentifier, Image>
        {
            { VisualTypeIdentifiers.BarChart, Resources.BarChart },
            { VisualTypeIdentifiers.BoxPlot, Resources.BoxPlot },
            { VisualTypeIdentifiers.BulletGraphMiniatureVisualization, Resources.GraphicalTable },
            { VisualTypeIdentifiers.CalculatedValueMiniatureVisualization, Resources.GraphicalTable },
            { VisualTypeIdentifiers.CombinationChart, Resources.CombinationChart },
            { VisualTypeIdentifiers.CrossTable, Resources.CrossTable },
            { VisualTypeIdentifiers.GraphicalTable, Resources.GraphicalTable },
            { VisualTypeIdentifiers.HeatMap, Resources.HeatMap },
            { VisualTypeIdentifiers.IconMiniatureVisualization, Resources.GraphicalTable },
            { VisualTypeIdentifiers.KpiChart, Resources.KpiChart },
            { VisualTypeIdentifiers.KpiVisualization, Resources.KpiChart },
            { VisualTypeIdentifiers.LineChart, Resources.LineChart },
            { VisualTypeIdentifiers.MapChart, Resources.MapChart },
            { VisualTypeIdentifiers.MapChart2, Resources.MapChart },
            { VisualTypeIdentifiers.ParallelCoordinatePlot, Resources.ParallelCoordinatePlot },
            { VisualTypeIdentifiers.PieChart, Resources.PieChart },
            { VisualTypeIdentifiers.ScatterPlot, Resources.ScatterPlot },
            { VisualTypeIdentifiers.ScatterPlot3D, Resources.ScatterPlot3D },
            { VisualTypeIdentifiers.SparklineMiniatureVisualization, Resources.GraphicalTable },
            { VisualTypeIdentifiers.SummaryTable, Resources.SummaryTable },
            { VisualTypeIdentifiers.Table, Resources.Table },
            { VisualTypeIdentifiers.Treemap, Resources.Treemap },
            { VisualTypeIdentifiers.WaterfallChart, Resources.WaterfallChart },
            { VisualTypeIdentifiers.WebFeatureLayerVisualization, Resources.MapChartFeatureLayer },
            { VisualTypeIdentifiers.WebMarkerLayerVisualization, Resources.MapChartMarkerLayer },
            { VisualTypeIdentifiers.TextArea, Resources.TextArea },
            { VisualTypeIdentifiers.PredictiveModelSummaryArea, Resources.TextArea },
            { VisualTypeIdentifiers.DiagnosticVisualizationsListArea, Resources.TextArea },
            { VisualTypeIdentifiers.HtmlTextArea, Resources.TextArea },
            { PanelTypeIdentifiers.CollaborationPanel, Resources.CollaborationPanel },
            { PanelTypeIdentifiers.FilterPanel, Resources.FilterPanelImage },
            { PanelTypeIdentifiers.ListsPanel, Resources.PortfolioPanel },
            { Elteno.Dxp.Application.Predictives.AnalyticModelsPanelIdentifiers.AnalyticModelsPanel, Resources.predictives_analytic_models_panel },
            { PanelTypeIdentifiers.BookmarkPanel2, Resources.BookmarkPanel },
            { PanelTypeIdentifiers.DataPanel, Resources.DataPanel },
            { PanelTypeIdentifiers.DetailsOnDemandPanel, Resources.DetailsOnDemandImage },
            { PanelTypeIdentifiers.TagPanel, Resources.TagPanelImage },
            { FilterTypeIdentifiers.CheckBoxHierarchyFilter, Resources.HierarchyFilter },
            { FilterTypeIdentifiers.CheckBoxFilter, Resources.CheckBoxFilter },
            { FilterTypeIdentifiers.ItemFilter, Resources.ItemFilter },
            { FilterTypeIdentifiers.ListBoxFilter, Resources.ListBoxFilter },
            { FilterTypeIdentifiers.RadioButtonFilter, Resources.RadioButtonFilter },
            { FilterTypeIdentifiers.RangeFilter, Resources.RangeFilter },
            { FilterTypeIdentifiers.TextFilter, Resources.TextFilter }
        };

        /// <summary>
        /// Gets the icon for a <see cref="VisualFactory"/>.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <returns>The icon.</returns>
        public static Image GetIcon(this VisualFactory factory)
        {
            // A miss leaves image null, which selects the factory's own image below. A table entry
            // always wins, so listing an identifier here replaces whatever the factory supplies.
            typeIdToImage.TryGetValue(factory.TypeId, out Image image);
            // Images from the table are stored once, so every caller gets the same Image object
            // for a listed type. Unlisted types are converted again on each call.
            return image ?? factory.Image.ConvertToSystemDrawing(false);
        }

        /// <summary>
        /// Gets the icon for a <see cref="PanelFactory"/>.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <returns>The icon.</returns>
        public static Image GetIcon(this PanelFactory factory)
        {
            // Same lookup and fallback as the visual overload, sharing the one table with visuals
            // and filters.
            typeIdToImage.TryGetValue(factory.TypeId, out Image image);
            return image ?? factory.Image.ConvertToSystemDrawing(false);
        }

        /// <summary>
        /// Gets the icon for a <see cref="IFilterAddIn"/>.
        /// </summary>
        /// <param name="factory">The filter add-in.</param>
        /// <returns>The icon, or null if none is known.</returns>
        public static Image GetIcon(this IFilterAddIn factory)
        {
            // There is no fallback here: a filter without an entry yields null, so callers must
            // handle a missing icon.
            typeIdToImage.TryGetValue(factory.TypeId, out Image image);
            return image;
        }

        /// <summary>
        /// The icon of one component of a bookmark, or null when the component has none.
        /// </summary>
        public static Image GetIcon(this BookmarkComponentFlags component)
        {
            // Only an exact single flag matches. A value combining several flags falls to the
            // default and returns null.
            switch (component)
            {
                case BookmarkComponentFlags.ActivePage:
                    return Resources.ActionLinkSpecificPageImage;
                case BookmarkComponentFlags.ActiveVisual:
                    return Resources.UnknownVisual;
                case BookmarkComponentFlags.PageConfiguration:
                    return Resources.ActionLinkPages;
                case BookmarkComponentFlags.FilterSettings:
                    return Resources.FilterFilterImage;
                case BookmarkComponentFlags.FilterOrganization:
                    return Resources.FilterFolderImage;
                case BookmarkComponentFlags.Properties:
                    return Resources.PropertyControlIcon16x16;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The icon of a bookmark: one for public bookmarks and one for private ones.
        /// </summary>
        public static Image GetIcon(this Elteno.Dxp.Application.AnalyticItems.Bookmark bookmark)
        {
            // Public bookmarks get one image and all others the private one, whatever their other
            // properties.
            return bookmark.IsPublic ? Resources.PublicBookmark : Resources.PrivateBookmark;
        }
    }
}
