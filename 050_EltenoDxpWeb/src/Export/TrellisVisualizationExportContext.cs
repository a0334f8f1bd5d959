/*
 * Exports a trellis visualization as one sheet element per trellis page when it has more than one
 * page, and as a single element otherwise. Unfold reports true only for multi-page trellises and
 * null otherwise, matching the branch taken in UnfoldVisualCore.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System.Collections.Generic;

namespace Elteno.Dxp.Web.Export
{
    /// <summary>
    /// Represents the context for exporting a trellis visualization
    /// to a portable format such as HTML.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class TrellisVisualizationExportContext<T> : VisualizationExportContext<T> where T : TrellisVisualization
    {
        /// <summary>
        /// Creates a new instance of <see cref="TrellisVisualizationExportContext{T}"/> based on the specified visualization.
        /// </summary>
        /// <param name="visualization">visualization</param>
        protected TrellisVisualizationExportContext(T visualization) : base(visualization) { }

        /// <inheritdoc/>
        public override bool SupportsTrellis => true;

        /// <inheritdoc/>
        protected override bool? Unfold => Model.Trellis.PageCount > 1 ? true : null;

        /// <inheritdoc/>
        protected override IEnumerable<ExportSheetElement> UnfoldVisualCore(ExportSettings exportSettings, Box visualizationAreaBox, string cssJson, ExportSheetSettings sheetSettings)
        {
            // A PageCount of 1 or less takes the else branch below, so a single-page or empty
            // trellis still yields exactly one element.
            if (Model.Trellis.PageCount > 1)
            {
                // For a PageCount of 3 this yields three elements with page indexes 0, 1 and 2.
                // Each has its own snapshot of the visual but the same box and export settings.
                for (int pageIndex = 0; pageIndex < Model.Trellis.PageCount; pageIndex++)
                {
                    yield return new ExportSheetSingleVisualElement(
                      snapshot: Snapshot<Visual>.CreateFromSnapshotNode(Model.Visual),
                      box: visualizationAreaBox,
                      settings: exportSettings,
                      trellisPageIndex: pageIndex);
                }
            }
            else
            {
                // A page index of -1 is passed here instead of a real page index, which keeps this
                // single element apart from the first page of a paged trellis.
                yield return new ExportSheetSingleVisualElement(
                    snapshot: Snapshot<Visual>.CreateFromSnapshotNode(Model.Visual),
                    box: visualizationAreaBox,
                    settings: exportSettings,
                    trellisPageIndex: -1);
            }
        }
    }
}
