using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    [DoNotUseOutsideAssembly]
    internal class ExportSheetFilterContext : ExportSheetSectionContext
    {
        private readonly string currentFilterValue;

        public ExportSheetFilterContext(string value)
        {
            currentFilterValue = value;
        }

        internal override object GetValue(string method)
        {
            // Answers only Filter; every other name is left to other contexts on the stack.
            if (method == "Filter")
            {
                return currentFilterValue;
            }

            return base.GetValue(method);
        }

        internal override ExportSheetContext Clone()
        {
            return new ExportSheetFilterContext(this.currentFilterValue);
        }
    }
}
