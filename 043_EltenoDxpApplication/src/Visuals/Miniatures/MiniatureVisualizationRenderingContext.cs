/*
 * Immutable pairing of a cell size with margins that together set how large a miniature image is;
 * value equality on both lets a producer tell whether a new job is needed.
 */
namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Indicates how the cell should be rendered.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class MiniatureVisualizationRenderingContext
    {
        private readonly System.Drawing.Size cellSize;
        private readonly Margins margins;

        public MiniatureVisualizationRenderingContext(
            System.Drawing.Size cellSize,
            Margins margins)
        {
            this.cellSize = cellSize;
            this.margins = margins;
        }
        
        public System.Drawing.Size GetImageSize()
        {
            return this.GetImageSize(this.cellSize.Width);
        }

        public System.Drawing.Size GetImageSize(int subColumnWidth)
        {
            // Margins are subtracted and each side is clamped to at least 1; for example, width 50
            // with horizontal margins of 60 gives 1 rather than -10.
            int width = Math.Max(1, subColumnWidth - this.margins.Horizontal);
            int height = Math.Max(1, this.cellSize.Height - this.margins.Vertical);
            return new System.Drawing.Size(width, height);
        }

        public override int GetHashCode()
        {
            // Built from both fields, so contexts that are equal under Equals also hash alike.
            return this.cellSize.GetHashCode() * (37 * this.margins.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            MiniatureVisualizationRenderingContext context =
                obj as MiniatureVisualizationRenderingContext;

            if (context == null)
            {
                return false;
            }
            // Two separately built contexts with the same size and margins compare equal; null or
            // any other type gives false.
            return cellSize.Equals(context.cellSize) &&
                margins.Equals(context.margins);
        }
    }
}
