/*
 * Base class for one rendered miniature cell. Its tooltip text, marked flag and pixel size are
 * fixed at construction. Subclasses supply a details string and draw the cell into given bounds,
 * and may add a JSON render bundle, which is empty by default.
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    internal abstract class MiniatureVisualizationCell
    {
        private readonly bool isMarked;
        private readonly Size size;
        private readonly string toolTipValue;
        protected MiniatureVisualizationCell(string toolTipValue, bool isMarked, Size size)
        {
            this.toolTipValue = toolTipValue;
            this.isMarked = isMarked;
            this.size = size;
        }

        /// <summary>
        /// A cell with an empty size never reports an image, whatever HasImageCore returns.
        /// Otherwise the subclass decides, and the default is true.
        /// </summary>
        public bool HasImage => Size.IsEmpty ? false : HasImageCore();

        public bool IsMarked => isMarked;

        public Size Size => size;

        public string ToolTipValue => toolTipValue;

        public abstract string GetDetails();

        public virtual JsonBundle GetRenderBundle(MiniatureVisualization model, Box box) => new JsonBundle();

        public abstract void Render(MiniatureVisualization model, SfGraphics graphics, Rectangle bounds, SfMatrix transform,
            RenderPurpose renderPurpose);

        protected virtual bool HasImageCore() => true;
    }
}
