namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    using System;

    /// <summary>
    /// Composite members are bit unions: AllTables = 1|2|4 = 7, All = 1|2|4|8|16 = 31. A new flag
    /// must be folded into them by hand.
    /// </summary>
    [Flags]
    internal enum SchemaContext
    {
        /// <summary>
        /// Zero, so HasFlag(Unspecified) is true for every value; compare with == instead.
        /// </summary>
        Unspecified = 0,
        SourceTable = 1,
        CustomQuery = 2,
        StoredProcedure = 4,
        Column = 8,
        NamedParameter = 16,
        AllTables = 7,
        All = 31,
        /// <summary>
        /// A column of a source table: SourceTable|Column = 9.
        /// </summary>
        TableColumn = 9,
        /// <summary>
        /// A column of a stored procedure's result set: StoredProcedure|Column = 12.
        /// </summary>
        StoredProcedureResultSetColumn = 12,
    }
}
