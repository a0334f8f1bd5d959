/*
 * Draws a page or a single visual onto a graphics surface for export. The page method fills the
 * area white, computes each visual's rounded bounds inside the area, draws every visual with its
 * title in a rectangle shrunk by one pixel, and then, if asked, renders annotations against the
 * same bounds map. The visual method confines drawing to its rectangle, puts the title at the top,
 * moves the rectangle below it and hands what remains to the visual's content.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Application;
using System.Drawing;
using System.Linq;

namespace Elteno.Dxp.Application
{
    [Dxp.Internal.DoNotUseOutsideAssembly]
    internal static class VisualLegacyDrawingExtensions
    {

        [Dxp.Internal.DoNotUseOutsideAssembly]
        internal static void DrawObsoleteDoNotUse(this Page page, SfGraphics graphics, RectangleF visualizationAreaBounds, bool includeAnnotations)
        {
            graphics.FillRectangle(SfBrushes.White, visualizationAreaBounds);

            // Bounds are computed once and keyed by visual so that the annotation pass gets the
            // exact rectangles the visuals were placed in; ToDictionary throws if the same visual
            // appears twice.
            var visualBounds = page.Visuals.ToDictionary(visual => visual,
                                                              visual => Rectangle.Round(page.GetVisualBounds(visual,
                                                                                                  Rectangle.Round(visualizationAreaBounds))));

            foreach (Visual visual in page.Visuals)
            {
                Rectangle visualBound = visualBounds[visual];
                // Move the visual bounds in so it doesn't overlap with a possible annotation with an arrow
                visualBound.Inflate(-1, -1);
                visual.DrawObsoleteDoNotUse(graphics, visualBound, RenderPurpose.Export, true);
            }

            if (includeAnnotations)
            {
                AnnotationsExport.RenderAnnotations(page, graphics, visualizationAreaBounds, visualBounds, RenderPurpose.Export);
            }
        }

        [Dxp.Internal.DoNotUseOutsideAssembly]
        internal static void DrawObsoleteDoNotUse(this Visual visual, SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose, bool drawTitle = false)
        {
            // A zero or negative height returns before any clip region is created.
            if (layoutRectangle.Height <= 0)
            {
                return;
            }

            // The current clip and a region for the layout rectangle are handed to a Clipper whose
            // lifetime spans the title and content drawing.
            using (SfRegion clipRegion = graphics.Clip)
            using (SfRegion newClipRegion = new SfRegion(layoutRectangle))
            using (new Clipper(graphics, clipRegion, newClipRegion, false))
            {
                // draw the visual title
                if (drawTitle && visual.ShowTitle)
                {
                    using (TextStyle titleFont = PrintStyles.Heading2)
                    {
                        // Passing the layout size as the limit lets a long title wrap within the
                        // available width.
                        SizeF titleSize = graphics.MeasureString(visual.Title, titleFont.Font, layoutRectangle.Size);
                        RectangleF titleRectangle = new RectangleF(layoutRectangle.X, layoutRectangle.Y, titleSize.Width, titleSize.Height);
                        graphics.DrawString(visual.Title, titleFont.Font, titleFont.Brush, titleRectangle);
                        const float YSPACEBETWEENCHARTANDTITLE = 5;
                        // Example: a title 20 high moves the rectangle down 25 and cuts 25 from
                        // its height, so a 20-high area drops to -5 and the check below returns.
                        layoutRectangle.Height -= titleSize.Height + YSPACEBETWEENCHARTANDTITLE;
                        layoutRectangle.Y += titleSize.Height + YSPACEBETWEENCHARTANDTITLE;
                    }
                }

                // Don't bother drawing an empty area
                if (layoutRectangle.Height <= 0)
                {
                    return;
                }
                
                VisualContent visualContent = visual.InternalContent;
                visualContent.DrawObsoleteDoNotUse(graphics, layoutRectangle, renderPurpose);
            }
        }

    }
}
