/*
 * Drives server-side library export and import, and also lists server directories and fetches logs
 * by id. Export and import copy the caller's item-type list into an array inside the delegate
 * handed to InvokeService, then pass it to the generated client. Listing and logs use
 * InvokeServiceWithRetry.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Services.WCF;

namespace Elteno.Dxp.Services.Library
{
	internal class LibraryImportExportService : EltenoWcfClient<LibraryImportExportServiceClient, ZalviniaSoapServices.LibraryImportExportService>, ILibraryImportExportService
	{
		[DoNotUseOutsideAssembly]
		internal LibraryImportExportService(EltenoPrincipal principal)
			: base(principal, "LibraryImportExportService", (binding, address) => new LibraryImportExportServiceClient(binding, address), -1, true)
		{
		}

		protected override Exception CreateCustomException(Exception exception)
		{
			return LibraryServiceException.CreateCustomException(exception);
		}

		public string ExportItem(string path, string locationId, IList<ItemType> itemTypes, bool includeAccessRights)
		{
			return InvokeService(() =>
			{
				// A null list is treated as no item types, so an empty array is sent instead of
				// failing on Count.
				if (itemTypes == null)
				{
					itemTypes = new List<ItemType>();
				}
				// Types are copied in order; for example, a list of three types becomes a
				// three-element array.
				ItemType[] itemTypesCollection = new ItemType[itemTypes.Count];
				for (int i = 0; i < itemTypes.Count; i++)
				{
					itemTypesCollection[i] = itemTypes[i];
				}

				return Service.exportItem(path, locationId, itemTypesCollection, includeAccessRights);
			});
		}

		public ListDirectoryResponse ListServerDirectory(string path)
		{
			return InvokeServiceWithRetry(() => Service.listServerDirectory(path));
		}

		public string ImportItem(string path, string locationId, ConflictResolution mode, bool includeAccessRights, bool pruneEmptyDirectories, IList<ItemType> itemTypes)
		{
			return InvokeService(() =>
			{
				// itemTypes must not be null here, since Count is read without a check.
				ItemType[] itemTypesCollection = new ItemType[itemTypes.Count];
				for (int i = 0; i < itemTypes.Count; i++)
				{
					itemTypesCollection[i] = itemTypes[i];
				}

				// The arguments go out in a different order from the parameters: mode, then
				// pruneEmptyDirectories, then includeAccessRights.
				return Service.importItem(path, locationId, itemTypesCollection, mode, pruneEmptyDirectories, includeAccessRights);
			});
		}

		public string[] GetLogs(string id)
		{
			return InvokeServiceWithRetry(() => Service.listLog(id));
		}
	}
}
