using System;
using System.Drawing;

using Elteno.Dxp.Application;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Tasks.Implementation
{
    /// <summary>
    /// Type which holds a page and a visual that together form a PageAndVisual.  Provides access
    /// to properties that are useful when selecting page and visual.
    /// </summary>
    class PageAndVisual
    {
        //
        // Fields
        //

        private readonly Page page;
        /// <summary>
        /// The page is kept beside the visual because the display name and the visual's bounds both
        /// depend on it.
        /// </summary>
        private readonly Visual visual;

        //
        // Construction
        //

        /// <summary>
        /// Constructs an instance that holds the specified page and visual.
        /// </summary>
        public PageAndVisual(Page page, Visual visual)
        {
            this.page = page;
            this.visual = visual;
        }

        //
        // Properties
        //

        /// <summary>
        /// The visual.
        /// </summary>
        public Visual Visual
        {
            get { return visual; }
        }

        /// <summary>
        /// The ID for this PageAndVisual.
        /// </summary>
        public Guid Id
        {
            get { return visual.Id; }
        }

        /// <summary>
        /// The display name of the visual.
        /// </summary>
        public String DisplayName
        {
            get
            {
                return Common.CreateVisualDisplayName(page, visual);
            }
        }

        /// <summary>
        /// Gets the size of the visual.
        /// </summary>
        /// <param name="visualizationAreaSize">The size of the visualization area. Only visuals filling all the available space will be correctly calculated.</param>
        /// <returns>The size of the visual.</returns>
        public Size CalculateVisualSize(Size visualizationAreaSize)
        {
            // The bounds come from a rectangle placed at the origin with the given size, so only
            // the Size of the result is used.
            return this.page.GetVisualBounds(this.visual, new Rectangle(new Point(0, 0), visualizationAreaSize)).Size;
        }
    }
}
