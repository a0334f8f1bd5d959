/*
 * Shared base for the header and footer operations. It stores the target document and a header or
 * footer definition and exposes both to subclasses, which override ExecuteCore and
 * OperationDescription. Left unoverridden, it reports an empty description and does nothing when
 * executed. PdfPageCount stays abstract, so each subclass must declare its own page count.
 */
using Elteno.Dxp.Application.Export.Pdf.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.ExportLogic.Operations
{
    [DoNotUseOutsideAssembly]
    internal abstract class SetDocumentHeaderFooterOperation : Operation
    {
        private readonly IPdfDocument document;

        private readonly PdfHeaderFooter headerFooterDefinition;

        protected SetDocumentHeaderFooterOperation(IPdfDocument document, PdfHeaderFooter headerfooterDefinition)
        {
            this.document = document;
            this.headerFooterDefinition = headerfooterDefinition;
        }

        public override string OperationDescription
        {
            get { return string.Empty; }
        }

        protected IPdfDocument Document
        {
            get { return this.document; }
        }

        protected PdfHeaderFooter HeaderFooterDefinition
        {
            get { return this.headerFooterDefinition; }
        }

        protected override void ExecuteCore()
        {
            // Do nothing
        }
    }
}
