using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Layout
{
    /// <summary>
    /// Arranges the visualizations of a page in one of the automatic tile modes, in the order of the
    /// page's visual panels, and tells whether they fit in a visualization area of a given size.
    /// </summary>
    internal sealed class LayoutArranger
    {
        private readonly Page page;
        private readonly Size visualizationAreaSize;

        /// <summary>
        /// Creates an arranger for the page shown in an area of the given size.
        /// </summary>
        internal LayoutArranger(Page page, Size visualizationAreaSize)
        {
            Robustness.ValidateArgumentNotNull("page", page);
            this.page = page;
            this.visualizationAreaSize = visualizationAreaSize;
        }

        /// <summary>
        /// Tells whether every visualization keeps at least <see cref="VisualPanel.MinSpan"/> in both
        /// directions when arranged in the tile mode.
        /// </summary>
        internal bool CanFit(TileMode tileMode)
        {
            int count = page.VisualPanels.Count;
            if (count == 0)
            {
                return false;
            }

            int columns;
            int rows;
            GetGrid(tileMode, count, out columns, out rows);
            return Fits(visualizationAreaSize.Width, columns) && Fits(visualizationAreaSize.Height, rows);
        }

        /// <summary>
        /// Replaces the page layout by the tile mode: side by side (horizontally), stacked
        /// (vertically), in an even grid, or in an even grid with the active visualization maximized.
        /// </summary>
        internal void ApplyLayout(TileMode tileMode)
        {
            var visuals = new List<Visual>();
            foreach (VisualPanel visualPanel in page.VisualPanels)
            {
                visuals.Add(visualPanel.Visual);
            }

            if (visuals.Count == 0)
            {
                return;
            }

            int columns;
            int rows;
            GetGrid(tileMode, visuals.Count, out columns, out rows);

            var definition = new LayoutDefinition();
            definition.BeginStackedSection();
            for (int row = 0; row < rows; row++)
            {
                definition.BeginSideBySideSection();
                for (int column = 0; column < columns; column++)
                {
                    int index = (row * columns) + column;
                    if (index < visuals.Count)
                    {
                        definition.Add(visuals[index]);
                    }
                }

                definition.EndSection();
            }

            definition.EndSection();
            LayoutBuilder.ApplyLayout(page, definition);

            if (tileMode == TileMode.Maximize)
            {
                page.ShowActiveVisualMaximized = true;
            }
        }

        private static void GetGrid(TileMode tileMode, int count, out int columns, out int rows)
        {
            switch (tileMode)
            {
                case TileMode.Horizontally:
                    columns = count;
                    rows = 1;
                    break;
                case TileMode.Vertically:
                    columns = 1;
                    rows = count;
                    break;
                default:
                    columns = (int)Math.Ceiling(Math.Sqrt(count));
                    rows = (int)Math.Ceiling(count / (double)columns);
                    break;
            }
        }

        private static bool Fits(int length, int parts)
        {
            return (parts * VisualPanel.MinSpan) + ((parts - 1) * SplitterModel.SplitterThickness) <= length;
        }
    }
}
