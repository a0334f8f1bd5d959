using System;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using Syncfusion.Pdf.Graphics;
using SyncfusionPdf = Syncfusion.Pdf;

namespace Elteno.Dxp.Application.Export.Pdf.Pdf {
    using Drawing = System.Drawing;

    /// <summary>
    /// Helper methods for importing contents to Pdf using syncfusion's library
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class SyncfusionHelper {
        /// <summary>
        /// Adds text to the Pdf page
        /// </summary>
        /// <param name="graphics">the graphics to which text should be added</param>
        /// <param name="text">The text that should be added</param>
        /// <param name="horizontalAlignment">The horizantial alignment</param>
        /// <param name="verticalAlignment">The vertical alignment</param>
        /// <param name="font">The font type and size of the text</param>
        /// <param name="fontColor">The color of the text</param>
        /// <param name="bounds">The bounds for the text</param>
        public static void AddText(PdfGraphics graphics, string text, SfStringAlignment horizontalAlignment,
            SfStringAlignment verticalAlignment, SfFont font, Drawing.Color fontColor, Drawing.RectangleF bounds) {
            //To overcome GDI bug, paint to vector graphics and then paint the vector graphic to the Pdf document.
            int width = Convert.ToInt32(Math.Round(new PdfUnitConvertor().ConvertToPixels(bounds.Size, PdfGraphicsUnit.Point).Width));
            // Width and height are rounded separately from the same point-to-pixel conversion; the
            // white fill and the text layout below use these pixel values, not the point bounds.
            int height = Convert.ToInt32(Math.Round(new PdfUnitConvertor().ConvertToPixels(bounds.Size, PdfGraphicsUnit.Point).Height));
            Drawing.Size size = new Drawing.Size(width, height);
            // The text is first drawn into an EMF metafile and that metafile is then placed on the
            // PDF page, so the PDF receives vector drawing instead of direct text output.
            using (var vg = VectorGraphics.CreateVectorGraphics(size, SfEmfType.EmfOnly)) {
                using (var fontBrush = new SfSolidBrush(fontColor)) {
                    // Drawing must finish before the metafile is read further down; reading it
                    // inside this block could see an incomplete recording.
                    using (vg.SynchronizeRendering()) {
                        // LineLimit shows only whole lines, so text taller than the box loses its
                        // last lines rather than showing them cut in half.
                        using (var sf = new SfStringFormat {
                            FormatFlags = SfStringFormatFlags.LineLimit,
                            Alignment = horizontalAlignment,
                            LineAlignment = verticalAlignment
                        }) {
                            // The white background is part of the metafile, so anything already
                            // drawn under these bounds on the page is covered.
                            vg.Graphics.FillRectangle(SfBrushes.White, new Drawing.Rectangle(0, 0, width, height));
                            vg.Graphics.DrawString(text, font, fontBrush,
                                new Drawing.RectangleF(0, 0, width, height), sf);
                        }
                    }

                    // Both the converted metafile and the PDF wrapper are disposed right after
                    // drawing, so the page must not hold a reference to them beyond this call.
                    using (var metafile = (Drawing.Imaging.Metafile)vg.Metafile.ConvertToSystemDrawing()) {
                        using (var pdfmf = new PdfMetafile(metafile)) {
                            // Only the location is passed, so the metafile keeps its own size; it
                            // is not stretched to the point bounds.
                            graphics.DrawImage(pdfmf, bounds.Location);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the  header or footer template to be added to the Pdf document.
        /// </summary>
        /// <param name="headerOrFooter">The header or footer</param>
        /// <param name="width">Width of the header/footer</param>
        /// <returns>Header or footer pdf template</returns>
        public static SyncfusionPdf.PdfPageTemplateElement GetHeaderOrFooterTemplate(
            PdfHeaderFooter headerOrFooter, double width) {
            //Check if height is sufficent for this header/footer
            //Create dummy graphics to perform measurements
            using (var bitmap = new SfBitmap((int)width, 800)) {
                // The 800-pixel-high bitmap exists only to get a graphics object for measuring;
                // nothing drawn on it is kept.
                using (var graphics = SfGraphics.FromImage(bitmap)) {
                    //This set of Strings should contain one string with the tallest charactrs matching  the entire alphabet.
                    var charHeight =
                        graphics.MeasureString("ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890", headerOrFooter.Font)
                            .Height;
                    // The height only ever grows, and the caller's object is changed in place, so
                    // later headers or footers that reuse the same object keep the larger height.
                    if (charHeight > headerOrFooter.Height) {
                        //Add some extra padding above and below the font
                        headerOrFooter.Height = (int)(charHeight + 2);
                    }
                }
            }

            // The template has the full given width and the possibly enlarged height; each section
            // below gets one third of that width.
            var rectangle = new Drawing.RectangleF(0, 0, (float)width, headerOrFooter.Height);
            var template = new SyncfusionPdf.PdfPageTemplateElement(rectangle);
            // Integer truncation can leave up to two points unused on the right, for example a
            // width of 500 gives thirds of 166, so the right section ends at 498.
            var oneThirdWidth = (int)(rectangle.Width / 3);
            if (headerOrFooter.Left != null) {
                // Text sections with empty text are skipped; page-number and date sections are
                // always drawn.
                if (headerOrFooter.Left.SectionType != HeaderFooterSectionType.Text || !string.IsNullOrEmpty(headerOrFooter.Left.Text)) {
                    //Draw left
                    DrawHeaderOrFooter(headerOrFooter.Left, template.Graphics,
                        headerOrFooter.Font, headerOrFooter.FontColor,
                        new Drawing.RectangleF(0, 0, oneThirdWidth, rectangle.Height), SfStringAlignment.Near);
                }
            }

            // Middle starts at one third of the width and is centred inside its own third.
            if (headerOrFooter.Middle != null) {
                if (headerOrFooter.Middle.SectionType != HeaderFooterSectionType.Text || !string.IsNullOrEmpty(headerOrFooter.Middle.Text)) {
                    //Draw Middle
                    DrawHeaderOrFooter(headerOrFooter.Middle, template.Graphics,
                        headerOrFooter.Font, headerOrFooter.FontColor,
                        new Drawing.RectangleF(oneThirdWidth, 0, oneThirdWidth, rectangle.Height),
                        SfStringAlignment.Center);
                }
            }

            // Right starts at two thirds of the width and is right-aligned inside its own third.
            if (headerOrFooter.Right != null) {
                if (headerOrFooter.Right.SectionType != HeaderFooterSectionType.Text || !string.IsNullOrEmpty(headerOrFooter.Right.Text)) {
                    //Draw Right 
                    DrawHeaderOrFooter(headerOrFooter.Right, template.Graphics,
                        headerOrFooter.Font, headerOrFooter.FontColor,
                        new Drawing.RectangleF(oneThirdWidth * 2, 0, oneThirdWidth, rectangle.Height),
                        SfStringAlignment.Far);
                }
            }

            return template;
        }

        /// <summary>
        /// Text and date sections go through AddText, which draws a metafile, while page numbers
        /// use a native PDF field so each page can show its own number.
        /// </summary>
        private static void DrawHeaderOrFooter(HeaderFooterSection section, PdfGraphics graphics, SfFont font,
            Drawing.Color fontColor, Drawing.RectangleF rectangle, SfStringAlignment aligment) {
            var brush = new PdfSolidBrush(fontColor);
            // A new brush and TrueType font are built on every call, even for sections that never
            // use them.
            var pdfFont = new PdfTrueTypeFont(font.ConvertToSystemDrawing());
            var textAlignment = PdfTextAlignment.Left;
            // Alignments other than these three leave the text left-aligned.
            switch (aligment) {
                case SfStringAlignment.Near:
                    textAlignment = PdfTextAlignment.Left;
                    break;
                case SfStringAlignment.Center:
                    textAlignment = PdfTextAlignment.Center;
                    break;
                case SfStringAlignment.Far:
                    textAlignment = PdfTextAlignment.Right;
                    break;
            }

            switch (section.SectionType) {
                case HeaderFooterSectionType.Text:
                    //Add text with middle vertical alignment
                    AddText(graphics, section.Text, aligment, SfStringAlignment.Center, font, fontColor, rectangle);
                    break;
                case HeaderFooterSectionType.PageNumber:
                    // The page-number field is laid out within the section rectangle,
                    // middle-aligned vertically.
                    var pageNumberField = new SyncfusionPdf.PdfPageNumberField(pdfFont, brush) {
                        Bounds = rectangle,
                        StringFormat = new PdfStringFormat(textAlignment, PdfVerticalAlignment.Middle)
                    };
                    pageNumberField.Draw(graphics);
                    break;
                case HeaderFooterSectionType.Date:
                    // The date is taken once, when the template is built, so every page shows the
                    // same date in the current culture's long date format.
                    AddText(graphics, DateTime.Now.ToString("D",
                            System.Threading.Thread.CurrentThread.CurrentCulture), aligment, SfStringAlignment.Center,
                        font, fontColor, rectangle);
                    break;
                case HeaderFooterSectionType.DateTime:
                    // DateTime.Now is read twice, so the date and the time come from two separate
                    // readings; the time always uses the 24-hour pattern.
                    var dateTime = string.Format(System.Threading.Thread.CurrentThread.CurrentCulture, "{0} {1}",
                        DateTime.Now.ToString("D", System.Threading.Thread.CurrentThread.CurrentCulture),
                        DateTime.Now.ToString("HH:mm:ss", System.Threading.Thread.CurrentThread.CurrentCulture));
                    AddText(graphics, dateTime, aligment, SfStringAlignment.Center, font, fontColor, rectangle);
                    break;
                case HeaderFooterSectionType.ImageByPath:
                    // The image file named by the text is stretched over the section rectangle;
                    // an empty path draws nothing.
                    if (!string.IsNullOrEmpty(section.Text)) {
                        using (var stream = System.IO.File.OpenRead(section.Text)) {
                            using (var image = PdfImage.FromStream(stream)) {
                                graphics.DrawImage(image, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
