namespace Elteno.Dxp.Data.Adapters.Redshift
{
    /// <summary>
    /// Different table types in Redshift
    /// </summary>
    internal static class TableType
    {
        /// <summary>
        /// ExternalTable
        /// </summary>
        public const string ExternalTable = "EXTERNAL TABLE";

        /// <summary>
        /// Table
        /// </summary>
        public const string Table = "TABLE";

        /// <summary>
        /// View
        /// </summary>
        public const string View = "VIEW";
    }
}
