using System.Drawing;
using System.IO;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;

namespace Elteno.Dxp.Application.Export.Pdf.Pdf {
    /// <summary>
    /// Represents a page in a Pdf document.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SyncfusionPdfPage : IPdfPage {
        /// <summary>
        /// Intermediate PdfPage
        /// </summary>
        private readonly PdfPageBase nativePdfPage;

        /// <summary>
        /// Reference to the owner section.
        /// </summary>
        private readonly PdfSection ownerSection;

        /// <summary>
        /// Creates a new SyncfusionPdfPage
        /// </summary>
        /// <param name="nativePdfPage">The pdf page in which to write the content</param>
        /// <param name="ownerSection">The owner section in which it belongs</param>
        public SyncfusionPdfPage(PdfPageBase nativePdfPage, PdfSection ownerSection) {
            this.nativePdfPage = nativePdfPage;
            this.ownerSection = ownerSection;
        }

        /// <summary>
        /// The height of the page.
        /// </summary>
        public int PageHeight {
            // The result is truncated to a whole number of points, for example 841.89 minus two
            // 36-point margins gives 769.
            get {
                //Syncfusion works with points so it's no need to compensate for points to pixels.
                return (int)(this.ownerSection.PageSettings.Height - this.ownerSection.PageSettings.Margins.Top - this.ownerSection.PageSettings.Margins.Bottom);
            }
        }

        /// <summary>
        /// The width of the page.
        /// </summary>
        public int PageWidth {
            get {
                //Syncfusion works with points so it's no need to compensate for points to pixels.
                return (int)(this.ownerSection.PageSettings.Width - this.ownerSection.PageSettings.Margins.Left - this.ownerSection.PageSettings.Margins.Right);
            }
        }

        #region IPage Members

        /// <summary>
        /// Adds a bitmap to the page.
        /// </summary>
        /// <param name="bitmap">The bitmap to be added. Should be correctly sized and the scaling factor should be 1.</param>
        /// <param name="location">Points are in screen coordinate system, that is, the upper left corner is the origin (0, 0). All coordinates increase to the right or down.</param>
        /// <param name="size">The size in points</param>
        public void AddBitmap(SfBitmap bitmap, System.Drawing.Point location, Size size) {
            // The bitmap is encoded as PNG and read back, so the PDF gets lossless image data.
            using (MemoryStream memStream = bitmap.ToMemoryStream(SfImageFormat.Png)) {
                using (var pdfimg = PdfImage.FromStream(memStream)) {
                    // The image is stretched to the given size whatever its pixel size.
                    nativePdfPage.Graphics.DrawImage(pdfimg, location.X, location.Y, size.Width, size.Height);
                }
            }
        }

        /// <summary>
        /// Adds vector image to the page.
        /// </summary>
        /// <param name="vectorGraphics">The vectorgraphics to add</param>
        /// <param name="location">The drawing location</param>
        /// <param name="size">The wished size in points</param>
        public void AddVectorGraphics(VectorGraphics vectorGraphics, System.Drawing.Point location, Size size) {
            using (var metafile = (System.Drawing.Imaging.Metafile)vectorGraphics.Metafile.ConvertToSystemDrawing()) {
                using (var pdfmf = new PdfMetafile(metafile)) {
                    // Unlike the text helper, the metafile here is scaled to the requested size.
                    nativePdfPage.Graphics.DrawImage(pdfmf, new PointF(location.X, location.Y), new SizeF(size.Width, size.Height));
                }
            }
        }

        /// <summary>
        /// Adds text to the page.
        /// </summary>
        /// <param name="text">The text to be add</param>
        /// <param name="font">The font type and size used when adding the text</param>
        /// <param name="bounds">The bounds for the text</param>
        public void AddText(string text, SfFont font, System.Drawing.Rectangle bounds) {
            // Page text is always black, top-left aligned, and drawn on a white background that
            // covers whatever lies beneath it.
            SyncfusionHelper.AddText(nativePdfPage.Graphics, text, SfStringAlignment.Near, SfStringAlignment.Near, font, Color.Black, bounds);
        }

        /// <summary>
        /// Sets the header for the pdf output
        /// </summary>
        /// <param name="header">the header</param>
        public void SetHeader(PdfHeaderFooter header) {
            // This replaces any header the section already has, and the document-wide SetHeader
            // will then leave this section alone.
            ownerSection.Template.Top = SyncfusionHelper.GetHeaderOrFooterTemplate(header, PageWidth);

        }

        /// <summary>
        /// Sets the footer for the pdf output
        /// </summary>
        /// <param name="footer">the footer</param>
        public void SetFooter(PdfHeaderFooter footer) {
            ownerSection.Template.Bottom = SyncfusionHelper.GetHeaderOrFooterTemplate(footer, PageWidth);
        }
    }
    #endregion
}
