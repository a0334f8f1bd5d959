/*
 * Answers the "Bookmark" key with the name given at construction. Every other key falls through to
 * the base class, which reports it as undefined.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    [DoNotUseOutsideAssembly]
    internal class ExportSheetBookmarkContext : ExportSheetSectionContext
    {
        private readonly string bookmarkName;

        public ExportSheetBookmarkContext(string bookmarkName)
        {
            this.bookmarkName = bookmarkName;
        }

        internal override object GetValue(string method)
        {
            if (method == "Bookmark")
            {
                return bookmarkName;
            }
            return base.GetValue(method);
        }

        /// <summary>
        /// The clone gets the same name string, because the class holds no other state.
        /// </summary>
        internal override ExportSheetContext Clone()
        {
            return new ExportSheetBookmarkContext(bookmarkName);
        }
    }
}
