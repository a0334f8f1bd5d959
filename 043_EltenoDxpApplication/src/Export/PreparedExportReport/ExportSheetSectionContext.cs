/*
 * Groups bookmark and filter contexts as section-level without adding any members.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    [DoNotUseOutsideAssembly]
    internal abstract class ExportSheetSectionContext : ExportSheetContext
    {
        protected ExportSheetSectionContext()
        {
        }
    }
}
