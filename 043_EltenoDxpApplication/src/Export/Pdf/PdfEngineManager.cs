/*
 * Supplies the PDF document implementation for export, a new Syncfusion-backed document on every
 * call.
 */
using Elteno.Dxp.Application.Export.Pdf.Pdf;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf {
    [DoNotUseOutsideAssembly]
    internal static class PdfEngineManager {
        public static IPdfDocument CreatePdfDocument() {
            return new SyncfusionPdfDocument();
        }
    }
}
