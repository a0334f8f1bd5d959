using System.Collections.Generic;

using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Library;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Services;
using EltenoPrincipal = Elteno.Dxp.Services.EltenoPrincipal;
using LibraryImportExportService = Elteno.Dxp.Services.Library.LibraryImportExportService;

namespace Elteno.Dxp.Framework.Library
{
    /// <summary>
    /// Thin wrapper over the library import/export web service; every call goes through the service
    /// of the current principal.
    /// </summary>
    internal sealed class LibraryImportExportManager
    {
        public enum ConflictResolution
        {
            /// <summary>
            /// Resolves a conflict by renaming the incoming item so that it gets a unique path in the order item1, item2, etc..
            /// </summary>
            Rename,

            /// <summary>
            /// Resolves a conflict by merging and replacing existing items with new items. Any items left in the existing items after the merge will remain in place. The existing items will replace incoming items.
            /// </summary>
            Merge,

            /// <summary>
            /// Resolves a conflict by replacing the existing item with the incoming item.
            /// </summary>
            Replace,
        }

        public string ExportItem(string path, string locationId, IList<ItemType> types, bool includeAccessRights)
        {
            return Service.ExportItem(path, locationId, types, includeAccessRights);
        }

        public ListDirectoryResponse ListServerDirectory(string path)
        {
            return Service.ListServerDirectory(path);
        }

        public string ImportItem(string path, string locationId, ConflictResolution mode, bool includeAccessRights, bool pruneEmptyDirectories, IList<ItemType> itemTypes)
        {
            // Rename is the starting value, so a mode outside the three known cases is sent to the
            // server as Rename.
            var mode3 = Elteno.Dxp.Services.ZalviniaSoapServices.ConflictResolution.Rename;
            switch (mode)
            {
                case ConflictResolution.Rename:
                    mode3 = Elteno.Dxp.Services.ZalviniaSoapServices.ConflictResolution.Rename;
                    break;
                case ConflictResolution.Merge:
                    mode3 = Elteno.Dxp.Services.ZalviniaSoapServices.ConflictResolution.Merge;
                    break;
                case ConflictResolution.Replace:
                    mode3 = Elteno.Dxp.Services.ZalviniaSoapServices.ConflictResolution.Replace;
                    break;
            }

            // The returned string is passed back unchanged; GetLogs takes a job id.
            return Service.ImportItem(path, locationId, mode3, includeAccessRights, pruneEmptyDirectories, itemTypes);
        }

        public string[] GetLogs(string jobId)
        {
            return Service.GetLogs(jobId);
        }

        private ILibraryImportExportService Service
        {
            // Resolved on every access rather than cached, so each call uses the principal current
            // at that moment; CurrentNotNull implies there must be one.
            get { return EltenoPrincipal.CurrentNotNull.GetWebService<LibraryImportExportService>(); }
        }
    }
}
