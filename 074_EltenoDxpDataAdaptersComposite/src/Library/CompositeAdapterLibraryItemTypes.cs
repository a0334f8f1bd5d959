/*
 * Defines the library's four item types, each with a fixed type name, a lazily read localized
 * display name and an icon. DatabaseFolder uses the embedded icon, while the other folders use the
 * standard folder icon.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.Adapters.Composite.Properties;

namespace Elteno.Dxp.Data.Adapters.Composite.Library
{
    static class CompositeAdapterLibraryItemTypes
    {
        /// <summary>
        /// OpenItemCore compares an item's TypeName with this Name and with DataTable's to decide
        /// what to open.
        /// </summary>
        internal static readonly AdapterLibraryItemType DatabaseFolder = AdapterLibraryItemType.CreateFolder(
            "Elteno.Composite.DatabaseFolder",
            () => Resources.DatabaseFolderItemTypeDisplayName)
            .Icon(CompositeAdapterLibraryItemIcons.DatabaseFolder);

        internal static readonly AdapterLibraryItemType CatalogFolder = AdapterLibraryItemType.CreateFolder(
            "Elteno.Composite.CatalogFolder",
            () => Resources.CatalogItemTypeDisplayName)
            .Icon(AdapterLibraryItemIcon.Folder);

        internal static readonly AdapterLibraryItemType SchemaFolder = AdapterLibraryItemType.CreateFolder(
            "Elteno.Composite.SchemaFolder",
            () => Resources.SchemaItemTypeDisplayName)
            .Icon(AdapterLibraryItemIcon.Folder);

        /// <summary>
        /// DataTable is the only non-folder type and the only one with a separate disabled icon.
        /// </summary>
        internal static readonly AdapterLibraryItemType DataTable = AdapterLibraryItemType.Create(
            "Elteno.Composite.DataTable",
            () => Resources.DataTableItemTypeDisplayName)
            .Icon(AdapterLibraryItemIcon.DataTable)
            .IconDisabled(AdapterLibraryItemIcon.DisabledDataTable);

        /// <summary>
        /// Yields all four types in declaration order, for GetCustomItemTypesCore.
        /// </summary>
        internal static IEnumerable<AdapterLibraryItemType> AllItemTypes()
        {
            yield return DatabaseFolder;
            yield return CatalogFolder;
            yield return SchemaFolder;
            yield return DataTable;
        }
    }
}
