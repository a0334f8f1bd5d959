using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Capable of providing specific database source information
    /// </summary>
    internal interface IDataBaseInfoProvider {
        /// <summary>
        /// Returns the source type for this database
        /// </summary>
        /// <returns>The source type</returns>
        DataAdapterTypeIdentifier GetSourceType();

        /// <summary>
        /// Returns information about how to describe the source of this database in the UI
        /// </summary>
        /// <returns>Attribute collection</returns>
        ReadOnlyAttributes GetSourceInfo();

        /// <summary>
        /// Returns name translation lookup tables for use with <see cref="API.ColumnStrategy.Query"/>
        /// </summary>
        /// <returns>Attribute collection</returns>
        ReadOnlyAttributes GetKnownKeyLookup();
    }
}
