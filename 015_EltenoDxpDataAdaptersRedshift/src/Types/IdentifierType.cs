namespace Elteno.Dxp.Data.Adapters.Redshift.Types
{
    /// <summary>
    /// The different types of identifiers in the adapter
    /// </summary>
    public enum IdentifierType
    {
        /// <summary>
        /// Refers to a table
        /// </summary>
        Table,
        /// <summary>
        /// Refers to an array
        /// </summary>
        Array,
        /// <summary>
        /// Refers to an attribute on an element
        /// </summary>
        Attribute,
    }
}
