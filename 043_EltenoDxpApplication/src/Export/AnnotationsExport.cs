/*
 * Renders annotation text boxes, either drawn over an exported page or visual, or on their own as
 * a bitmap, metafile or PNG file. Each path gets a RenderManager from the node's context, opens a
 * render context on the target graphics, and draws a StyledTextBox built from the annotation's
 * content and its custom style text. When a page or visual is rendered, each box is placed by the
 * annotation's location inside the given bounds. The standalone paths size the box with
 * CreateTextBox and draw it at the origin of a surface of exactly that size. If no RenderManager
 * is found, nothing is drawn.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Styles;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Export
{
    internal class AnnotationsExport
    {
        #region API methods

        /// <summary>
        /// Draws all annotations to provided graphics
        /// </summary>
        /// <param name="page">Page to be exported</param>
        /// <param name="graphics">Where to draw to</param>
        public static void RenderAnnotations(Page page, SfGraphics graphics, RectangleF visualizationAreaBounds, IDictionary<Visual, Rectangle> visualBounds, RenderPurpose renderPurpose)
        {
            // Pages without annotations skip the context lookups and never open a render context.
            if (!page.HasAnnotations)
                return;

            // The ancestor document supplies the style sheet that each annotation's custom style
            // text is layered over.
            var document = page.Context.GetAncestor<Document>();

            var renderManager = page.Context.GetService<RenderManager>();
            if(renderManager != null)
            {
                using (var ctx = renderManager.CreateContext(graphics, visualizationAreaBounds, renderPurpose))
                {
                    // Each annotation is placed within the bounds of the visual it belongs to, so
                    // visualBounds must hold an entry for every visual that has annotations, or
                    // the dictionary indexer throws KeyNotFoundException. All annotations share
                    // one render context, which is disposed after the last one is drawn.
                    page.ForEachAnnotation((visual, annotation) => RenderAnnotation(ctx, annotation, visualBounds[visual], document));
                }
            }

        }

        /// <summary>
        /// Draws all annotations to provided graphics
        /// </summary>
        public static void RenderAnnotations(Visual visual, SfGraphics graphics, Rectangle visualBounds, RenderPurpose renderPurpose)
        {
            // Returns early when the visual has no annotations or annotations are hidden.
            // Other cases go on, and minimized annotations are skipped one at a time.
            if (visual.Annotations.Count == 0 || !visual.ShowAnnotations)
                return;

            var document = visual.Context.GetAncestor<Document>();

            var renderManager = visual.Context.GetService<RenderManager>();
            if (renderManager != null)
            {
                // The render area here is the visual's own bounds rather than a whole
                // visualization area, and those same bounds place every annotation.
                using (var ctx = renderManager.CreateContext(graphics, visualBounds, renderPurpose))
                {
                    visual.ForEachAnnotation(annotation => RenderAnnotation(ctx, annotation, visualBounds, document));
                }
            }
        }
        #endregion


        /// <summary>
        /// Draws one annotation into a new bitmap exactly as large as its measured text box. The
        /// caller owns the returned bitmap and must dispose it. Returns null when the context has
        /// no RenderManager.
        /// </summary>
        public static SfBitmap RenderAnnotation(Annotation annotation, RenderPurpose renderPurpose)
        {
            var renderManager = annotation.Context.GetService<RenderManager>();
            if (renderManager != null)
            {
                var textBox = CreateTextBox(renderManager, annotation);
                Rectangle bounds = textBox.Bounds;
                var image = new SfBitmap(bounds.Width, bounds.Height);
                using (SfGraphics graphics = SfGraphics.FromImage(image))
                {
                    var renderArea = new RectangleF(0, 0, bounds.Width, bounds.Height);
                    using (var ctx = renderManager.CreateContext(graphics, renderArea, renderPurpose))
                    {
                        textBox.Render(ctx);
                    }
                }
                return image;
            }

            return null;
        }


        /// <summary>
        /// Writes one annotation to filePath and reports the size and format written. When the Skia
        /// backend is available it records an EMF metafile of the text box size; otherwise it
        /// renders a bitmap and saves it as PNG. Without a RenderManager, no file is written and
        /// the result is Size.Empty with Png.
        /// </summary>
        public static (Size imageSize, SfImageFormat format) RenderAnnotationToMetafileWithPngFallback(string filePath, Annotation annotation)
        {
            var renderManager = annotation.Context.GetService<RenderManager>();
            if (renderManager == null)
            {
                return (Size.Empty, SfImageFormat.Png);
            }

            var textBox = CreateTextBox(renderManager, annotation);
            Rectangle bounds = textBox.Bounds;
            if (GraphicsFactory.IsBackendSupported(GraphicsBackend.Skia))
            {
                using (GraphicsFactory.UseImplementation(GraphicsBackend.Skia))
                {
                    SfMetafile metafile = PrintAndExportHelper.CreateMetafile(filePath, bounds.Size, out SfGraphics graphics);
                    using (metafile)
                    {
                        var textBoxBounds = new RectangleF(0, 0, bounds.Width, bounds.Height);
                        using (var ctx = renderManager.CreateContext(graphics, textBoxBounds, RenderPurpose.Export))
                        {
                            textBox.Render(ctx);
                        }

                        // The graphics is flushed and disposed inside the metafile's using block,
                        // so all drawing is finished before the metafile itself is disposed.
                        graphics.Flush();
                        graphics.Dispose();
                    }

                    return (bounds.Size, SfImageFormat.Emf);
                }
            }
            else
            {
                using (SfBitmap image = new SfBitmap(bounds.Size.Width, bounds.Size.Height))
                {
                    using (SfGraphics graphics = SfGraphics.FromImage(image))
                    {
                        var textBoxBounds = new RectangleF(0, 0, bounds.Width, bounds.Height);
                        using (var ctx = renderManager.CreateContext(graphics, textBoxBounds, RenderPurpose.Export))
                        {
                            textBox.Render(ctx);
                        }
                    }

                    image.Save(filePath, SfImageFormat.Png);
                    return (image.Size, SfImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Builds the annotation's text box with bounds at the origin: the width is
        /// annotation.Width and the height is the preferred height for that width. The 1x1 bitmap
        /// and 100x100 render area exist only to give GetPreferredHeight a context for measuring,
        /// and are disposed on return.
        /// </summary>
        private static StyledTextBox CreateTextBox(RenderManager renderManager, Annotation annotation)
        {
            Document document = annotation.Context.GetAncestor<Document>();
            var box = new Box(ContainmentModel.Annotation, document.StyleManager.StyleSheet.AddOverride(StyleSheet.Parse(annotation.GetCustomStyleSheetText())));
            var textBox = new StyledTextBox(box) { Text = annotation.Content };
            using (var image = new SfBitmap(1, 1))
            {
                using (SfGraphics graphics = SfGraphics.FromImage(image))
                {
                    var renderArea = new RectangleF(0, 0, 100, 100);
                    using (var ctx = renderManager.CreateContext(graphics, renderArea, RenderPurpose.Export))
                    {
                        // Convert.ToInt32 rounds to the nearest integer with ties to even, so a
                        // preferred height of 20.5 becomes 20 and 21.5 becomes 22.
                        int height = Convert.ToInt32(textBox.GetPreferredHeight(annotation.Width, ctx));

                        textBox.Bounds = new Rectangle(0, 0, annotation.Width, height);

                        return textBox;
                    }
                }
            }
        }

        #region Private helper methods

        private static void RenderAnnotation(RenderContext renderContext, Annotation annotation, Rectangle bounds, Document document)
        {
            if (annotation.Minimized)
                return;

            var box = new Box(ContainmentModel.Annotation, document.StyleManager.StyleSheet.AddOverride(StyleSheet.Parse(annotation.GetCustomStyleSheetText())));            
            var textBox = new StyledTextBox(box) { Text = annotation.Content };

            // The top-left point comes from the annotation's location resolved against the visual
            // bounds and the annotation's size. The height is measured on the same render context
            // that draws the box.
            Point position = annotation.Location.GetPositionOnPage(bounds, annotation.Size);
            float height = textBox.GetPreferredHeight(annotation.Width, renderContext);
            textBox.Bounds = new Rectangle(position.X, position.Y, annotation.Width, Convert.ToInt32(height));
            textBox.Render(renderContext);
        }

        #endregion
    }
}
