using System.Runtime.InteropServices;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    /// <summary>
    /// Structure to hold catalog information, as ListSapBwCatalogs returns it inline in an array.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CatalogInformation
    {
        /// <summary>
        /// Catalog name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string CatalogName;
    }
}
