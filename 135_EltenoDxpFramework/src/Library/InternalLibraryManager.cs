using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Library;
using Elteno.Dxp.Services.UserDirectory;
using ServerItem = Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem;
using ServerItemType = Elteno.Dxp.Services.ZalviniaSoapServices.ItemType;
using ServerSearchParameters = Elteno.Dxp.Services.ZalviniaSoapServices.SearchParameters;
using ConflictResolution = Elteno.Dxp.Services.ZalviniaSoapServices.ConflictResolution;

namespace Elteno.Dxp.Framework.Library
{
	/// <summary>
	/// Reads, saves, lists, searches, copies, moves and deletes library entries through the server's
	/// library service, converting between <see cref="LibraryEntry"/> and the service's items. Each
	/// call goes to the server; a service failure is thrown as a <see cref="LibraryException"/>.
	/// </summary>
	internal sealed class InternalLibraryManager : IInternalLibraryManager
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(InternalLibraryManager));

		private readonly ILibraryService libraryService;
		private readonly IServiceProvider serviceProvider;

		/// <summary>
		/// Creates the manager on top of <paramref name="libraryService"/>; the connectivity service is
		/// looked up in <paramref name="serviceProvider"/> when it is needed. Online, the library's
		/// item types are read from the server here (a failure is thrown as a <see cref="LibraryException"/>).
		/// </summary>
		internal InternalLibraryManager(ILibraryService libraryService, IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNull("libraryService", libraryService);
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);
			this.libraryService = libraryService;
			this.serviceProvider = serviceProvider;
			if (IsOnline())
			{
				InternalLibraryItemType.InitializeGlobalData(this);
			}
		}

		/// <summary>
		/// The connectivity of the client to its server; null when none is registered.
		/// </summary>
		public ConnectivityService ConnectivityService
		{
			get { return serviceProvider.GetService(typeof(ConnectivityService)) as ConnectivityService; }
		}

		/// <summary>
		/// True when the client is online with a server, so the library can be reached.
		/// </summary>
		public bool IsOnline()
		{
			var connectivityService = ConnectivityService;
			return connectivityService != null && connectivityService.IsOnline && connectivityService.Server != null;
		}

		/// <summary>
		/// Throws a <see cref="LibraryException"/> (<see cref="LibraryExceptionFaultCode.ClientIsOffline"/>) when the client is offline.
		/// </summary>
		public void ValidateOnline()
		{
			if (!IsOnline())
			{
				throw new LibraryException(LibraryExceptionFaultCode.ClientIsOffline);
			}
		}

		/// <summary>
		/// Gets whether the current user holds the library administrator licence function.
		/// </summary>
		public static bool IsLibraryAdministrator()
		{
			var licenseManager = AnalysisServices.GetService<License.LicenseManager>();
			return licenseManager != null && licenseManager.IsEnabled(Licenses.Administrator.Functions.LibraryAdministrator);
		}

		/// <summary>
		/// Gets whether this client can read the format of the entry: true when the entry names no
		/// format version, or when one of its format versions is supported.
		/// </summary>
		public static bool ValidateEntry(LibraryEntry entry)
		{
			return string.IsNullOrEmpty(entry.FormatVersion)
				|| Persistence.FileFormat.FileMetadata.TryFindSupportedVersion(entry.FormatVersion, out _);
		}

		/// <summary>
		/// Fixes a description read from the server for display: null becomes empty and lone line
		/// feeds become the platform's line ends.
		/// </summary>
		public static string FixDescription(string description)
		{
			if (string.IsNullOrEmpty(description))
			{
				return string.Empty;
			}
			return description.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
		}

		/// <summary>
		/// Converts the service's items to entries; null gives an empty list.
		/// </summary>
		public static List<LibraryEntry> Convert(ServerItem[] items)
		{
			return items == null ? new List<LibraryEntry>() : items.Where(item => item != null).Select(item => new LibraryEntry(item)).ToList();
		}

		/// <summary>
		/// Gets the entry with the given id; throws a <see cref="LibraryException"/> (<see cref="LibraryExceptionFaultCode.EntryDoesNotExist"/>) if there is none.
		/// </summary>
		public LibraryEntry GetEntry(Guid entryId, LibraryEntry.Fields fieldsToGet)
		{
			var entry = TryGetEntry(entryId, fieldsToGet, true);
			if (entry == null)
			{
				throw new LibraryException(LibraryExceptionFaultCode.EntryDoesNotExist, Localization.FormatInvariant("The library entry {0} does not exist.", entryId));
			}
			return entry;
		}

		/// <summary>
		/// Gets the entry with the given id, or null if there is none.
		/// </summary>
		public LibraryEntry TryGetEntry(Guid entryId, LibraryEntry.Fields fieldsToGet)
		{
			return TryGetEntry(entryId, fieldsToGet, false);
		}

		/// <summary>
		/// Gets the entry with the given id, or null if there is none. Entries are not cached, so every
		/// call reads from the server whatever <paramref name="byPassCache"/> says.
		/// </summary>
		public LibraryEntry TryGetEntry(Guid entryId, LibraryEntry.Fields fieldsToGet, bool byPassCache)
		{
			ValidateOnline();
			var items = Invoke(() => libraryService.SafeLoadItems(new[] { GuidConverter.Convert(entryId) }, ToServerFields(fieldsToGet)));
			return Convert(items).FirstOrDefault();
		}

		/// <summary>
		/// Gets the entries with the given ids; ids with no entry are left out.
		/// </summary>
		public List<LibraryEntry> TryGetEntries(IEnumerable<Guid> ids, LibraryEntry.Fields fieldsToGet)
		{
			Robustness.ValidateArgumentNotNull("ids", ids);
			ValidateOnline();
			return Convert(Invoke(() => libraryService.SafeLoadItems(GuidConverter.Convert(ids), ToServerFields(fieldsToGet))));
		}

		/// <summary>
		/// Gets the entries from the root down to the entry with id <paramref name="childId"/>, both included.
		/// </summary>
		public IList<LibraryEntry> GetParentBranchForEntry(Guid childId, LibraryEntry.Fields fieldsToGet)
		{
			var branch = new List<LibraryEntry>();
			var visited = new HashSet<Guid>();
			Guid id = childId;
			while (visited.Add(id))
			{
				var entry = GetEntry(id, fieldsToGet);
				branch.Insert(0, entry);
				if (entry.IsRoot)
				{
					break;
				}
				id = entry.ParentId;
			}
			return branch;
		}

		/// <summary>
		/// Gets the root folder of the library.
		/// </summary>
		public LibraryEntry GetRoot()
		{
			var id = PathToId("/", InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
			return GetEntry(id, LibraryEntry.Fields.Path);
		}

		/// <summary>
		/// Gets the id of the item of the given type at <paramref name="path"/>, or <see cref="Guid.Empty"/> if there is none.
		/// </summary>
		public Guid PathToId(string path, InternalLibraryItemType type)
		{
			Robustness.ValidateArgumentNotNull("path", path);
			ValidateOnline();
			string id = Invoke(() => libraryService.SafePathToId(path, ToServerType(type)));
			return string.IsNullOrEmpty(id) ? Guid.Empty : GuidConverter.Convert(id);
		}

		/// <summary>
		/// Gets the path of the item with the given id, or null if there is none.
		/// </summary>
		public string IdToPath(Guid id)
		{
			ValidateOnline();
			return Invoke(() => libraryService.SafeIdToPath(GuidConverter.Convert(id)));
		}

		/// <summary>
		/// Gets the item types of the given labels from the server.
		/// </summary>
		public ServerItemType[] GetItemTypes(string[] labels)
		{
			if (labels == null || labels.Length == 0)
			{
				return new ServerItemType[0];
			}
			return Invoke(() => libraryService.LoadTypes(labels)) ?? new ServerItemType[0];
		}

		/// <summary>
		/// Gets the item types the server shows for the operation (purpose) <paramref name="operation"/>,
		/// e.g. "client.administrator.show.all".
		/// </summary>
		public IList<InternalLibraryItemType> GetTypesForOperation(string operation)
		{
			var pairs = Invoke(() => libraryService.LoadVisibleTypes(new[] { operation })) ?? new Elteno.Dxp.Services.ZalviniaSoapServices.VisibleTypesKeyValuePair[0];
			return pairs.Where(pair => pair != null && pair.key == operation && pair.value != null)
				.SelectMany(pair => pair.value)
				.Select(itemType => new InternalLibraryItemType(itemType))
				.ToList();
		}

		/// <summary>
		/// Lists, for each of the items <paramref name="ids"/>, the items of the given types (all types
		/// when null) that depend on it.
		/// </summary>
		public Dictionary<Guid, List<LibraryEntry>> ListDependentItems(IEnumerable<Guid> ids, IEnumerable<InternalLibraryItemType> types, LibraryEntry.Fields fields)
		{
			Robustness.ValidateArgumentNotNull("ids", ids);
			ValidateOnline();
			ServerItemType[] serverTypes = types == null ? null : types.Where(type => type != null).Select(ToServerType).ToArray();
			var pairs = Invoke(() => libraryService.ListDependentItems(GuidConverter.Convert(ids), serverTypes, ToServerFields(fields)));
			var result = new Dictionary<Guid, List<LibraryEntry>>();
			if (pairs != null)
			{
				foreach (var pair in pairs)
				{
					result[GuidConverter.Convert(pair.key)] = Convert(pair.value);
				}
			}
			return result;
		}

		/// <summary>
		/// Lists the items in the folder <paramref name="folderToList"/>, of the given types (all types when null).
		/// </summary>
		public List<LibraryEntry> ListSubItems(Guid folderToList, IEnumerable<InternalLibraryItemType> types, LibraryEntry.Fields fields)
		{
			ValidateOnline();
			ServerItemType[] serverTypes = types == null ? null : types.Where(type => type != null).Select(ToServerType).ToArray();
			return Convert(Invoke(() => libraryService.ListSubItems(GuidConverter.Convert(folderToList), serverTypes, ToServerFields(fields))));
		}

		/// <summary>
		/// Lists the items in the folder <paramref name="folder"/>, of the given types (all types when null).
		/// </summary>
		public List<LibraryEntry> ListSubItems(LibraryEntry folder, IEnumerable<InternalLibraryItemType> types, LibraryEntry.Fields fields)
		{
			Robustness.ValidateArgumentNotNull("folder", folder);
			return ListSubItems(folder.Id, types, fields);
		}

		/// <summary>
		/// Lists the items the user has marked as favorites.
		/// </summary>
		public List<LibraryEntry> ListFavoritedItems(LibraryEntry.Fields fields)
		{
			ValidateOnline();
			return Convert(Invoke(() => libraryService.ListFavoritedItems(ToServerFields(fields))));
		}

		/// <summary>
		/// Marks or unmarks the item as a favorite of the user, and gives the item back.
		/// </summary>
		public LibraryEntry SetFavoritedItem(string itemId, bool isFavorite)
		{
			ValidateOnline();
			var item = Invoke(() => libraryService.SetFavoritedItem(itemId, isFavorite));
			return item == null ? null : new LibraryEntry(item);
		}

		/// <summary>
		/// Downloads the content of the entry into a temporary file and gives its path; the caller deletes the file.
		/// </summary>
		public string LoadContent(LibraryEntry entry)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			ValidateOnline();
			string attachmentId = Invoke(() => libraryService.LoadAttachment(GuidConverter.Convert(entry.Id)));
			if (string.IsNullOrEmpty(attachmentId))
			{
				throw new LibraryException(LibraryExceptionFaultCode.AttachmentFailure, Localization.FormatInvariant("The content of the library entry {0} could not be loaded.", entry.Id));
			}
			string suffix = entry.ItemType == null ? null : entry.ItemType.FileSuffix;
			return Invoke(() => libraryService.DownloadAttachment(attachmentId, suffix, stream => stream));
		}

		/// <summary>
		/// Downloads the attachment with the given id into a temporary file and gives its path; the caller deletes the file.
		/// </summary>
		public string LoadContents(string attachmentId)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("attachmentId", attachmentId);
			ValidateOnline();
			return Invoke(() => libraryService.DownloadAttachment(attachmentId, null, stream => stream));
		}

		/// <summary>
		/// Searches the library. The pattern goes to the server; the item types, hidden items and the
		/// maximum count of the parameters are applied to what it finds.
		/// </summary>
		public List<LibraryEntry> Search(SearchParameters searchParameters, LibraryEntry.Fields fieldsToGet)
		{
			Robustness.ValidateArgumentNotNull("searchParameters", searchParameters);
			ValidateOnline();
			var serverParameters = new ServerSearchParameters { searchExpression = searchParameters.SearchPattern };
			IEnumerable<LibraryEntry> entries = Convert(Invoke(() => libraryService.Search(serverParameters, ToServerFields(fieldsToGet))));
			if (searchParameters.ItemTypes != null && searchParameters.ItemTypes.Count > 0)
			{
				entries = entries.Where(entry => searchParameters.ItemTypes.Contains(entry.ItemType));
			}
			if (!searchParameters.IncludeHiddenItems)
			{
				entries = entries.Where(entry => !entry.Hidden);
			}
			if (searchParameters.MaxResults > 0)
			{
				entries = entries.Take(searchParameters.MaxResults);
			}
			return entries.ToList();
		}

		/// <summary>
		/// Deletes the items; false if any could not be deleted.
		/// </summary>
		public bool TryDelete(IEnumerable<Guid> items)
		{
			Robustness.ValidateArgumentNotNull("items", items);
			ValidateOnline();
			return Invoke(() => libraryService.TryDelete(GuidConverter.Convert(items)));
		}

		/// <summary>
		/// Deletes the items.
		/// </summary>
		public void Delete(IEnumerable<Guid> items)
		{
			Robustness.ValidateArgumentNotNull("items", items);
			ValidateOnline();
			Invoke(() =>
			{
				libraryService.Delete(GuidConverter.Convert(items));
				return true;
			});
		}

		/// <summary>
		/// Saves the entry's metadata (a new entry is created) and gives back the saved entry with the given fields.
		/// </summary>
		public LibraryEntry Save(LibraryEntry entry, LibraryEntry.Fields fields)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			ValidateOnline();
			var saved = Invoke(() => libraryService.Save(ToServerItem(entry), null, ToServerFields(fields)));
			if (saved == null)
			{
				throw new LibraryException(LibraryExceptionFaultCode.UnexpectedResult, Localization.FormatInvariant("The library entry {0} was not saved.", entry.Title));
			}
			return new LibraryEntry(saved);
		}

		/// <summary>
		/// Uploads the content that <paramref name="contentWriter"/> writes, then saves the entry's
		/// metadata with that content and gives back the saved entry with the given fields. The
		/// writer may still set properties of the entry, as they are sent after it has run. A saved
		/// entry (<paramref name="asUpdate"/> true for callers replacing an existing item's content)
		/// is matched by the server through its id; an unsaved one is created.
		/// </summary>
		public LibraryEntry Save(LibraryEntry entry, Action<Stream> contentWriter, LibraryEntry.Fields fields, bool asUpdate)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			Robustness.ValidateArgumentNotNull("contentWriter", contentWriter);
			ValidateOnline();
			string attachmentId = Invoke(() => libraryService.UploadAttachment(contentWriter));
			if (string.IsNullOrEmpty(attachmentId))
			{
				throw new LibraryException(LibraryExceptionFaultCode.AttachmentFailure, Localization.FormatInvariant("The content of the library entry {0} could not be uploaded.", entry.Title));
			}
			var saved = Invoke(() => libraryService.Save(ToServerItem(entry), attachmentId, ToServerFields(fields)));
			if (saved == null)
			{
				throw new LibraryException(LibraryExceptionFaultCode.UnexpectedResult, Localization.FormatInvariant("The library entry {0} was not saved.", entry.Title));
			}
			return new LibraryEntry(saved);
		}

		/// <summary>
		/// Starts importing the export file <paramref name="path"/> on the server into the folder
		/// <paramref name="folderId"/>, for the items of the given types.
		/// </summary>
		/// <returns>The id of the import job, for <see cref="GetImportExportLogs"/>.</returns>
		public Guid ImportItem(string path, Guid folderId, IEnumerable<InternalLibraryItemType> types, bool includeAccessRights, LibraryImportExportManager.ConflictResolution conflictResolution, bool pruneEmptyDirectories)
		{
			ValidateOnline();
			string jobId = new LibraryImportExportManager().ImportItem(path, GuidConverter.Convert(folderId), conflictResolution, includeAccessRights, pruneEmptyDirectories, ToServerTypes(types));
			return GuidConverter.Convert(jobId);
		}

		/// <summary>
		/// Starts exporting the item <paramref name="itemId"/> with the items of the given types below
		/// it to the export file <paramref name="path"/> on the server.
		/// </summary>
		/// <returns>The id of the export job, for <see cref="GetImportExportLogs"/>.</returns>
		public Guid ExportItem(string path, Guid itemId, IEnumerable<InternalLibraryItemType> types, bool includeAccessRights)
		{
			ValidateOnline();
			string jobId = new LibraryImportExportManager().ExportItem(path, GuidConverter.Convert(itemId), ToServerTypes(types), includeAccessRights);
			return GuidConverter.Convert(jobId);
		}

		/// <summary>
		/// Gets the log lines written so far by the import or export job <paramref name="jobId"/>.
		/// </summary>
		public string[] GetImportExportLogs(Guid jobId)
		{
			ValidateOnline();
			return new LibraryImportExportManager().GetLogs(GuidConverter.Convert(jobId));
		}

		/// <summary>
		/// Lists the folders and files in the directory <paramref name="path"/> of the server's
		/// library import and export area.
		/// </summary>
		public Elteno.Dxp.Services.ZalviniaSoapServices.ListDirectoryResponse ListServerDirectory(string path)
		{
			ValidateOnline();
			return new LibraryImportExportManager().ListServerDirectory(path);
		}

		/// <summary>
		/// Gets the web client address of the analysis at the library <paramref name="path"/>,
		/// addressed by its path when <paramref name="usePath"/> is set and by its id otherwise;
		/// null when no analysis is there or no web client is known.
		/// </summary>
		public string CreateWebClientLibraryFileLink(string path, bool usePath)
		{
			Guid id = PathToId(path, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp));
			if (id == Guid.Empty)
			{
				return null;
			}

			LibraryEntry entry = GetEntry(id, LibraryEntry.Fields.ItemType | LibraryEntry.Fields.Path | LibraryEntry.Fields.Properties);
			if (entry == null || !MelbeNoLink.TryCreateLink(entry, out MelbeNoLink link))
			{
				return null;
			}

			Uri uri = link.GetWebPlayerUrl(usePath ? MelbeNoLink.PreferredOutput.WebPlayerUrlUsingPath : MelbeNoLink.PreferredOutput.WebPlayerUrlUsingId);
			return uri?.AbsoluteUri;
		}

		/// <summary>
		/// Gets the web address of the library item <paramref name="id"/> on the connected server.
		/// </summary>
		public string GetLibraryWebLink(Guid id)
		{
			Uri serverUri = ConnectivityService.Server.PublicEndpointUri;
			return new Uri(serverUri, "/elteno/library?guid=" + GuidConverter.Convert(id)).ToString();
		}

		private static List<ServerItemType> ToServerTypes(IEnumerable<InternalLibraryItemType> types)
		{
			return types == null ? null : types.Where(type => type != null).Select(ToServerType).ToList();
		}

		/// <summary>
		/// Copies the items into the folder <paramref name="destination"/>.
		/// </summary>
		public List<LibraryEntry> Copy(IEnumerable<Guid> items, Guid destination, ConflictResolution conflictResolution, LibraryEntry.Fields fields)
		{
			Robustness.ValidateArgumentNotNull("items", items);
			ValidateOnline();
			return Convert(Invoke(() => libraryService.Copy(GuidConverter.Convert(items), GuidConverter.Convert(destination), conflictResolution, ToServerFields(fields))));
		}

		/// <summary>
		/// Moves the items into the folder <paramref name="destination"/>.
		/// </summary>
		public List<LibraryEntry> Move(IEnumerable<Guid> items, Guid destination, ConflictResolution conflictResolution, LibraryEntry.Fields fields)
		{
			Robustness.ValidateArgumentNotNull("items", items);
			ValidateOnline();
			return Convert(Invoke(() => libraryService.Move(GuidConverter.Convert(items), GuidConverter.Convert(destination), conflictResolution, ToServerFields(fields))));
		}

		/// <summary>
		/// Gets the dependencies of the entry that the server has moved to other items, as old id to new id.
		/// </summary>
		public Dictionary<Guid, Guid> ListRemappedDependencies(Guid entryId)
		{
			ValidateOnline();
			var pairs = Invoke(() => libraryService.ListRemappedDependencies(GuidConverter.Convert(entryId)));
			var result = new Dictionary<Guid, Guid>();
			if (pairs != null)
			{
				foreach (var pair in pairs)
				{
					result[GuidConverter.Convert(pair.key)] = GuidConverter.Convert(pair.value);
				}
			}
			return result;
		}

		/// <summary>
		/// Gets the manager of the library's access rules: the registered one, or else a new one.
		/// </summary>
		public LibraryAccessControlManager AccessControlManager
		{
			get { return serviceProvider.GetService(typeof(LibraryAccessControlManager)) as LibraryAccessControlManager ?? new LibraryAccessControlManager(); }
		}

		/// <summary>
		/// Gets the access rules that apply to the entry.
		/// </summary>
		public List<AccessControlEntry> GetAccessControlEntries(LibraryEntry entry)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			ValidateOnline();
			var accessControlManager = serviceProvider.GetService(typeof(LibraryAccessControlManager)) as LibraryAccessControlManager ?? new LibraryAccessControlManager();
			return accessControlManager.GetEffectivePermissions(entry.Id);
		}

		/// <summary>
		/// The server's fields for <paramref name="fields"/>, with the permissions, the path and the
		/// properties (keywords, preview) that the library's explorer and dialogs read of every
		/// entry they are handed.
		/// </summary>
		private static Elteno.Dxp.Services.ZalviniaSoapServices.Fields[] ToServerFields(LibraryEntry.Fields fields)
		{
			return LibraryEntry.ToServerType(fields | LibraryEntry.Fields.Permissions | LibraryEntry.Fields.Path | LibraryEntry.Fields.Properties);
		}

		private static ServerItemType ToServerType(InternalLibraryItemType type)
		{
			if (type == null)
			{
				return null;
			}
			return new ServerItemType
			{
				id = type.Id == Guid.Empty ? null : GuidConverter.Convert(type.Id),
				label = type.Label,
				displayName = type.DisplayName,
				container = type.IsContainer,
				fileSuffix = type.FileSuffix,
				mimeType = type.MimeType
			};
		}

		private static ServerItem ToServerItem(LibraryEntry entry)
		{
			var item = new ServerItem
			{
				id = entry.IsSaved ? GuidConverter.Convert(entry.Id) : null,
				title = entry.Title,
				description = entry.Description,
				type = ToServerType(entry.ItemType),
				formatVersion = entry.FormatVersion,
				parentId = entry.ParentId == Guid.Empty ? null : GuidConverter.Convert(entry.ParentId)
			};
			if (entry.HasField(LibraryEntry.Fields.Properties) && entry.Properties != null)
			{
				item.properties = entry.Properties.ToServerType();
			}
			if (entry.HasField(LibraryEntry.Fields.Dependencies))
			{
				item.dependencies = entry.Dependencies;
			}
			return item;
		}

		/// <summary>
		/// Calls the service, turning its failures into <see cref="LibraryException"/>s.
		/// </summary>
		private static T Invoke<T>(Func<T> call)
		{
			try
			{
				return call();
			}
			catch (LibraryServiceException e)
			{
				throw new LibraryException(e);
			}
			catch (UserDirectoryServiceException e)
			{
				throw new LibraryException(e);
			}
			catch (TargetInvocationException e)
			{
				throw new LibraryException(e);
			}
		}

		/// <summary>
		/// Reads the analysis in a temporary file holding content loaded from the library, with
		/// the scripts trusted in the library entry. The archive stays open for the lazily read
		/// parts of the result; the file is deleted when it is closed.
		/// </summary>
		internal static Persistence.DxpFileReadResult LoadFileDataTemp(string tempFile, List<KeyValuePair<ScriptTrust.ScriptTrustService.ScriptType, string>> trustedScriptHashes,
			IServiceProvider serviceProvider, Persistence.UserLevelPersistenceManager persistenceManager)
		{
			var stream = new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 4096, FileOptions.DeleteOnClose);
			try
			{
				Persistence.DxpFileReadResult result = Persistence.DxpDocumentFileReader.LoadDocument(stream, trustedScriptHashes, persistenceManager.GlobalPersistenceManager, serviceProvider);
				if (result == null)
				{
					stream.Dispose();
				}

				return result;
			}
			catch
			{
				stream.Dispose();
				throw;
			}
		}
	}
}
