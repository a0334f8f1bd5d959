/*
 * Holds a paper size and orientation pair for display in a list. ToString joins the two localized
 * names with " - ". Equality and hashing use only the two enum values, so separately built
 * instances for the same layout match.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.Pdf;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class PageLayoutPresentation
    {
        private readonly string pageSizeLocalText;
        private readonly string pageOrientationLocalText;

        private readonly PaperSize paperSize;
        private readonly PageOrientation pageOrientation;

        public PageLayoutPresentation(PaperSize paperSize, PageOrientation pageOrientation)
        {
            this.paperSize = paperSize;
            this.pageOrientation = pageOrientation;
            // The localized texts are looked up once here and not refreshed later.
            this.pageSizeLocalText = LocalizationManager.GetLocalizedTextForPageSize(paperSize);
            this.pageOrientationLocalText = LocalizationManager.GetLocalizedTextForPageOrientation(pageOrientation);
        }

        public PaperSize PaperSize
        {
            get { return paperSize; }
        }

        public PageOrientation PageOrientation
        {
            get { return pageOrientation; }
        }

        public override string ToString()
        {
            return pageSizeLocalText + " - " + pageOrientationLocalText;
        }

        public override bool Equals(object obj)
        {
            var check = obj as PageLayoutPresentation;
            // The localized strings are ignored, so equality depends only on the paper size and
            // orientation.
            return check != null && check.PaperSize == PaperSize && check.PageOrientation == PageOrientation;
        }

        public override int GetHashCode()
        {
            const int seed = 13;
            const int val = 7;

            unchecked
            {
                // Combines the two hashes as (91 + paper hash) * 7 + orientation hash, so swapping
                // the two hash values gives a different result. Unchecked lets overflow wrap.
                return (seed * val + paperSize.GetHashCode()) * val + pageOrientation.GetHashCode();
            }
        }
    }
}
