/*
 * Holds the editable parts of a DataConnection: its library item and a settings builder seeded
 * from the connection's description and from a DataConnectionLinkBuilder wrapping its link. The
 * settings builder is read-only here, so callers edit it in place, while the library item can be
 * replaced outright.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Mutable for <see cref="DataConnection"/>
    /// </summary>
    internal sealed class DataConnectionBuilder
    {
        private readonly DataConnectionSettingsBuilder dataConnectionSettingsBuilder = default!;
        private DataAccessLibraryItem libraryItem = default!;

        public DataConnectionBuilder(DataConnection dataConnection)
        {
            this.libraryItem = dataConnection.LibraryItem;
            this.dataConnectionSettingsBuilder = new DataConnectionSettingsBuilder(dataConnection.Description, new DataConnectionLinkBuilder(dataConnection.DataConnectionLink));
        }

        public DataConnectionSettingsBuilder SettingsBuilder
        {
            get { return this.dataConnectionSettingsBuilder; }
        }

        public DataAccessLibraryItem LibraryItem
        {
            get { return this.libraryItem; }
            // Assigning here changes only this builder's field; the DataConnection passed to the
            // constructor keeps its own library item.
            set { this.libraryItem = value; }
        }
    }
}
