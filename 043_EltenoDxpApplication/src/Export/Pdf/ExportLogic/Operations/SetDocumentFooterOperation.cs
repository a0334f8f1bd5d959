/*
 * Sets the document footer from a stored definition by passing it to the document's SetFooter when
 * executed. It creates no page of its own, so its page count is zero.
 */
using Elteno.Dxp.Application.Export.Pdf.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.ExportLogic.Operations
{
    [DoNotUseOutsideAssembly]
    internal sealed class SetDocumentFooterOperation : SetDocumentHeaderFooterOperation
    {
        internal SetDocumentFooterOperation(IPdfDocument document, PdfHeaderFooter footerDefinition)
            : base(document, footerDefinition)
        {
        }

        public override string OperationDescription
        {
            get { return "Creating document footer."; }
        }

        public override int PdfPageCount
        {
            // Zero, because executing this operation creates no page.
            get { return 0; }
        }

        protected override void ExecuteCore()
        {
            Document.SetFooter(this.HeaderFooterDefinition);
        }
    }
}
