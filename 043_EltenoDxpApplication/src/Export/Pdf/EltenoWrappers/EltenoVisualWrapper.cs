/*
 * Export-side adapter for one page visual, giving its identity, type id, title, location,
 * rendering and a typed As<T> conversion. As<T> casts the underlying visual to the kind that
 * matches T and returns a new specialised wrapper. It returns null when the visual is not of that
 * kind and throws for any other T. The Visual property hands the raw visual to code inside the
 * assembly, such as page-level bound computations.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wraps <see cref="Visual" />.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoVisualWrapper : EltenoDocumentNodeWrapper, IEltenoVisual
    {
        /// <summary>
        ///     The wrapped visual.
        /// </summary>
        private readonly Visual visual;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoVisualWrapper" /> class.
        /// </summary>
        /// <param name="visual">Visual to wrap.</param>
        public EltenoVisualWrapper(Visual visual)
            : base(visual)
        {
            this.visual = visual;
        }

        /// <inheritdoc />
        public Guid Id
        {
            get
            {
                return this.visual.Id;
            }
        }

        /// <inheritdoc />
        public IEltenoTypeIdentifier TypeId
        {
            get
            {
                // A new type identifier wrapper is created on each read; those wrappers compare by
                // Name, so two reads still compare equal with == or Equals.
                return new EltenoTypeIdentifierWrapper(this.visual.TypeId);
            }
        }

        /// <inheritdoc />
        public string Title
        {
            get { return this.visual.Title; }
        }

        /// <summary>
        ///     Gets the wrapped visual.
        /// </summary>
        public Visual Visual
        {
            get { return this.visual; }
        }

        /// <inheritdoc />
        public Point Location
        {
            get
            {
                // The location needs the owning page; a visual with no Page ancestor gets
                // Point.Empty.
                var page = this.visual.Context.GetAncestor<Page>();

                if (page != null)
                {
                    // Bounds are laid out in a fixed 1000 by 1000 rectangle at the origin, so
                    // Location is relative to that rectangle and not to any actual export area.
                    return page.GetVisualBounds(this.visual, new Rectangle(0, 0, 1000, 1000)).Location;
                }

                return Point.Empty;
            }
        }

        /// <inheritdoc />
        public void Render(SfGraphics graphics, Rectangle bounds)
        {
            // Unlike RenderAnnotations, this call passes no render purpose.
            this.visual.RenderObsoleteDoNotUse(graphics, bounds);
        }

        /// <inheritdoc />
        public void RenderAnnotations(SfGraphics graphics, Rectangle bounds)
        {
            AnnotationsExport.RenderAnnotations(this.visual, graphics, bounds, RenderPurpose.Export);
        }

        /// <inheritdoc />
        public T As<T>() where T : class
        {
            // T is compared by exact type, so it must be one of the six listed interfaces;
            // IEltenoVisual or a concrete wrapper class reaches the ArgumentException.
            if (typeof(T) == typeof(IEltenoVisualization))
            {
                var visualization = visual.As<Visualization>();
                if (visualization == null)
                {
                    // The Visualization and Trellis branches return null when the visual is not of
                    // that kind. The table branches below do the same.
                    return null;
                }

                // The as cast succeeds here because T is exactly IEltenoVisualization, which the
                // wrapper implements.
                return new EltenoVisualizationWrapper(visualization) as T;
            }
            else if (typeof(T) == typeof(IEltenoTrellisVisualization))
            {
                var trellisVisualization = visual.As<TrellisVisualization>();
                if (trellisVisualization == null)
                {
                    return null;
                }

                return new EltenoTrellisVisualizationWrapper(trellisVisualization) as T;
            }
            else if (typeof(T) == typeof(IEltenoSummaryTable))
            {
                // Because each branch matches on T alone, asking a graphical table for
                // IEltenoVisualization yields a plain visualization wrapper and not the
                // graphical-table one.
                var summaryTable = visual.As<SummaryTable>();
                return summaryTable == null ? null : new EltenoSummaryTableWrapper(summaryTable) as T;
            }
            else if (typeof(T) == typeof(IEltenoTablePlotBase))
            {
                var tablePlotBase = visual.As<TablePlotBase>();
                return tablePlotBase == null ? null : new EltenoTablePlotBaseWrapper(tablePlotBase) as T;
            }
            else if (typeof(T) == typeof(IEltenoCrossTablePlot))
            {
                var crossTablePlot = visual.As<CrossTablePlot>();
                return crossTablePlot == null ? null : new EltenoCrossTablePlotWrapper(crossTablePlot) as T;
            }
            else if (typeof(T) == typeof(IEltenoGraphicalTablePlot))
            {
                var graphicalTable = visual.As<GraphicalTable>();
                return graphicalTable == null ? null : new EltenoGraphicalTablePlotWrapper(graphicalTable) as T;
            }
            else
            {
                // Reached for any T not matched above, even when the visual itself is of a known
                // kind.
                throw new ArgumentException("Type is not supported!");
            }
        }
    }
}
