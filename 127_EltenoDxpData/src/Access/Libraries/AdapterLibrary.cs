/*
 * Builds the set of adapter libraries available at runtime. Factories are registered in
 * AdapterLibraryFactoryRegistry; AdapterLibraryRegistry.Initialize then asks each factory for its
 * default libraries and, for each entry parsed from the server-scoped JSON preference, passes the
 * entry's properties to the factory whose TypeId matches. Each factory gets its own context, which
 * reports whether a data adapter is licensed with its driver installed and forwards service
 * lookups. The resulting libraries are kept in a collection keyed by their Guid Id.
 */
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elteno.Dxp.Framework.Persistence;
using Newtonsoft.Json;
using log4net;

namespace Elteno.Dxp.Data.Access.Libraries;

/// <summary>
/// One entry of the JSON preference, built by Newtonsoft.Json through this constructor because
/// there is no parameterless one; a missing or null properties object becomes an empty attribute
/// set.
/// </summary>
internal sealed class AdapterLibraryConfiguration {
	[UsedImplicitly]
	public AdapterLibraryConfiguration(string type, IDictionary<string, string> properties) {
		this.Type = new AdapterLibraryTypeIdentifier(type);
		this.Properties = new ReadOnlyAttributes(properties ?? new Dictionary<string, string>());
	}

	public AdapterLibraryTypeIdentifier Type { get; }
	public ReadOnlyAttributes Properties { get; }
}

internal sealed class AdapterLibraryFactoryRegistry : ReadOnlyService {
	private readonly IList<AdapterLibraryFactory> factories;

	public AdapterLibraryFactoryRegistry() {
		this.factories = new List<AdapterLibraryFactory>();
	}

	/// <summary>
	/// Duplicates are not rejected: two factories with the same TypeId both contribute defaults in
	/// Initialize, but the later one owns all configured entries of that type.
	/// </summary>
	public void Register(AdapterLibraryFactory factory) {
		ValidateModificationAllowed();
		this.factories.Add(factory);
	}

	public IEnumerable<AdapterLibraryFactory> Factories {
		get {
			ValidateReadingAllowed();
			return this.factories;
		}
	}
}

[DoNotUseOutsideAssembly]
[PersistenceVersion(53, 0)]
internal class AdapterLibraryPreferences : PreferenceBase {
	private static readonly ILog Logger = LogManager.GetLogger(typeof(AdapterLibraryPreferences));

	private readonly PreferenceProperty<string[]> libraryConfigurations;

	public override string Category { get; } = "Application";
	public override string SubCategory { get; } = "External Libraries";

	public AdapterLibraryPreferences() {
		this.libraryConfigurations = AddPreference(new PreferenceProperty<string[]>(
			"External library configurations", "2.0", PreferencePersistenceScope.Server,
			PreferenceUsage.ReadOnly, Array.Empty<string>()));
	}

	public IReadOnlyList<AdapterLibraryConfiguration> ParseLibraryConfigurations() {
		// The preference stores the JSON document as an array of lines, so they are joined back
		// into one text before parsing; a null parse result becomes an empty list.
		string json = string.Join(Environment.NewLine, this.libraryConfigurations.Value);
		try {
			return JsonConvert.DeserializeObject<List<AdapterLibraryConfiguration>>(json) ?? new List<AdapterLibraryConfiguration>();
		} catch (JsonException e) {
			Logger.Error("Failed to deserialize external library configurations.", e);
			Logger.DebugFormat("JSON:\r\n{0}", json);
		} catch (ArgumentException e) {
			Logger.Error("Failed to deserialize external library configurations.", e);
			Logger.DebugFormat("JSON:\r\n{0}", json);
		}
		// Reached only after a logged parse failure, so startup carries on with default libraries
		// and no configured ones.
		return Array.Empty<AdapterLibraryConfiguration>();
	}
}

internal sealed class AdapterLibraryRegistry {
	private sealed class LibraryCollection : KeyedCollection<Guid, AdapterLibrary> {
		public LibraryCollection(IEnumerable<AdapterLibrary> items) {
			foreach (var item in items) this.Add(item);
		}

		protected override Guid GetKeyForItem(AdapterLibrary item) => item.Id;
	}

	private sealed class AdapterLibraryFactoryContext : IAdapterLibraryFactoryContext, IServiceProvider {
		private static readonly ILog Logger = LogManager.GetLogger(typeof(AdapterLibraryRegistry));

		private readonly AdapterLibraryTypeIdentifier libraryTypeId;
		private readonly IServiceProvider serviceProvider;
		private readonly LicensedDataAdapterRegistry licensedAdapters;

		public AdapterLibraryFactoryContext(AdapterLibraryTypeIdentifier libraryTypeId, IServiceProvider serviceProvider) {
			this.libraryTypeId = libraryTypeId;
			this.serviceProvider = serviceProvider;
			// Resolved once per context, so the licensed adapter registry must already be
			// available when Initialize runs.
			this.licensedAdapters = serviceProvider.RequireService<LicensedDataAdapterRegistry>();
		}

		/// <summary>
		/// True only when the adapter name has a licensed factory and its driver is Installed; an
		/// unknown name is logged at debug level, while a known adapter with a driver in any other
		/// state returns false silently.
		/// </summary>
		public bool IsAdapterAvailable(DataAdapterTypeIdentifier typeId) {
			if (this.licensedAdapters.TryGetFactory(typeId.Name, out var factory)) {
				return factory.DriverAvailability == DriverAvailability.Installed;
			}
			Logger.DebugFormat("Could not create '{0}' library, the '{1}' adapter is not enabled.", this.libraryTypeId.Name, typeId.Name);
			return false;
		}

		public object GetService(Type serviceType) => this.serviceProvider.GetService(serviceType);
	}

	private readonly object initializationLock = new object();

	/// <summary>
	/// Starts empty, so Libraries and GetLibrary work before Initialize and just find nothing.
	/// </summary>
	private LibraryCollection libraries = new LibraryCollection(Array.Empty<AdapterLibrary>());
	private bool initialized;

	/// <summary>
	/// Returns a new list on each call, so callers get a snapshot that is not affected by a later
	/// reassignment of the collection.
	/// </summary>
	public IReadOnlyList<AdapterLibrary> Libraries => this.libraries.ToList();

	/// <summary>
	/// The keyed collection indexer throws KeyNotFoundException for an unknown id.
	/// </summary>
	public AdapterLibrary GetLibrary(Guid id) {
		return this.libraries[id];
	}

	public void Initialize(PreferenceManager preferenceManager, IServiceProvider serviceProvider) {
		// The lock guards only the flag: the first call does the build, any later call returns at
		// once, and Libraries keeps the empty collection until the final assignment replaces it.
		lock (this.initializationLock) {
			if (this.initialized) {
				return;
			}
			this.initialized = true;
		}
		var factories = serviceProvider.RequireService<AdapterLibraryFactoryRegistry>();
		var factoryContextMap = new Dictionary<AdapterLibraryTypeIdentifier, (AdapterLibraryFactory, AdapterLibraryFactoryContext)>();

		var libraries = new List<AdapterLibrary>();

		// Every registered factory gets a context keyed by its TypeId, so configured entries can
		// be matched to a factory.
		foreach (AdapterLibraryFactory factory in factories.Factories) {
			var context = new AdapterLibraryFactoryContext(factory.TypeId, serviceProvider);
			factoryContextMap[factory.TypeId] = (factory, context);
			libraries.AddRange(factory.CreateDefault(context));
		}

		// An entry whose type has no factory, or whose TryCreate returns false, is skipped without
		// a message here.
		foreach (var configuration in GetConfigurations(preferenceManager)) {
			if (factoryContextMap.TryGetValue(configuration.Type, out var factoryAndContext) &&
				factoryAndContext.Item1.TryCreate(factoryAndContext.Item2, configuration.Properties, out var library)) {
				libraries.Add(library);
			}
		}

		// Building the keyed collection throws if two libraries share an Id, and in that case
		// nothing is assigned.
		this.libraries = new LibraryCollection(libraries);
	}

	/// <summary>
	/// Runs lazily, so the preference is read and parsed only when Initialize's loop starts
	/// enumerating.
	/// </summary>
	private static IEnumerable<AdapterLibraryConfiguration> GetConfigurations(PreferenceManager preferenceManager) {
		foreach (AdapterLibraryConfiguration configuration in preferenceManager.GetPreference<AdapterLibraryPreferences>().ParseLibraryConfigurations()) {
			yield return configuration;
		}
	}
}
