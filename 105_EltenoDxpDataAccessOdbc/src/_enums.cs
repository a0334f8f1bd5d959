/*
 * Gives typed names to ODBC connection attributes and concise data types, with each value taken
 * from the SqlExt constants so that calls can pass enums instead of raw numbers.
 */
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Data.Access.Odbc
{
    // For SQLSetConnectAttrW (bitmask 0000 0000 0000 0000 0100 0000 0000 0110)
    internal enum ConnectionAttribute
    {
        /// <summary>
        /// The suppression cites the shared justification text for the ODBC-style constant names.
        /// </summary>
        [SuppressMessage("Stylecop.CsharpMaintainabilityRules", "SA1308:VariableNamesMustNotBePrefixed", Justification = SuppressionJustifications.NameFromSqlExt)]
        CurrentCatalog = SqlExt.SQL_ATTR_CURRENT_CATALOG,
        [SuppressMessage("Stylecop.CsharpMaintainabilityRules", "SA1308:VariableNamesMustNotBePrefixed", Justification = SuppressionJustifications.NameFromSqlExt)]
        MetadataId = SqlExt.SQL_ATTR_METADATA_ID,
    }

    /// <summary>
    /// Concise data types supported by Odbc.
    /// </summary>
    public enum ConciseType
    {
        /// <summary>
        /// No concise type
        /// </summary>
        None = 0,
        /// <summary>
        /// Each member equals its SqlExt constant, so it can be passed straight to the driver.
        /// </summary>
        Date = SqlExt.SQL_TYPE_DATE,
        Time = SqlExt.SQL_TYPE_TIME,
        TimeStamp = SqlExt.SQL_TYPE_TIMESTAMP,
    }
}
