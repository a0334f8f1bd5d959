/*
 * Works out, once at construction, where the header, visuals, footer, descriptions and filter
 * lists go on a slide, in the units of the presentation's width and height. The constructor picks
 * the fonts and a slide layout from the export settings, then CalculateBounds fills either one set
 * of default rectangles for page scopes or per-visual dictionaries for other scopes. Callers then
 * read the results through the properties and the lookup methods, which return RectangleF.Empty
 * for a visual that got no entry. GetCenteredBoundsWithPreservedAspectRatio shrinks an available
 * rectangle to a reference aspect ratio and centers it inside.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint {
    [DoNotUseOutsideAssembly]
    internal class PowerPointLayout {
        private readonly SfFont headerFont;
        private readonly SfFont footerFont;
        private readonly SfFont visualTitleFont;
        private readonly SfFont textFont;

        /// <summary>
        /// Filled only on the per-visual path, that is for scopes other than ActivePage and
        /// AllPages; on page scopes it stays empty and VisualBounds returns RectangleF.Empty.
        /// </summary>
        private readonly Dictionary<Visual, RectangleF> singleVisualBounds;
        /// <summary>
        /// Filled only when UseEntirePage is off and the scope is not DetailsOnDemand; otherwise
        /// VisualOriginalSize falls back to the fitted bounds.
        /// </summary>
        private readonly Dictionary<Visual, SizeF> singleVisualOriginalSize;
        private readonly Dictionary<Visual, RectangleF> singleVisualDescriptionBounds;
        private readonly Dictionary<Visual, RectangleF> singleVisualFilterBounds;
        private readonly PowerPointSlideLayout pptSlideLayout;

        /// <summary>
        /// Set only on the page-scope path; on the per-visual path it keeps its default empty
        /// value.
        /// </summary>
        private RectangleF singleVisualDefaultBounds;
        /// <summary>
        /// Set only on the page-scope path when filters are exported; otherwise it remains an empty
        /// rectangle.
        /// </summary>
        private RectangleF singleVisualFilterDefaultBounds;
        /// <summary>
        /// Shared by all visuals and rewritten on each loop pass with the same values, because
        /// every pass starts again from measureSize; it is set only when both page and
        /// visualization titles are included.
        /// </summary>
        private RectangleF singleVisualHeaderBounds;
        /// <summary>
        /// Assigned only when the TitleOnly layout is chosen.
        /// </summary>
        private Rectangle headerBounds;
        /// <summary>
        /// Set on both paths when a footer is exported, but its width is measureSize.Width on the
        /// page path and measureSize.Width - 40 on the per-visual path.
        /// </summary>
        private RectangleF singleVisualFooterDefaultBounds;
        /// <summary>
        /// Also sets the bottom strip that CalculateBounds keeps free: description and filter areas
        /// end at slide height minus this value.
        /// </summary>
        private readonly float headerHeight = 20f;

        public PowerPointLayout(IPowerPointPresentation presentation, Page page, ExportSettings settings) {
            SfFontFamily fontFamily = FontGlobals.Arial;
            
            headerFont = SfFont.GetFont(fontFamily, 24, SfFontStyle.Bold, SfGraphicsUnit.Point);
            footerFont = SfFont.GetFont(fontFamily, 10, SfFontStyle.Regular, SfGraphicsUnit.Point);
            textFont = SfFont.GetFont(fontFamily, 7, SfFontStyle.Regular, SfGraphicsUnit.Point);
            visualTitleFont = SfFont.GetFont(fontFamily, 14, SfFontStyle.Bold, SfGraphicsUnit.Point);

            singleVisualBounds = new Dictionary<Visual, RectangleF>();
            singleVisualDescriptionBounds = new Dictionary<Visual, RectangleF>();
            singleVisualFilterBounds = new Dictionary<Visual, RectangleF>();
            singleVisualOriginalSize = new Dictionary<Visual, SizeF>();

            // Blank unless a title is wanted. Page scopes use TitleOnly only for page titles;
            // other scopes also switch to TitleOnly for visualization titles.
            pptSlideLayout = PowerPointSlideLayout.PpLayoutBlank;
            if (settings.Scope == ExportScope.ActivePage || settings.Scope == ExportScope.AllPages) {
                if (settings.IncludePageTitles) {
                    pptSlideLayout = PowerPointSlideLayout.PpLayoutTitleOnly;
                }
            } else {
                if (settings.IncludeVisualizationTitles || settings.IncludePageTitles) {
                    pptSlideLayout = PowerPointSlideLayout.PpLayoutTitleOnly;
                }
            }
            // Must run last, because CalculateBounds reads PptSlideLayout and HeaderFont. The
            // casts to int drop any fractional part of the slide size.
            CalculateBounds(page, new Size((int)presentation.Width, (int)presentation.Height), settings);
        }

        public RectangleF SingleVisualHeaderBounds {
            get {
                return singleVisualHeaderBounds;
            }
        }

        public SfFont SingleVisualFont {
            get {
                return visualTitleFont;
            }
        }

        public PowerPointSlideLayout PptSlideLayout {
            get {
                return pptSlideLayout;
            }
        }

        public Rectangle HeaderBounds {
            get {
                return headerBounds;
            }
        }

        public SfFont HeaderFont {
            get {
                return headerFont;
            }
        }

        public SfFont TextFont {
            get {
                return textFont;
            }
        }

        public SfFont FooterFont {
            get {
                return footerFont;
            }
        }

        public float HeaderHeight {
            get {
                return headerHeight;
            }
        }

        public RectangleF SingleVisualDefaultBounds {
            get {
                return singleVisualDefaultBounds;
            }
        }

        public RectangleF SingleVisualFilterDefaultBounds {
            get {
                return singleVisualFilterDefaultBounds;
            }
        }

        public RectangleF SingleVisualFooterDefaultBounds {
            get {
                return singleVisualFooterDefaultBounds;
            }
        }

        /// <summary>
        /// Returns Empty for any visual without an entry, which includes every visual on page
        /// scopes.
        /// </summary>
        public RectangleF VisualBounds(Visual visual) {
            if (singleVisualBounds.ContainsKey(visual)) {
                return singleVisualBounds[visual];
            }
            return RectangleF.Empty;
        }

        public SizeF VisualOriginalSize(Visual visual) {
            if (singleVisualOriginalSize.ContainsKey(visual)) {
                return singleVisualOriginalSize[visual];
            }
            // Set default value in case the present code could not calculate it.
            return VisualBounds(visual).Size;
        }

        public RectangleF VisualDescriptionBounds(Visual visual) {
            if (singleVisualDescriptionBounds.ContainsKey(visual)) {
                return singleVisualDescriptionBounds[visual];
            }
            return RectangleF.Empty;
        }

        public RectangleF VisualFilterBounds(Visual visual) {
            if (singleVisualFilterBounds.ContainsKey(visual)) {
                return singleVisualFilterBounds[visual];
            }
            return RectangleF.Empty;
        }

        /// <summary>
        /// Only content of type Visualization with a non-empty Description counts; any other
        /// content returns false.
        /// </summary>
        private static bool HasDescription(Visual visual) {
            Visualization visualization = visual.InternalContent as Visualization;
            return visualization != null && !string.IsNullOrEmpty(visualization.Description);
        }

        private static bool HasFilterSettings(Page page) {
            return PrintAndExportHelper.GetFilterSettings(page).Count > 0;
        }

        /// <summary>
        /// Example on a 720 by 540 slide: footerRectTop is 520 and measureSize starts as (20, 20,
        /// 680, 500); with a title layout it becomes (20, 50, 680, 470), and its bottom stays at
        /// 520.
        /// </summary>
        private void CalculateBounds(Page page, Size pptPageSize, ExportSettings settings) {
            var footerRectTop = pptPageSize.Height - HeaderHeight;
            var measureSize = new Rectangle(20, 20, pptPageSize.Width - 40, pptPageSize.Height - 40);

            if (PptSlideLayout == PowerPointSlideLayout.PpLayoutTitleOnly) {
                // The header rectangle is two cached line heights of the 24 point bold header font
                // tall.
                int height = FontHeightCache.GetHeight(HeaderFont) * 2;

                headerBounds = new Rectangle(20, 20, measureSize.Width, height);

                // Moves the usable area down by 30 and shrinks it by the same amount, so its
                // bottom edge does not move.
                measureSize.Height -= 30;
                measureSize.Y += 30;
            }

            // Filters count only when the settings ask for them and the page actually has at least
            // one filter setting; the footer counts only when its text is non-empty.
            bool exportFilters = settings.IncludeFilterSettings && HasFilterSettings(page);
            bool exportFooter = settings.IncludePageFooter && settings.PageFooter.Length > 0;

            // On page scopes the whole page is laid out as one rectangle and stored in the default
            // bounds, with no per-visual entries.
            if (settings.Scope == ExportScope.ActivePage || settings.Scope == ExportScope.AllPages) {
                Rectangle fakeBestFitBounds = new Rectangle(measureSize.X, measureSize.Y, measureSize.Width,
                                                            measureSize.Height);

                // 40 units are kept below the visual for the filter strip and 16 for the footer;
                // continuing the example, 470 - 40 - 16 leaves a height of 414.
                if (exportFilters) {
                    fakeBestFitBounds.Height -= 40;
                }
                if (exportFooter) {
                    fakeBestFitBounds.Height -= 16;
                }

                if (!settings.UseEntirePage) {
                    // The page gives its visualization area for a nominal 800 by 600 renderer,
                    // which is used only as an aspect-ratio reference. If that area were 800 by
                    // 600, then from 680 by 414 the fit gives 552 by 414 at x = 84.
                    Size nominalRendererSize = page.ComputeVisualizationAreaSizeForExport(new Size(800, 600));
                    Rectangle resizedBestFit = GetCenteredBoundsWithPreservedAspectRatio(fakeBestFitBounds,
                                                                                         nominalRendererSize);
                    // An empty result means a zero or negative size went in, and the unscaled
                    // rectangle is kept.
                    if (!resizedBestFit.IsEmpty) {
                        fakeBestFitBounds = resizedBestFit;
                    }
                }

                singleVisualDefaultBounds = fakeBestFitBounds;

                if (exportFooter) {
                    // The footer top sits 10 units above measureSize.Bottom (510 in the example)
                    // and is 16 high, so it reaches 6 units past the usable area.
                    singleVisualFooterDefaultBounds = new RectangleF(20f, measureSize.Bottom - 10, measureSize.Width, 16);
                }

                // Without filters, SingleVisualFilterDefaultBounds keeps its previous, default
                // value.
                if (!exportFilters) {
                    return;
                }
                // The filter strip starts right under the fitted visual and runs down to
                // footerRectTop, across the full usable width.
                singleVisualFilterDefaultBounds = new RectangleF(20f, fakeBestFitBounds.Bottom, measureSize.Width,
                                                                 footerRectTop - fakeBestFitBounds.Bottom);
                return;
            }

            // Each exported visual starts from the full usable area and gets its own bounds.
            foreach (Visual visual in PrintAndExportHelper.GetVisualsToExportFromPage(page, settings.Scope)) {
                Rectangle fakeBestFitBounds = measureSize;

                // A 25-unit visual header is taken off the top only when both page and
                // visualization titles are included.
                if (settings.IncludePageTitles && settings.IncludeVisualizationTitles) {
                    singleVisualHeaderBounds = new RectangleF(20, fakeBestFitBounds.Top, measureSize.Width, 25);
                    fakeBestFitBounds.Y += 25;
                    fakeBestFitBounds.Height -= 25;
                }

                bool exportDescription = settings.IncludeVisualizationDescriptions && HasDescription(visual);

                // Description and filters share one 40-unit strip, so it is taken once even when
                // both are present.
                if (exportFilters || exportDescription) {
                    fakeBestFitBounds.Height -= 40;
                }
                if (exportFooter) {
                    fakeBestFitBounds.Height -= 16;
                }

                // With UseEntirePage or for DetailsOnDemand the visual fills the reduced area
                // unscaled, and no original size is recorded.
                if (!settings.UseEntirePage && settings.Scope != ExportScope.DetailsOnDemand) {
                    Size nominalRendererSize = page.ComputeVisualizationAreaSizeForExport(new Size(800, 600));
                    // The visual's own rectangle within the nominal area sets the aspect ratio it
                    // keeps on the slide.
                    Rectangle originalSizeNormalized = page.GetVisualBounds(visual,
                                                                            new Rectangle(Point.Empty,
                                                                                          nominalRendererSize));

                    var size = originalSizeNormalized.Size;
                    singleVisualOriginalSize[visual] = size;

                    Rectangle resizedBestFit = GetCenteredBoundsWithPreservedAspectRatio(fakeBestFitBounds, size);
                    if (!resizedBestFit.IsEmpty) {
                        fakeBestFitBounds = resizedBestFit;
                    }
                }

                // Indexer assignment, so a visual that occurs twice in the sequence keeps the
                // rectangle from its last pass.
                singleVisualBounds[visual] = fakeBestFitBounds;

                if (exportFooter) {
                    singleVisualFooterDefaultBounds = new RectangleF(20, measureSize.Bottom-10, measureSize.Width - 40, 16);
                }

                // With both present, the strip is split into halves by integer division: for a
                // width of 680 the description gets x = 20 and width 340, and the filters get x =
                // 360 and width 340.
                if (exportFilters && exportDescription) {
                    singleVisualDescriptionBounds[visual] = new RectangleF(20, fakeBestFitBounds.Bottom,
                                                                           measureSize.Width/2,
                                                                           footerRectTop - fakeBestFitBounds.Bottom);
                    singleVisualFilterBounds[visual] = new RectangleF(20 + measureSize.Width/2, fakeBestFitBounds.Bottom,
                                                                      measureSize.Width/2,
                                                                      footerRectTop - fakeBestFitBounds.Bottom);
                } else if (exportDescription) {
                    // On its own, the description strip takes the fitted visual's width, but it
                    // still starts at x = 20 and not at the visual's left edge.
                    singleVisualDescriptionBounds[visual] = new RectangleF(20, fakeBestFitBounds.Bottom,
                                                                           fakeBestFitBounds.Width,
                                                                           footerRectTop - fakeBestFitBounds.Bottom);
                } else if (exportFilters) {
                    singleVisualFilterBounds[visual] = new RectangleF(20, fakeBestFitBounds.Bottom,
                                                                      fakeBestFitBounds.Width,
                                                                      footerRectTop - fakeBestFitBounds.Bottom);
                }
            }
        }

        /// <summary>
        /// Returns Empty if any width or height is zero or negative. If the space is relatively
        /// wider than the original, it keeps the full height, sets width = floor(ratio * height)
        /// and centers horizontally; otherwise it keeps the width and centers vertically. Integer
        /// division can put the extra pixel on the right or bottom.
        /// </summary>
        private static Rectangle GetCenteredBoundsWithPreservedAspectRatio(Rectangle availableSpace,
                                                                           Size originalSize) {
            if (availableSpace.Width <= 0 || availableSpace.Height <= 0 || originalSize.Width <= 0 ||
                originalSize.Height <= 0) {
                return Rectangle.Empty;
            }

            double availableSpaceAspectRatio = availableSpace.Width/(double) availableSpace.Height;
            double originalAspectRatio = originalSize.Width/(double) originalSize.Height;

            Rectangle retVal;
            if (availableSpaceAspectRatio > originalAspectRatio) {
                int newWidth = (int) System.Math.Floor(originalAspectRatio*availableSpace.Height);
                int newLeft = availableSpace.Left + (availableSpace.Width - newWidth)/2;
                retVal = new Rectangle(newLeft, availableSpace.Top, newWidth, availableSpace.Height);
            } else {
                int newHeight = (int) System.Math.Floor(availableSpace.Width/originalAspectRatio);
                int newTop = availableSpace.Top + (availableSpace.Height - newHeight)/2;
                retVal = new Rectangle(availableSpace.Left, newTop, availableSpace.Width, newHeight);
            }

            return retVal;
        }
    }
}
