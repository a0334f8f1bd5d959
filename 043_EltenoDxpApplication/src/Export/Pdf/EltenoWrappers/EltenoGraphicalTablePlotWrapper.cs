/*
 * Adapts a graphical table for export by exposing its row axis, whether its row axis selector is
 * shown, and its row axis export text. It also builds table layouts for it. A caller first gets a
 * cell producer collection from CreateCellProducders, which is built from the table's columns. The
 * caller then passes that collection to CreateLayout, which combines it with a visual-content box
 * path and default layout options.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wraps <see cref="GraphicalTable" />.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class EltenoGraphicalTablePlotWrapper : EltenoVisualizationWrapper, IEltenoGraphicalTablePlot
    {
        /// <summary>
        /// Typed reference to the same object given to the base class, so graphical-table members
        /// need no cast.
        /// </summary>
        private readonly GraphicalTable graphicalTablePlot;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoGraphicalTablePlotWrapper" /> class.
        /// </summary>
        /// <param name="graphicalTablePlot">Gtaphical Table to wrap.</param>
        public EltenoGraphicalTablePlotWrapper(GraphicalTable graphicalTablePlot)
            : base(graphicalTablePlot)
        {
            this.graphicalTablePlot = graphicalTablePlot;
        }

        /// <inheritdoc />
        public IEltenoAxis RowAxis
        {
            get { return new EltenoAxisWrapper(this.graphicalTablePlot.RowAxis); }
        }

        /// <inheritdoc />
        public bool ShowAxisSelectors
        {
            // Only the row axis selector setting is reported; no other axis is consulted.
            get { return this.graphicalTablePlot.ShowRowAxisSelector; }
        }

        /// <inheritdoc />
        public string RowAxisTextForExport
        {
            get { return this.graphicalTablePlot.RowAxisTextForExport; }
        }

        /// <inheritdoc />
        public IEltenoTableLayout CreateLayout(MiniatureVisualizationCellProducerCollection cellProducers)
        {
            // The layout is placed inside a box path built for this table under the visual-content
            // containment model.
            Box box = Box.CreatePath(ContainmentModel.VisualContent, this.graphicalTablePlot);
            // The returned wrapper owns the new layout and disposes it on Dispose when the layout
            // is disposable.
            return new EltenoTableLayoutWrapper(new GraphicalTableLayout(this.graphicalTablePlot, cellProducers, box, GraphicalTableLayout.CreateDefaultLayoutOptions(this.graphicalTablePlot, true, true, true, 10000)));
        }

        /// <inheritdoc />
        public MiniatureVisualizationCellProducerCollection CreateCellProducders()
        {
            // Producers reflect the columns at the time of the call, so create them right before
            // CreateLayout.
            return new MiniatureVisualizationCellProducerCollection(this.graphicalTablePlot.Columns);
        }
    }
}
