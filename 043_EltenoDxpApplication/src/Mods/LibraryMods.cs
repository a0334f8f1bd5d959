/*
 * Reads visualization mods from the library manager: it lists them, resolves entries by id or by
 * path, and loads their icons, metadata and definitions. Each public call turns a LibraryException
 * into an empty result or a false return. Callers therefore see a missing mod and a library
 * failure the same way, apart from the exception out-parameter. Definitions are looked up in
 * ModDefinitionCache by the metadata hash before the library is asked to load them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Mods {

	/// <summary>
	/// Primitive access to mods in the library. Operations do not deal with mocks and dummies. They read
	/// directly from the library manager which will fetch items from a file or server.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class LibraryMods : ILibraryMods {
		/// <summary>
		/// Every entry lookup and the search request both the data and the properties fields, since
		/// metadata and definition loading read from the fetched entry.
		/// </summary>
		private const LibraryEntry.Fields LibraryEntryFields = LibraryEntry.Fields.Data | LibraryEntry.Fields.Properties;

		private readonly InternalLibraryManager libraryManager;
		private readonly ModDefinitionCache modDefinitionCache;

		public LibraryMods(InternalLibraryManager libraryManager, ModDefinitionCache modDefinitionCache) {
			this.libraryManager = libraryManager.ValidateNotNull();
			this.modDefinitionCache = modDefinitionCache.ValidateNotNull();
		}
		
		public bool IsOnline {
			get {
				return libraryManager.IsOnline();
			}
		}

		public IEnumerable<LibraryEntry> Search() {
			// When offline, no search is attempted and the result is simply empty.
			if (!libraryManager.IsOnline()) {
				return Enumerable.Empty<LibraryEntry>();
			}
			var searchParameters = new SearchParameters();
			// Restricts the search to entries of the visualization mod item type.
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.VisualizationMod));
			try {
				return libraryManager.Search(searchParameters, LibraryEntryFields);
			} catch (LibraryException) {
				return Enumerable.Empty<LibraryEntry>();
			}
		}

		public bool TryGetSvgIcon(Guid libraryEntryId, out SvgReadResult readResult) {
			try {
				Log.DebugFormat("Loading SVG icon for entry {0}", libraryEntryId);
				var libraryEntry = libraryManager.TryGetEntry(libraryEntryId, LibraryEntryFields);
				if (libraryEntry != null) {
					// The icon stored in the metadata is the cheap path. Only when it is missing
					// is the whole definition loaded to take its icon.
					var svgBytes = libraryEntry.GetModMetadata().SvgIconBytes;
					if (svgBytes != null) {
						readResult = new SvgReadResult(svgBytes);
						return true;
					}
					ModOrigin unused;
					Exception unused2;
					if (TryLoadModDefinition(libraryEntry, out var modReadResult, out unused, out unused2)) {
						readResult = new SvgReadResult(modReadResult.SvgIconBytes);
						return true;
					}
				}
			} catch (LibraryException e) {
				Log.Debug("Failed to load SVG icon", e);
			}

			readResult = null;
			return false;
		}

		public bool TryLoadModDefinition(Guid libraryEntryId, out ModDefinition.ReadResult modReadResult, out ModOrigin modOrigin, out Exception exception) {
			exception = null;
			try {
				Log.DebugFormat("Loading library mod definition for {0}", libraryEntryId);
				var libraryEntry = libraryManager.TryGetEntry(libraryEntryId, LibraryEntryFields);
				if (libraryEntry != null) {
					// When the entry exists but loading fails, the exception set by the private
					// overload is kept and returned.
					if (TryLoadModDefinition(libraryEntry, out modReadResult, out modOrigin, out exception)) {
						return true;
					}
				}
			} catch (LibraryException e) {
				Log.DebugFormat("Failed to load library mod definition", e);
				exception = e;
			}

			// Reached when the entry is missing or loading failed. Both outputs are cleared, so
			// callers never get a half-filled result.
			modReadResult = null;
			modOrigin = null;
			return false;
		}

		public bool TryLoadModMetadata(Guid libraryEntryId, string libraryEntryPath, out ModMetadata modMetadata, out Guid actualLibraryEntryId, out Exception exception) {
			exception = null;
			try {
				Log.DebugFormat("Loading library mod metadata for {0} {1}", libraryEntryId, libraryEntryPath);			
				// Lookup by id comes first. The path is only a fallback, resolved to an id of the
				// visualization mod type, and Guid.Empty from PathToId means no match.
				var libraryEntry = libraryManager.TryGetEntry(libraryEntryId, LibraryEntryFields);
				if (libraryEntry == null) {
					var id = libraryManager.PathToId(libraryEntryPath, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.VisualizationMod));
					if (id != Guid.Empty) {
						libraryEntry = libraryManager.TryGetEntry(id, LibraryEntryFields);
					}
				}
				if (libraryEntry != null) {
					// Reports the id that was actually found, which differs from the argument when
					// the entry was found through the path.
					actualLibraryEntryId = libraryEntry.Id;
					modMetadata = libraryEntry.GetModMetadata();
					return true;
				}
			} catch (LibraryException e) {
				exception = e;
			}

			actualLibraryEntryId = default;
			modMetadata = null;
			return false;
		}

		private bool TryLoadModDefinition(LibraryEntry libraryEntry, out ModDefinition.ReadResult modReadResult, out ModOrigin modOrigin, out Exception exception) {
			exception = null;
			// The origin is built before the lookup, so it is set even when this returns false.
			modOrigin = ModOrigin.CreateLibrary(libraryManager, libraryEntry);
			var metadata = libraryEntry.GetModMetadata();
			// A cache hit on the metadata hash avoids reading the definition from the library.
			// Otherwise the cache loads it, and any load failure comes back through the exception
			// out-parameter.
			if (modDefinitionCache.TryGet(metadata.Hash, out var modDefinition)) {
				modReadResult = ModDefinition.ReadResult.Create(modDefinition);
				return true;
			}
			if (modDefinitionCache.TryLoad(libraryManager, libraryEntry, out modReadResult, out exception)) {
				return true;
			}
			return false;
		}

		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LibraryMods));
	}
}
