/*
 * Supplies a TablePlot's internal table layout, building it on first access and caching it until
 * the plot signals a re-render. The cache reset is only wired up when the handle's node is the
 * live node. Otherwise the cached layout stays until disposal.
 */
using System;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Tables
{
    /// <summary>
    /// A layout-style class for a TablePlot. This is responsible for creating the <see cref="P:Elteno.Dxp.Application.Visuals.Tables.TablePlotLayout.LayoutInternal" />.
    /// When the document is rendered on the client, the <see cref="P:Elteno.Dxp.Application.Visuals.Tables.TablePlotLayout.LayoutInternal" /> is providing the rendering information.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class TablePlotLayout : TablePlotBaseLayout
    {
        private readonly DocumentNodeHandle<TablePlot> plotHandle;
        private TableLayoutInternal layoutInternal;
        private ExternalEventManager eventManager;
        private readonly AsyncRenderingHelper asyncRenderingHelper;

        public TablePlotLayout(TablePlot plot) : base(plot)
        {
            asyncRenderingHelper = new AsyncRenderingHelper();
            plotHandle = new DocumentNodeHandle<TablePlot>(plot);

            // Only the live plot subscribes to its render trigger. Each trigger drops the cached
            // layout so that the next read rebuilds it.
            if (plotHandle.Node.Equals(plotHandle.LiveNode))
            {
                eventManager = new ExternalEventManager();
                eventManager.AddEventHandler(() => layoutInternal = null, plot.GetRenderTrigger());
            }
        }

        internal override TableLayoutInternal LayoutInternal
        {
            get
            {
                if (layoutInternal == null)
                {
                    TablePlot plot = plotHandle.Node;
                    // The container box carries every class of the plot, so cell boxes created
                    // under it pick up class-based styling.
                    Box containerBox = Box.CreatePath(ContainmentModel.VisualContent, plot);
                    foreach (string className in plot.EnumerateClassesCore())
                    {
                        containerBox.AddClass(className);
                    }

                    layoutInternal = new TablePlotLayoutInternal(plot, asyncRenderingHelper, containerBox, TablePlotLayoutInternal.CreateDefaultLayoutOptions(plot), new TableBoxCache());
                }

                return layoutInternal;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The cache is cleared on both dispose paths, while the event manager and rendering
            // helper are released only when disposing is true.
            layoutInternal = null;
            if (disposing)
            {
                if (eventManager != null)
                {
                    eventManager.Dispose();
                    eventManager = null;
                }
                asyncRenderingHelper?.Dispose();
            }
        }
    }
}
