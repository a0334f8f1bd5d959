namespace Elteno.Dxp.Services.Library
{
    using System;
    using System.Collections.Generic;

    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// Interface of the ZALVINIA SOAP services used to import/export items from/to the Elteno library.
    /// </summary>
    internal interface ILibraryImportExportService
    {
        #region ExportItem

        /// <summary>
        /// Exports a library item, and all of its subitems.
        /// </summary>
        /// <param name="path">The path of the Library item to export.</param>
        /// <param name="locationId">The ID of the Library folder in which the item resides.</param>
        /// <param name="types">The types of items to be exported. Items of other types will be ignored.</param>
        /// <param name="includeAccessRights">A value specifying whether or not to include access rights in the export.</param>
        /// <returns>ID of attached package containing the exported items.</returns>
        String ExportItem(String path, String locationId, IList<ItemType> types, bool includeAccessRights);

        /// <summary>
        /// Queries and lists the contents of the server filesystem mounted at the given path.
        /// </summary>
        /// <param name="path">The path to list.</param>
        /// <returns> An object containing file system items at the given path.</returns>
        ListDirectoryResponse ListServerDirectory(string path);

        /// <summary>
        /// Imports and commits library items. If an item with the same name as an item that is to be imported already exists, conflict resolution will occur.
        /// </summary>
        /// <param name="path">An exported package stored on the Elteno Server filesystem.</param>
        /// <param name="locationId">The ID of the Library location where the root folder should be placed.</param>
        /// <param name="mode">The conflict resolution mode: if erroneous or selected, conflicts will be ignored, administrator rights required unless conflict resolution is to keep old.</param>
        /// <param name="includeAccessRights">Include access rights in the import if true, default to false if an exported package without AR is imported.</param>
        /// <param name="pruneEmptyDirectories">Remove any empty directories encountered while importing if true, default to true.</param>
        /// <param name="itemTypes">The itemtypes to import, null or empty to import all items.</param>
        /// <returns> ID of the imported folder.</returns>
        String ImportItem(String path, String locationId, ConflictResolution mode, Boolean includeAccessRights, Boolean pruneEmptyDirectories, IList<ItemType> itemTypes);

        /// <summary>
        /// Returns the log for the specified job.
        /// </summary>
        /// <param name="id">The id of the job. The id of a job is found in the response (unsignedLong in the ExportResponse/MoveResponse) of a successful export or import call.</param>
        /// <returns> An array containing log messages.</returns>
        String[] GetLogs(string id);
        #endregion
    }
}
