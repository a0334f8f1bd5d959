/*
 * A number format that also records whether a time span includes days; the constructor that takes
 * a format code rejects ids below CustomFormatStart.
 */
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export.Excel
{
    internal class ExcelTimeSpanNumberFormat : ExcelNumberFormat
    {
        public ExcelTimeSpanNumberFormat(uint numberFormatId, bool hasDays) : base(numberFormatId)
        {
            this.HasDays = hasDays;
        }

        public ExcelTimeSpanNumberFormat(uint numberFormatId, string formatCode, bool hasDays) : base(numberFormatId, formatCode)
        {
            Robustness.ValidateArgumentRange("numberFormatId", ExcelNumberFormatFactory.CustomFormatStart, uint.MaxValue, numberFormatId);
            this.HasDays = hasDays;
        }

        public bool HasDays { get; private set; }
    }
}
