/*
 * Base for a typed miniature cell that draws itself for a model of type T. GetImageBytes,
 * GetImageBase64 and the public Render override each get the RenderManager from the model's
 * context, set up a target, and call the protected Render hook that subclasses override to do the
 * drawing. The public override casts the untyped model to T before calling the hook. ToJson
 * returns an empty bundle unless overridden.
 */
namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.Visuals.Styles;
    using Elteno.Dxp.Drawing;
    using Elteno.Dxp.Framework.Styles;
    using Elteno.Dxp.Json;

    internal abstract class MiniatureVisualizationCell<T> : MiniatureVisualizationCell
        where T : MiniatureVisualization
    {
        protected MiniatureVisualizationCell(
            string toolTipValue,
            bool isMarked,
            System.Drawing.Size imageSize)
            : base(toolTipValue, isMarked, imageSize)
        {
        }

        public byte[] GetImageBytes(T model, Box containerBox)
        {
            // Cells without an image return null instead of rendering.
            if (!this.HasImage)
            {
                return null;
            }

            RenderManager renderManager = model.Context.GetService<RenderManager>();

            // A null box falls back to the visual-content box of the model.
            if (containerBox == null)
            {
                containerBox = Box.CreatePath(ContainmentModel.VisualContent, model);
            }

            // The cell's stored Size sets the PNG dimensions, and the hook is called with no
            // transform.
            return renderManager.RenderPngBytes(this.Size.Width, this.Size.Height, containerBox,
                ctx => this.Render(model, ctx, null, containerBox));
        }

        /// <summary>
        /// Works like GetImageBytes but returns the PNG as base64 text; the bitmap is disposed once
        /// it has been encoded.
        /// </summary>
        public string GetImageBase64(T model, Box containerBox)
        {
            if(!this.HasImage)
            {
                return null;
            }

            RenderManager renderManager = model.Context.GetService<RenderManager>();
            using (SfBitmap bitmap = renderManager.RenderBitmap(this.Size.Width, this.Size.Height, containerBox,
                ctx => this.Render(model, ctx, null, containerBox)))
            {
                return bitmap.ToPngBase64String();
            }
        }

        public virtual JsonBundle ToJson(T model, Box box)
        {
            return new JsonBundle();
        }

        public override void Render(MiniatureVisualization model, SfGraphics graphics,
          System.Drawing.Rectangle bounds,
          SfMatrix transform,
          RenderPurpose renderPurpose)
        {
            if (!this.HasImage)
            {
                return;
            }

            RenderManager renderManager = model.Context.GetService<RenderManager>();

            // The integer bounds become a float rectangle that serves both as the drawing area and
            // as the clip.
            var rect = new System.Drawing.RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height);

            Box containerBox = Box.CreatePath(ContainmentModel.VisualContent, model);
            using (RenderContext ctx = renderManager.CreateContext(graphics, rect, renderPurpose))
            using (ctx.UseClip(rect))
            {
                // The cast throws if the model passed in is not a T.
                this.Render((T)model, ctx, transform, containerBox);
            }
        }

        /// <summary>
        /// Draws nothing by default.
        /// </summary>
        protected virtual void Render(T model,
            RenderContext ctx,
            SfMatrix transform,
            Box containerBox)
        {
        }

        protected virtual void PopulateBundle(JsonBundle bundle, SparklineMiniatureVisualization model, SfMatrix transform, Box containerBox)
        {
        }
    }
}
