namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// What a table of an OData query reads.
    /// </summary>
    internal enum ODataTableType
    {
        /// <summary>A resource (entity set), read with a query URL.</summary>
        Query = 0,

        /// <summary>A navigation property of a resource.</summary>
        Navigation = 1,

        /// <summary>A function import, called with its parameters.</summary>
        FunctionImport = 2,
    }
}
