using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Manages the visualization of layers in a plot.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class Plot2dLayerManager
    {
        private List<IEnumerable<IPlot2dLayer>> layerProviders;

        /// <summary>
        /// Plot2dLayerManager constructor.
        /// </summary>
        public Plot2dLayerManager()
        {
            layerProviders = new List<IEnumerable<IPlot2dLayer>>();
        }

        /// <summary>
        /// Adds a new layer provider.
        /// </summary>
        /// <param name="provider">The new layer provider.</param>
        public void AddNewLayerProvider(IEnumerable<IPlot2dLayer> provider)
        {
            layerProviders.Add(provider);
        }

        /// <summary>
        /// Gets an iterator over the layers managed, back to front.
        /// </summary>
        /// <returns>An iterator over the layers managed, back to front.</returns>
        public IEnumerable<IPlot2dLayer> GetBackToFront()
        {
            // First simply concatenate all layer enumerables.
            foreach (IEnumerable<IPlot2dLayer> provider in layerProviders)
            {
                foreach (IPlot2dLayer layer in provider)
                {
                    yield return layer;
                }
            }
        }

        /// <summary>
        /// Gets an iterator over the layers managed, front to back.
        /// </summary>
        /// <returns>An iterator over the layers managed, front to back.</returns>
        public IEnumerable<IPlot2dLayer> GetFrontToBack()
        {
            // A snapshot is taken so that the order can be reversed. Later changes to the
            // providers are not reflected in the returned list.
            List<IPlot2dLayer> layers = new List<IPlot2dLayer>();
            layers.AddRange(this.GetBackToFront());

            layers.Reverse();
            return layers;
        }

        internal void LayoutPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel, LayerType layerType)
        {            
            // Layers of other types are skipped. Matching layers run back to front, so later
            // layers act after, and draw over, earlier ones.
            foreach (IPlot2dLayer layer in GetBackToFront())
            {
                if (layer.LayerType == layerType)
                    layer.OnLayoutPanel(context, ctx, panel);
            }
        }

        /// <summary>
        /// Renders the provided panel using layers.
        /// </summary>
        /// <param name="context">The Plot2dViewContext.</param>
        /// <param name="ctx">The Plot2dRenderContext.</param>
        /// <param name="panel">The panel.</param>
        /// <param name="type"> The layer type to be rendered.</param>
        public void RenderPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel, LayerType type)
        {
            foreach (IPlot2dLayer layer in GetBackToFront())
            {
                if(layer.LayerType == type)
                layer.OnRenderPanel(context, ctx, panel);
            }
        }

        internal void RenderLabels(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel, LayerType type)
        {
            foreach (IPlot2dLayer layer in GetBackToFront())
            {
                if (layer.LayerType == type)
                    layer.OnRenderPanelLabels(context, ctx, panel);
            }
        }

        internal void PickPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo, LayerType layerType)
        {
            foreach (IPlot2dLayer layer in GetBackToFront())
            {
                if(layer.LayerType == layerType)
                layer.OnPickPanel(context, ctx, panel, pickInfo);
            }
        }
    }
}
