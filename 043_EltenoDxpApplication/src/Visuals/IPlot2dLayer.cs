using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A layer drawn in the plotting area of a <see cref="Plot2d"/> instance. Layers perform the actual work of
    /// rendering visualizations.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IPlot2dLayer
    {
        /// <summary>
        /// Gets the layer type.
        /// </summary>
        LayerType LayerType { get; }

        /// <summary>
        /// Invoked when the plot panel is being validated and layouted. Layouting primarily entails measuring the size
        /// that should be allocated for labels.
        /// </summary>
        /// <param name="context">The visualization this layer is drawn in.</param>
        /// <param name="ctx">The current rendering context.</param>
        /// <param name="panel">The associated plot panel.</param>
        void OnLayoutPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel);

        /// <summary>
        /// Invoked when the plot panel is being rendered. This method should only draw non-text primitives.
        /// </summary>
        /// <param name="context">The visualization this layer is drawn in.</param>
        /// <param name="ctx">The current rendering context.</param>
        /// <param name="panel">The associated plot panel.</param>
        void OnRenderPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel);

        /// <summary>
        /// Invoked when the plot panel has been rendered. This method renders text.
        /// </summary>
        /// <param name="context">The visualization this layer is drawn in.</param>
        /// <param name="ctx">The current rendering context.</param>
        /// <param name="panel">The associated plot panel.</param>
        void OnRenderPanelLabels(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel);

        /// <summary>
        /// Invoked when <see cref="Plot2dView.Pick(Elteno.Dxp.Application.Visuals.Components.Plot2dPanel, Plot2dPickInfo)"/> is executed. Layers are queried
        /// in the ordering they are in the view.
        /// </summary>
        /// <param name="context">The visualization this layer is drawn in.</param>
        /// <param name="ctx">The current rendering context.</param>
        /// <param name="panel">The associated panel.</param>
        /// <param name="pickInfo">Information about the pick. If the pick succeeds it is the responsibility of
        /// the pick implementor to update the values in this instance.</param>
        void OnPickPanel(Plot2dViewContext context, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo);

        /// <summary>
        /// Gets whether this layer is valid in its current state, i.e. whether the associated visualization has
        /// data tables and markings present.
        /// </summary>
        bool Valid { get; }
    }
}
