using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Export
{
    /// <summary>
    /// Specifies the different output file types that can be exported
    /// </summary>
    [ApiVersion("2.0")]
    public static class OutputFileTypes
    {
        /// <summary>
        /// File type for EltenoDataFile
        /// </summary>
        [ApiVersion("2.0")]
        public const string Stdf = "Stdf";
        /// <summary>
        /// File type for spreadsheet
        /// </summary>
        [ApiVersion("2.0")]
        public const string Spreadsheet = "Spreadsheet";
    }
}
