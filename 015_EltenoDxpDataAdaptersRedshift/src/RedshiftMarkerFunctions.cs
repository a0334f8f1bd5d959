namespace Elteno.Dxp.Data.Adapters.Redshift
{
    /// <summary>
    /// Holds all the constants for Redshift-specific marker functions.
    /// </summary>
    public static class RedshiftMarkerFunctions
    {
        /// <summary>
        /// Gets a marker function giving the following results:
        /// * For a nested column, gets the column name that is unique to that part of the nesting
        ///   * And if it's top-level column then gets its name
        /// * For any other column, gets null
        /// </summary>
        /// <remarks>
        /// [label(NESTED_COLUMN_NAME)]
        /// </remarks>
        public const string NestedColumnNameMarker = "NESTED_COLUMN_NAME";
    }
}
