/*
 * Exports one visual to PDF pages. The constructor copies the export settings. ExecuteCore applies
 * an optional bookmark, measures the page space left after the header, footer, titles, description
 * and filter text, fits the visual into that space and hands off to RenderVisual. RenderVisual
 * renders once, or, with filter-based settings, applies each filter value in turn and renders one
 * page per value through RenderVisualCore. RenderVisualCore creates a page and draws, in order:
 * titles above the visual, the visual as vector or raster content, optional annotations, then the
 * description and the filter settings stacked below it.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Visuals.Components;
using System.Collections.Generic;
using Elteno.Dxp.Application.Export.Pdf.Pdf;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using Syncfusion.Pdf.Graphics;
using log4net;
using Elteno.Dxp.Application.Export.Pdf.VisualExport;
using Elteno.Dxp.Application.Export.Pdf.FilterExport;
using System.Threading;

namespace Elteno.Dxp.Application.Export.Pdf.ExportLogic.Operations
{
    [DoNotUseOutsideAssembly]
    internal class ExportVisualOperation : Operation
    {
        #region private members

        /// <summary>
        /// Gap in page units placed above the description and filter-settings headers; it is
        /// counted in the heights those blocks report.
        /// </summary>
        private const int SpaceBetweenAreas = 10;
        private readonly IEltenoVisual eltenoVisual;
        private readonly IPdfDocument pdfDocument;
        /// <summary>
        /// Render mode per visual, keyed by visual Id; a visual with no entry is rendered as vector
        /// graphics.
        /// </summary>
        private readonly Dictionary<Guid, GraphicsMode> graphicsModes;
        private readonly FilterBasedExportSettings filterBasedExportSettings;
        private readonly PaperSize paperSize;
        private readonly PageOrientation pageOrientation;
        private readonly bool useEntirePage;
        private readonly bool includeDescription;
        private readonly bool includeVisualizationtitle;
        private readonly bool includeAnnotations;
        private readonly bool includeFilterSettings;
        private readonly bool includePageTitle;
        private readonly int headerHeight;
        private readonly int footerHeight;
        /// <summary>
        /// Scale applied to the bitmap in raster mode, e.g. 2 makes a 400x300 canvas render into an
        /// 800x600 bitmap.
        /// </summary>
        private readonly decimal resolutionMultiplier;
        private readonly ExportableBookmark actualBookmark;
        /// <summary>
        /// Area handed to the owner page when GetVisualSize asks for the visual's bounds.
        /// </summary>
        private readonly Size visualizationAreaSize;
        private readonly Margins margins;

        /// <summary>
        /// Not readonly because the protected OwnerPage setter can replace it; it supplies the page
        /// title, the filter panel, the filter text and the visual bounds.
        /// </summary>
        private IEltenoPage ownerPage;

        /// <summary>
        /// Each style's Height drives both the space reserved in layout and the drawing offsets,
        /// and its Font is used for the matching text.
        /// </summary>
        private readonly TextStyleDescriptor pageTitleStyle = new TextStyleDescriptor(FontGlobals.Arial, 16.0f, SfFontStyle.Bold);
        private readonly TextStyleDescriptor visualizationTitleStyle = new TextStyleDescriptor(FontGlobals.Arial, 12.0f, SfFontStyle.Bold);
        private readonly TextStyleDescriptor descriptionHeaderStyle = new TextStyleDescriptor(FontGlobals.Arial, 7.0f, SfFontStyle.Bold);
        private readonly TextStyleDescriptor descriptionBodyStyle = new TextStyleDescriptor(FontGlobals.Arial, 7.0f, SfFontStyle.Regular);
        private readonly TextStyleDescriptor filterSettingsHeaderStyle = new TextStyleDescriptor(FontGlobals.Arial, 7.0f, SfFontStyle.Bold);
        private readonly TextStyleDescriptor filterSettingsBodyStyle = new TextStyleDescriptor(FontGlobals.Arial, 7.0f, SfFontStyle.Regular);

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExportVisualOperation));

        #endregion

        #region constructors

        public ExportVisualOperation(
            IEltenoVisual eltenoVisual,
            IPdfDocument pdfDocument,
            ExportableBookmark bookmark,
            PdfExportSettings2 exportSettings,
            Size visualizationAreaSize)
        {
            // Unchanging settings
            this.eltenoVisual = eltenoVisual;
            this.pdfDocument = pdfDocument;
            this.actualBookmark = bookmark;
            this.graphicsModes = exportSettings.GraphicsModes;
            this.filterBasedExportSettings = exportSettings.FilterBasedExportSettings;

            this.paperSize = exportSettings.PaperSize;
            this.pageOrientation = exportSettings.PageOrientation;
            this.useEntirePage = exportSettings.UseEntirePage;
            this.includeDescription = exportSettings.IncludeDescription;
            this.includeVisualizationtitle = exportSettings.IncludeVisualizationTitle;
            this.includeFilterSettings = exportSettings.IncludeFilterSettings;
            this.includePageTitle = exportSettings.IncludePageTitle;
            // A missing header or footer reserves no vertical space.
            this.headerHeight = exportSettings.Header == null ? 0 : exportSettings.Header.Height;
            this.footerHeight = exportSettings.Footer == null ? 0 : exportSettings.Footer.Height;
            this.resolutionMultiplier = exportSettings.ResolutionMultiplier;
            this.visualizationAreaSize = visualizationAreaSize;
            this.includeAnnotations = exportSettings.IncludeAnnotations;
            this.margins = exportSettings.Margins;

            // Resolved once here; GetVisualSize, DrawTitles, RenderVisual and both filter-text
            // helpers read it later.
            ownerPage = this.eltenoVisual.Context.GetAncestor<IEltenoPage>();
        }

        #endregion

        #region public override properties

        public override int PdfPageCount
        {
            get
            {
                // Without filter-based settings one page is produced; otherwise one page per
                // filter value, matching the per-value loop in RenderVisual.
                if (this.filterBasedExportSettings == null)
                {
                    return 1;
                }

                return this.filterBasedExportSettings.FilterValues.ValueCount;
            }
        }

        public override string OperationDescription
        {
            get { return "Exporting visual: '" + this.eltenoVisual.Title + "'."; }
        }

        #endregion

        #region protected properties

        protected IEltenoVisual EltenoVisual
        {
            get { return this.eltenoVisual; }
        }

        protected IPdfDocument PdfDocument
        {
            get { return this.pdfDocument; }
        }

        protected Dictionary<Guid, GraphicsMode> GraphicsModes
        {
            get { return this.graphicsModes; }
        }

        protected FilterBasedExportSettings FilterBasedExportSettings
        {
            get { return this.filterBasedExportSettings; }
        }

        protected Margins Margins
        {
            get { return this.margins; }
        }

        protected PaperSize PaperSize
        {
            get { return this.paperSize; }
        }

        protected PageOrientation PageOrientation
        {
            get { return this.pageOrientation; }
        }

        protected bool UseEntirePage
        {
            get { return this.useEntirePage; }
        }

        protected decimal ResolutionMultiplier
        {
            get { return this.resolutionMultiplier; }
        }

        /// <summary>
        /// Write-only, so subclasses can point layout, titles and filter text at a page other than
        /// the visual's ancestor.
        /// </summary>
        protected IEltenoPage OwnerPage
        {
            set { this.ownerPage = value; }
        }

        #endregion

        #region public static methods

        /// <summary>
        /// Truncate a description such that the part that is returned is merely informative and brief. It uses 253 characters since this
        /// fits well with a "...".
        /// </summary>
        public static string TruncateDescription(string description)
        {
            // If there is no string to truncate, just return (even if null or empty).
            if (string.IsNullOrEmpty(description) || description.Length <= 256)
            {
                return description;
            }

            // A 256-character string comes back unchanged; a 300-character one becomes its first
            // 253 characters plus three dots, 256 in total.
            return description.Substring(0, 253) + "...";
        }

        #endregion

        #region protected methods

        protected override void ExecuteCore()
        {
            Logger.Debug("Entering ExecuteCore().");

            // The bookmark is applied before any size is measured or anything is rendered, so
            // every later step sees its state.
            if (actualBookmark != null)
            {
                Logger.Debug("Applying bookmarks.");

                // Apply bookmarks
                eltenoVisual.Context.GetService<IEltenoBookmarkManager>().Apply(actualBookmark.Id);
            }

            // Calculate the size.
            var pdfPageSizeInPixels = this.pdfDocument.GetPdfPageSize(paperSize, pageOrientation, Margins);
            // Pixel size of the visual, used as the drawing canvas unless the whole-page branch
            // replaces it.
            var visualSizeInPixels = GetVisualSize();
            Point visualPdfPageLocation;
            Size visualPdfPageSizeInPixels;
            if (useEntirePage)
            {
                Logger.Debug("Using entire page.");

                // The whole free area becomes the visual's page area, and the canvas is recomputed
                // by converting that area from points to pixels, so the visual is drawn in the
                // shape of the page rather than its own.
                OperationHelper.GetVisualSizeAndLocationWithFitting(
                    GetSpaceForVisual(pdfPageSizeInPixels.Width, pdfPageSizeInPixels.Height),
                    out visualPdfPageSizeInPixels,
                    out visualPdfPageLocation);

                visualSizeInPixels = new PdfUnitConvertor().ConvertToPixels(new SizeF(visualPdfPageSizeInPixels.Width, visualPdfPageSizeInPixels.Height), PdfGraphicsUnit.Point).ToSize();
            }
            else
            {
                Logger.Debug("Not using entire page.");

                // The pixel size is converted to points to compare with the page space; the helper
                // then scales it to fit without changing its aspect ratio and centres it
                // horizontally.
                var visualPdfPageSizeF = new PdfUnitConvertor().ConvertFromPixels(visualSizeInPixels, PdfGraphicsUnit.Point);
                var visualPageSize = visualPdfPageSizeF.ToSize();

                OperationHelper.GetVisualSizeAndLocation(
                    GetSpaceForVisual(pdfPageSizeInPixels.Width, pdfPageSizeInPixels.Height),
                    visualPageSize,
                    out visualPdfPageSizeInPixels,
                    out visualPdfPageLocation);
            }

            // Both helpers return a Y of 0, so the visual is pushed down past the header and any
            // included titles; the titles are drawn into that gap later.
            visualPdfPageLocation.Y += GetVerticalOffset();

            Logger.Debug("Rendering visual.");

            // visualSizeInPixels is the drawing canvas; the other two describe the target area on
            // the page.
            RenderVisual(visualSizeInPixels, visualPdfPageSizeInPixels, visualPdfPageLocation);

            Logger.Debug("Exiting ExecuteCore().");
        }

        /// <summary>
        /// Creates exactly one new PDF page per call, which is why RenderVisual calls it once per
        /// filter value.
        /// </summary>
        protected virtual void RenderVisualCore(Size visualSize, Size visualPdfPageSize, Point visualPdfLocation)
        {
            Logger.Debug($"Entering RenderVisualCore() with parameters visualSize={visualSize} visualPdfPageSize={visualPdfPageSize} visualPdfLocation={visualPdfLocation}.");

            // Progress is reported before the page is created and cancellation is checked after
            // the page is complete, so a cancel takes effect between pages.
            TryReportProgress();

            IPdfPage pdfPage = this.pdfDocument.CreateNewPage(this.paperSize, this.pageOrientation, Margins);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(
                    "Rendering page '{0}' and visual title '{1}' of type '{2}'.",
                    ownerPage != null ? ownerPage.Title : "(null)",
                    eltenoVisual != null ? eltenoVisual.Title : "(null)",
                    eltenoVisual != null ? eltenoVisual.TypeId.Name : "(null)");
            }


            // Titles go above visualPdfLocation, in the space ExecuteCore added through
            // GetVerticalOffset.
            DrawPageAndVisualTitle(pdfPage, visualPdfLocation, visualPdfPageSize);

            // Vector output is the default: it is used when the visual has no graphics-mode entry
            // or its entry is Vector.
            if (!graphicsModes.ContainsKey(eltenoVisual.Id) ||
                graphicsModes[eltenoVisual.Id] == GraphicsMode.Vector)
            {
                Logger.Debug("Rendering visual vector-based.");

                // Transparency is reset only on this vector path, and before rendering.
                DisableTransparency();

                using (var vectorGraphics = VectorGraphics.CreateVectorGraphics(visualSize, SfEmfType.EmfPlusDual))
                {
                    // Drawing happens inside the synchronisation scope; the graphics are added to
                    // the page only after that scope is disposed.
                    using (vectorGraphics.SynchronizeRendering())
                    {
                        // Both render paths start from a white background covering the whole
                        // canvas.
                        vectorGraphics.Graphics.FillRectangle(SfBrushes.White, new Rectangle(0, 0, visualSize.Width, visualSize.Height));

                        eltenoVisual.Render(vectorGraphics.Graphics, new Rectangle(0, 0, visualSize.Width, visualSize.Height));
                    }

                    pdfPage.AddVectorGraphics(vectorGraphics, visualPdfLocation, visualPdfPageSize);
                }
            }
            else
            {
                Logger.Debug("Rendering visual raster-based.");

                // The bitmap is the canvas size times resolutionMultiplier, truncated to whole
                // pixels; the ScaleTransform below lets the visual still render in canvas
                // coordinates.
                var bitmapSizeInPixels = new Size(
                    (int)(visualSize.Width * resolutionMultiplier),
                    (int)(visualSize.Height * resolutionMultiplier));

                using (var bitmap = new SfBitmap(bitmapSizeInPixels.Width, bitmapSizeInPixels.Height))
                {
                    using (var graphics = SfGraphics.FromImage(bitmap))
                    {
                        graphics.ScaleTransform((float)resolutionMultiplier, (float)resolutionMultiplier);

                        graphics.Clear(Color.White);

                        eltenoVisual.Render(graphics, new Rectangle(0, 0, visualSize.Width, visualSize.Height));
                    }

                    // The larger bitmap is placed into the same page area, which gives a higher
                    // effective resolution.
                    pdfPage.AddBitmap(bitmap, visualPdfLocation, visualPdfPageSize);
                }
            }

            if (includeAnnotations)
            {
                RenderVisualizationAnnotations(pdfPage, visualSize, visualPdfPageSize, visualPdfLocation);
            }

            Logger.Debug("Rendering visual description.");

            // The description sits directly under the visual. GetDescriptionHeight returns 0 when
            // the description is disabled or empty, and DrawDescription then draws nothing.
            DrawDescription(
                pdfPage,
                new Point(
                  visualPdfLocation.X,
                  visualPdfLocation.Y + visualPdfPageSize.Height),
                    new Size(
                        visualPdfPageSize.Width,
                        GetDescriptionHeight(pdfPage.PageWidth)));

            Logger.Debug("Rendering visual filter settings.");

            // Filter settings start below the description; GetFilterSettingsHeight caps their
            // height at 30% of the page height.
            DrawFilterSettings(
                pdfPage,
                new Point(
                  visualPdfLocation.X,
                  visualPdfLocation.Y + visualPdfPageSize.Height + GetDescriptionHeight(pdfPage.PageWidth)),
                new Size(
                  visualPdfPageSize.Width,
                  GetFilterSettingsHeight(pdfPage.PageWidth, pdfPage.PageHeight)));

            CheckCancel();

            Logger.Debug("Exiting RenderVisualCore().");
        }

        protected void DrawPageAndVisualTitle(IPdfPage pdfPage, Point eltenoVisualLocation, Size eltenoVisualSize)
        {
            if (this.includePageTitle || this.includeVisualizationtitle)
            {
                // The title band ends exactly at the visual's top edge: its top moves up by the
                // heights of whichever titles are included, and that same sum is its height.
                var titlesLocation = new Point(
                    eltenoVisualLocation.X,
                    eltenoVisualLocation.Y - (this.includePageTitle ? this.pageTitleStyle.Height : 0) -
                    (this.includeVisualizationtitle ? this.visualizationTitleStyle.Height : 0));
                var titlesSize = new Size(
                        eltenoVisualSize.Width,
                        (this.includePageTitle ? this.pageTitleStyle.Height : 0) +
                        (this.includeVisualizationtitle ? this.visualizationTitleStyle.Height : 0));

                DrawTitles(pdfPage, titlesLocation, titlesSize);
            }
        }

        /// <summary>
        /// Width is the full page width; the height loses everything stacked around the visual.
        /// Example: page height 800, header 40, footer 30, titles 20 and 15, description 50 and no
        /// filter text gives 800-40-30-20-15-50 = 645.
        /// </summary>
        protected Size GetSpaceForVisual(int pageWidth, int pageHeight)
        {
            // Calculate space occupied by page title
            var pageTitleSpace = this.includePageTitle ? this.pageTitleStyle.Height : 0;
            // Calculate space occupied by visualization title
            var visualizationTitleSpace = this.includeVisualizationtitle ? this.visualizationTitleStyle.Height : 0;
            var descriptionHeight = this.includeDescription ? GetDescriptionHeight(pageWidth) : 0;
            var filterSettingsHeight = this.includeFilterSettings ? GetFilterSettingsHeight(pageWidth, pageHeight) : 0;

            return new Size(
              pageWidth,
              pageHeight - this.headerHeight - this.footerHeight -
              pageTitleSpace - visualizationTitleSpace - descriptionHeight - filterSettingsHeight);
        }

        protected int GetDescriptionHeight(int width)
        {
            // Returns 0 when the visual is not a visualization, when the description is disabled,
            // or when the truncated text is empty. Otherwise it returns the spacing plus the
            // header height plus the body height measured with wrapping at the given width.
            var visualization = this.eltenoVisual.As<IEltenoVisualization>();
            if (visualization != null)
            {
                var brief = TruncateDescription(visualization.Description);
                if (this.includeDescription &&
                  !string.IsNullOrEmpty(brief))
                {
                    // The 1x1 bitmap only provides a graphics context for measuring text; nothing
                    // is drawn on it.
                    using (var bitmap = new SfBitmap(1, 1))
                    {
                        using (var graphics = SfGraphics.FromImage(bitmap))
                        {
                            var headerHeight = SpaceBetweenAreas + this.descriptionHeaderStyle.Height;
                            var descriptionSize = graphics.MeasureString(brief, this.descriptionBodyStyle.Font, width);
                            // The measured height is truncated to an int.
                            return headerHeight + (int)descriptionSize.Height;
                        }
                    }
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        protected int GetFilterSettingsHeight(int width, int height)
        {
            // The text is read from the owner page on each call, so once a filter value is applied
            // the height reflects the new settings.
            var content = FilterExportHelper.GetFilterSettingsDescription(ownerPage);

            if (this.includeFilterSettings &&
              !string.IsNullOrEmpty(content))
            {
                using (var bitmap = new SfBitmap(1, 1))
                {
                    using (var graphics = SfGraphics.FromImage(bitmap))
                    {
                        var headerHeight = SpaceBetweenAreas + this.filterSettingsHeaderStyle.Height;
                        var contentSize = graphics.MeasureString(content, this.filterSettingsHeaderStyle.Font, width);
                        var sizeOfDescription = headerHeight + (int)contentSize.Height;
                        // Caps the block at 30% of the page height, rounded up. With height 700
                        // the cap is 210, so a measured 250 becomes 210 while 120 stays 120.
                        var actual = Math.Min((int)Math.Ceiling(height * 0.3), sizeOfDescription);

                        return actual;
                    }
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The offset for the vertical part.
        /// </summary>
        protected int GetVerticalOffset()
        {
            // Header height plus the heights of the included titles; ExecuteCore adds this to the
            // visual's Y so the visual starts below them.
            return this.headerHeight + (this.includePageTitle ? this.pageTitleStyle.Height : 0) + (this.includeVisualizationtitle ? this.visualizationTitleStyle.Height : 0);
        }

        protected void DrawTitles(IPdfPage pdfPage, Point location, Size size)
        {
            if (this.includePageTitle)
            {
                var pdfRectangle = new Rectangle(location.X, location.Y, size.Width, size.Height);
                // With a bookmark, the page title is prefixed with the bookmark's display name in
                // brackets, formatted with the current thread's culture.
                pdfPage.AddText(
                  this.actualBookmark == null ?
                      this.ownerPage.Title :
                      string.Format(System.Threading.Thread.CurrentThread.CurrentCulture, "[{0}] {1}",
                        this.actualBookmark.DisplayName, this.ownerPage.Title),
                      this.pageTitleStyle.Font,
                      pdfRectangle);
            }

            if (this.includeVisualizationtitle)
            {
                // The visualization title starts below the page title when both are included; its
                // rectangle keeps the full band height.
                var pdfRectangle = new Rectangle(
                    location.X,
                    location.Y + (this.includePageTitle ? this.pageTitleStyle.Height : 0),
                    size.Width,
                    size.Height);
                pdfPage.AddText(
                  this.eltenoVisual.Title,
                  this.visualizationTitleStyle.Font,
                  pdfRectangle);
            }
        }

        protected void DrawDescription(IPdfPage pdfPage, Point location, Size size)
        {
            // Uses the same checks as GetDescriptionHeight, so it draws only when that method
            // reserved space.
            var visualization = this.eltenoVisual.As<IEltenoVisualization>();
            if (visualization != null)
            {
                var brief = TruncateDescription(visualization.Description);
                if (this.includeDescription &&
                  !string.IsNullOrEmpty(brief))
                {
                    // Header:
                    pdfPage.AddText(
                      Resources.PdfExportDescriptionHeader,
                      this.descriptionHeaderStyle.Font,
                      new Rectangle(
                        location.X,
                        location.Y + SpaceBetweenAreas,
                        size.Width,
                        this.descriptionHeaderStyle.Height));

                    // Paragraph:
                    pdfPage.AddText(
                      brief,
                      this.descriptionBodyStyle.Font,
                      new Rectangle(
                        location.X,
                        location.Y + SpaceBetweenAreas +
                          this.descriptionHeaderStyle.Height,
                        size.Width,
                        size.Height - this.descriptionHeaderStyle.Height));
                }
            }
        }

        protected void DrawFilterSettings(IPdfPage pdfPage, Point location, Size size)
        {
            // Uses the same condition as GetFilterSettingsHeight. The header sits
            // SpaceBetweenAreas below the top, and the body gets the reserved height minus the
            // header height.
            var content = FilterExportHelper.GetFilterSettingsDescription(ownerPage);

            if (this.includeFilterSettings &&
              !string.IsNullOrEmpty(content))
            {
                // Header:
                pdfPage.AddText(
                  Resources.PdfExportFilterSettingsHeader,
                  this.filterSettingsHeaderStyle.Font,
                  new Rectangle(
                    location.X,
                    location.Y + SpaceBetweenAreas,
                    size.Width,
                    this.filterSettingsHeaderStyle.Height));

                // Paragraph:
                pdfPage.AddText(
                  content,
                  this.filterSettingsBodyStyle.Font,
                  new Rectangle(
                    location.X,
                    location.Y + SpaceBetweenAreas +
                      this.filterSettingsHeaderStyle.Height,
                    size.Width,
                    size.Height - this.filterSettingsHeaderStyle.Height));
            }
        }

        protected virtual Size GetVisualSize()
        {
            // Virtual so subclasses can size the visual differently; here the owner page lays the
            // visual out within visualizationAreaSize.
            return ownerPage.GetVisualBounds(eltenoVisual, new Rectangle(Point.Empty, visualizationAreaSize)).Size;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Renders the visualization annotations.
        /// </summary>
        private void RenderVisualizationAnnotations(IPdfPage targetPage, Size visualSize, Size visualPdfPageSize, Point visualPdfLocation)
        {
            // Annotations are drawn as a separate vector layer over the visual's area, on the same
            // page.
            var location = visualPdfLocation;
            var vectorSize = visualSize;
            var pdfSize = visualPdfPageSize;

            // When the visualization title is shown, the area is extended upward by the title
            // height, in both canvas and page units, so the annotation layer also covers the
            // title.
            if (this.includeVisualizationtitle)
            {
                // make the area cover title height and visualization height
                var visualizationTitleHeight = this.visualizationTitleStyle.Height;

                location = new Point(visualPdfLocation.X, visualPdfLocation.Y - visualizationTitleHeight);
                vectorSize = new Size(visualSize.Width, visualSize.Height + visualizationTitleHeight);
                pdfSize = new Size(visualPdfPageSize.Width, visualPdfPageSize.Height + visualizationTitleHeight);
            }

            using (var vectorGraphics = VectorGraphics.CreateVectorGraphics(vectorSize, SfEmfType.EmfPlusDual))
            {
                using (vectorGraphics.SynchronizeRendering())
                {
                    this.eltenoVisual.RenderAnnotations(vectorGraphics.Graphics, new Rectangle(0, 0, vectorSize.Width, vectorSize.Height));
                }

                targetPage.AddVectorGraphics(vectorGraphics, location, pdfSize);
            }
        }

        /// <summary>
        /// Renders the visual.
        /// </summary>
        private void RenderVisual(Size visualSize, Size visualPdfPageSize, Point visualPdfPageLocation)
        {
            Logger.Debug("Entering RenderVisual().");

            // Three outcomes: with no filter settings, or when the filter is missing, one page is
            // rendered; with a filter that is found, one page is rendered per value from the
            // settings.
            var filterPanel = this.ownerPage.FilterPanel;
            if (this.filterBasedExportSettings != null)
            {
                Logger.Debug("Rendering visual filter-based.");

                IEltenoFilter filter;
                // TryGetFilter leaves filter null when the name is not found in the selected data
                // table's filtering scheme.
                filterPanel.FilteringSchemeReference[this.filterBasedExportSettings.DataTableIndex].TryGetFilter(this.filterBasedExportSettings.FilterName, out filter);
                if (filter != null)
                {
                    Logger.Debug("Found filter object: '" + filter + "'.");

                    IEltenoApplicableFilter applicableFilter;

                    // If the filter type is not a checkbox hierarchy filter, it should always be an item filter when this export feature becomes enabled, (column names should be in item filter)
                    // otherwise the operation fails
                    if (filter.TypeId.TypeIdentifier != EltenoFilterTypeIdentifiersWrapper.CheckBoxHierarchyFilter.TypeIdentifier)
                    {
                        // This reassigns the type on the filter object itself before it is viewed
                        // as a single-value column filter.
                        filter.TypeId = EltenoFilterTypeIdentifiersWrapper.ItemFilter;
                        applicableFilter = filter.As<IEltenoSingleValueColumnFilter>();
                    }
                    else
                    {
                        applicableFilter = filter.As<IEltenoCheckBoxHierarchyFilter>();
                    }
                    // The page size is fetched once and reused for every value.
                    var pdfPageSizeInPixels = this.pdfDocument.GetPdfPageSize(this.paperSize, this.pageOrientation, Margins);
                    foreach (var filterValue in applicableFilter.GetValues(this.filterBasedExportSettings.FilterValues))
                    {
                        Logger.Debug("Applying filter value.");

                        // The value is applied before the page is rendered, so both the visual and
                        // the filter text reflect it.
                        applicableFilter.ApplyFilterValue(filterValue);

                        var filterSettingsHeight = GetFilterSettingsHeight(pdfPageSizeInPixels.Width, pdfPageSizeInPixels.Height);
                      
                        Size visualizationActualSize;
                        Point visualizationActualLocation;
                        if (useEntirePage)
                        {
                            // In whole-page mode the visual keeps its width and only gives up the
                            // filter-text height at the bottom.
                            visualizationActualSize = new Size(visualPdfPageSize.Width, visualPdfPageSize.Height - filterSettingsHeight);
                            visualizationActualLocation = visualPdfPageLocation;
                        }
                        else
                        {
                            // Otherwise the area shrinks proportionally and is recentred: a
                            // 400x300 area at X 100 with 60 of filter text becomes 320x240 (aspect
                            // 0.8) at X 100 + (400-320)/2 = 140.
                            int visualizationPdfPageHeight = visualPdfPageSize.Height - filterSettingsHeight;
                            double aspect = (double)visualizationPdfPageHeight / visualPdfPageSize.Height;
                            int pdfVisualizationPageWidth = (int)((visualPdfPageSize.Width) * aspect);

                            visualizationActualSize = new Size(pdfVisualizationPageWidth, visualizationPdfPageHeight);
                            visualizationActualLocation = new Point(visualPdfPageLocation.X + (visualPdfPageSize.Width - pdfVisualizationPageWidth) / 2, visualPdfPageLocation.Y);
                        }

                        Logger.Debug("Rendering page per filter.");

                        // The canvas size is the same for every value; only the page area changes.
                        RenderVisualCore(visualSize, visualizationActualSize, visualizationActualLocation);
                    }
                }
                else
                {
                    Logger.Debug("Did not find the filter object.");

                    RenderVisualCore(visualSize, visualPdfPageSize, visualPdfPageLocation);
                }
            }
            else
            {
                Logger.Debug("Rendering visual not filter-based.");

                RenderVisualCore(visualSize, visualPdfPageSize, visualPdfPageLocation);
            }

            Logger.Debug("Exiting RenderVisual().");
        }

        /// <summary>
        /// Disables transparency for this visualization.
        /// </summary>
        private void DisableTransparency()
        {
            // Disable any transparency
            IEltenoVisualization eltenoVisualization = this.eltenoVisual.As<IEltenoVisualization>();
            // Only visualizations that support transparency and currently have some are reset.
            if (eltenoVisualization != null &&
              eltenoVisualization.SupportsTransparency &&
              eltenoVisualization.HasTransparency())
            {
                eltenoVisualization.ResetTransparency();
            }
        }

        #endregion
    }
}
