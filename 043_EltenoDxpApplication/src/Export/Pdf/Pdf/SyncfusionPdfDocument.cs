using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Threading;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;

namespace Elteno.Dxp.Application.Export.Pdf.Pdf {
    /// <summary>
    /// Represents a document inside a Pdf file. 
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SyncfusionPdfDocument : IPdfDocument {
        /// <summary>
        /// The pdfDocument in which the page belongs
        /// </summary>
        private readonly PdfDocument nativePdfDocument;

        /// <summary>
        /// The last section added to the document.
        /// </summary>
        private PdfSection lastSection;

        /// <summary>
        /// The document's pages
        /// </summary>
        private readonly List<IPdfPage> pages;

        /// <summary>
        /// PdfPageSize cache
        /// </summary>
        private readonly Dictionary<string, Size> pageSizeCache;

        /// <summary>
        /// Creates a SyncfusionPdfDocument as a abstraction layer
        /// for the Syncfusion library.
        /// </summary>
        public SyncfusionPdfDocument() {
            // The lifetime of the native document ends in Save, which closes it.
            nativePdfDocument = new PdfDocument();
            lastSection = null;
            pages = new List<IPdfPage>();
            pageSizeCache = new Dictionary<string, Size>();
        }

        #region IPdfDocument Members

        /// <summary>
        /// The pages of the document.
        /// </summary>
        public ReadOnlyCollection<IPdfPage> Pages {
            // Callers get a read-only view of the live list, so it also shows pages added later.
            get { return pages.AsReadOnly(); }
        }

        /// <summary>
        /// Create a new empty page.
        /// </summary>
        public IPdfPage CreateNewPage(PaperSize paperSize, PageOrientation pageOrientation, Margins margins) {
            // Each page gets its own section, so size, orientation and margins can differ from
            // page to page, and headers and footers are set per section.
            lastSection = nativePdfDocument.Sections.Add();
            lastSection.PageSettings.Size = MapPageSize(paperSize);
            lastSection.PageSettings.Orientation = MapPageOrientation(pageOrientation);
            lastSection.PageSettings.Margins = new PdfMargins {
                Left = (float)margins.Left,
                Top = (float)margins.Top,
                Right = (float)margins.Right,
                Bottom = (float)margins.Bottom
            };
            // The page keeps a reference to its section so it can read the page size and margins
            // and set header templates.
            var page = new SyncfusionPdfPage(lastSection.Pages.Add(), lastSection);
            pages.Add(page);
            return page;
        }

        /// <summary>
        /// Gets the a PdfPage's size.
        /// </summary>
        public Size GetPdfPageSize(PaperSize paperSize, PageOrientation pageOrientation, Margins margins) {
            // The cache key holds paper size, orientation and margins, since all of them affect
            // the usable page size.
            var key = string.Format(Thread.CurrentThread.CurrentCulture, "{0}|{1}|{2}|{3}|{4}|{5}", paperSize.ToString(), pageOrientation.ToString(), margins.Left, margins.Top, margins.Right, margins.Bottom);
            if (pageSizeCache.ContainsKey(key)) return pageSizeCache[key];
            // A separate document is used just for measuring, so the real document gains no extra
            // section or page.
            var document = new SyncfusionPdfDocument();
            var pdfPage = document.CreateNewPage(paperSize, pageOrientation, margins);
            var size = new Size(pdfPage.PageWidth, pdfPage.PageHeight);
            pageSizeCache.Add(key, size);
            return size;
        }

        /// <summary>
        /// Stores the current document to a specified stream.
        /// </summary>
        public void Save(Stream stream) {
            // A handler is attached before saving; see the handler's comment. It is attached on
            // each call.
            nativePdfDocument.SaveProgress += NativePdfDocument_SaveProgress;
            nativePdfDocument.Save(stream);
            // Close(true) ends the native document right after saving, so this document cannot be
            // saved again or changed afterwards.
            nativePdfDocument.Close(true);
        }

        /// <summary>
        /// Sets the document header
        /// </summary>
        /// <param name="header">the header to be set</param>
        public void SetHeader(PdfHeaderFooter header) {
            // Sections that already have a header, for example one set through a page, keep it;
            // only sections without one get this header.
            foreach (PdfSection section in nativePdfDocument.Sections) {
                if (section.Template.Top == null) {
                    // The width is the page width minus left and right margins, the same area the
                    // page reports as PageWidth.
                    var rectSize = section.PageSettings.Width - section.PageSettings.Margins.Left - section.PageSettings.Margins.Right;
                    section.Template.Top = SyncfusionHelper.GetHeaderOrFooterTemplate(header, rectSize);
                }
            }
        }

        /// <summary>
        /// Sets the document footer
        /// </summary>
        /// <param name="footer">the footer to be set</param>
        public void SetFooter(PdfHeaderFooter footer) {
            foreach (PdfSection section in nativePdfDocument.Sections) {
                // As with headers, only sections without a footer are filled in.
                if (section.Template.Bottom == null) {
                    var rectSize = section.PageSettings.Width - section.PageSettings.Margins.Left -
                                   section.PageSettings.Margins.Right;
                    section.Template.Bottom = SyncfusionHelper.GetHeaderOrFooterTemplate(footer, rectSize);
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets the PdfPageOrientation from Elteno PageOrientation
        /// </summary>
        static private PdfPageOrientation MapPageOrientation(PageOrientation pageOrientation) {
            // Any value other than Landscape maps to portrait.
            var pdfPageOrientation = PdfPageOrientation.Portrait;
            if (pageOrientation == PageOrientation.Landscape) {
                pdfPageOrientation = PdfPageOrientation.Landscape;
            }
            return pdfPageOrientation;
        }

        /// <summary>
        /// Gets the PdfPageSize from Elteno PaperSize
        /// </summary>
        static private SizeF MapPageSize(PaperSize paperSize) {
            // Only the listed paper sizes are supported; any other value throws rather than
            // falling back to A4.
            var resultPageSize = PdfPageSize.A4;
            switch (paperSize) {
                case PaperSize.A0:
                    resultPageSize = PdfPageSize.A0;
                    break;

                case PaperSize.A1:
                    resultPageSize = PdfPageSize.A1;
                    break;

                case PaperSize.A2:
                    resultPageSize = PdfPageSize.A2;
                    break;

                case PaperSize.A3:
                    resultPageSize = PdfPageSize.A3;
                    break;

                case PaperSize.A4:
                    resultPageSize = PdfPageSize.A4;
                    break;

                case PaperSize.A5:
                    resultPageSize = PdfPageSize.A5;
                    break;

                case PaperSize.Letter:
                    resultPageSize = PdfPageSize.Letter;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("paperSize", string.Format(Thread.CurrentThread.CurrentCulture, "Paper size of {0} not supported!", paperSize));
            }
            return resultPageSize;
        }

        /// <summary>
        /// Handles the PDF document save progress event. Prevents a minor NullReferenceException bug in Syncfusion Pdf.dll v2.9.51 from popping up when saving.
        /// </summary>
        static private void NativePdfDocument_SaveProgress(object sender, ProgressEventArgs arguments) {
            //This just intentionally left blank
        }
    }
}
