/*
 * Hosts one analysis document at a time for a client bound to the thread that built it. The
 * constructor loads preferences and wires services, the preference snapshot and the file
 * contributors, and every later call is checked against that thread. Opening runs through lazy
 * iterators that build a document manager from a partially opened document and yield prompt
 * requests. Nothing runs until ConsumeDataLoadPromptRequests enumerates them and answers each
 * prompt in turn. Closing tears down the document manager and rebuilds the view manager from the
 * surviving analysis views. File saves go through SaveCore, library saves through the static
 * SaveAs, and GetService answers local instances first, then the current view's registry, then the
 * analysis registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Configurators;
using Elteno.Dxp.Application.Insights;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Portfolio;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Recommendations;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.UserSettings;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Loader;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers.Visitors;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Monitoring;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using log4net.Core;
using static Elteno.Dxp.Internal.Diagnostics.WebLogger;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A client for the Elteno Analytics Engine.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Each instance has its own thread, and most methods in the API must be invoked on that thread. Use <see cref="ApplicationThread.InvokeAsynchronously(Action)"/>
	/// to integrate the DXP API with other threading models.
	/// </para>
	/// <para>
	/// If you create an instance from a different thread than the one that invokes the instance, first create an instance of the <see cref="AnalysisApplication"/> class
	/// on a single thread, log on, and load a data table. After you have created your instance, reassign the <see cref="ApplicationThread"/> object to the thread
	/// that will invoke it. To assign the object, retrieve it from the <see cref="ApplicationThread.ApplicationThreadOfCurrentThread"/> property.
	/// </para>
	/// </remarks>
	[ApiVersion("2.0")]
	[ToolContext]
	public abstract class AnalysisApplication
		:
		IAnalysisApplication,
		IServiceProvider,
		IDisposable,
		IDataFunctionProvider
	{
		#region private fields

		/// <summary>
		/// Shared by static and instance members; info-level messages are guarded by IsInfoEnabled
		/// so that their format arguments are only built when they will be written.
		/// </summary>
		internal static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AnalysisApplication));

		/// <summary>
		/// Created first in the constructor and disposed and cleared only in IDisposable.Dispose,
		/// after Dispose(true) has released everything else.
		/// </summary>
		private DisposeTracker disposeTracker;
		/// <summary>
		/// Built in the constructor from the parent provider and used by GetService as the last
		/// fallback. Dispose(true) nulls it, so after disposal GetService answers only the types it
		/// resolves locally.
		/// </summary>
		private AnalysisServiceRegistry analysisServices;

		// A separate field from the service. We have frequent requests for this instance. Let's skip some dictionary lookups.
		private readonly ApplicationThread applicationThread;
		/// <summary>
		/// Null whenever no document is open. The open paths assign it, and CloseDocument and the
		/// failure paths clear it. The DocumentManager property checks the calling thread, but this
		/// field is also read directly where no check is wanted.
		/// </summary>
		private DocumentManager<Document> documentManager;
		/// <summary>
		/// Every analysis view this application created. The list outlives CloseDocument, which
		/// re-adds each entry as an unattached view to the freshly created DocumentViewManager.
		/// </summary>
		private readonly List<AnalysisView> analysisViews;

		/// <summary>
		/// Non-null while a document is opened; null initially and after the document has been closed.
		/// </summary>
		private DataFunctionManager dataFunctionManager;

		/// <summary>
		/// Created once in the constructor with this application as owner and returned by
		/// DocumentMetadata after a thread check.
		/// </summary>
		private readonly DocumentMetadata documentMetadata;
		/// <summary>
		/// Wraps the ToolRegistry service; built after the service registry exists so that the
		/// lookup can succeed.
		/// </summary>
		private readonly Toolbox toolbox;
		/// <summary>
		/// Created in the constructor and returned without a thread check by ImportContext and by
		/// GetService.
		/// </summary>
		private readonly ImportContext importContext;
		/// <summary>
		/// Holds the contributors registered in the constructor, in this order: bookmarks, data
		/// access, previews, mods, external actions. GetService returns it for
		/// DxpFileContributorRegistry.
		/// </summary>
		private readonly DxpFileContributorRegistry fileContributors;
		/// <summary>
		/// Shared with PreviewFileContributor. Both SaveCore and the static SaveAs open a
		/// preview-generation scope on it around saving.
		/// </summary>
		private readonly LibraryPreviews libraryPreview;
		/// <summary>
		/// Registered as a file contributor and returned by GetService. It is disposed and nulled
		/// in Dispose(true), and it applies the initial bookmark when a document is opened with a
		/// bookmark id.
		/// </summary>
		private BookmarkManager bookmarkManager;
		/// <summary>
		/// Snapshot taken once in the constructor, after preferences were synchronized, so later
		/// preference changes are not reflected here. GetService returns it for
		/// IImmutablePreferences.
		/// </summary>
		private readonly ImmutablePreferences immutablePreferences;
        /// <summary>
        /// Captured before anything else is registered, and written back to
        /// AnalysisServices.CurrentServiceProvider in Dispose(true) before the registry is
        /// disposed.
        /// </summary>
        private readonly IServiceProvider previousServiceProvider;
		/// <summary>
		/// Replaced by CloseDocument, by OpenCrashDump and by OverrideDocumentViewManager. Code
		/// that caches the instance may hold one that has been swapped out.
		/// </summary>
		private DocumentViewManager documentViewManager;
		/// <summary>
		/// Recreated for each new document in OnDocumentChanged when InsightServiceEnabled is true.
		/// CloseDocument and Dispose(true) dispose it.
		/// </summary>
		private InsightService insightService;
		/// <summary>
		/// Bound to the application thread at construction and exposed through GetService for
		/// IPerformanceLogger.
		/// </summary>
		private readonly PerformanceLogger performanceLogger;
		/// <summary>
		/// Created eagerly and never replaced, so cached recommendations persist across document
		/// changes unless the cache itself clears them.
		/// </summary>
		private RecommendationsCache recommendationsCache = new RecommendationsCache();
		/// <summary>
		/// Backing store for DocumentChangedViewAware. It records the analysis view that was
		/// current when each handler subscribed.
		/// </summary>
		private readonly AnalysisViewAwareEvent<DocumentChangedEventArgs> documentChangedEventViewAware = new AnalysisViewAwareEvent<DocumentChangedEventArgs>();
		#endregion

		#region internal fields

		/// <summary>
		/// Assigned from the constructor argument and also handed to the AnalysisServiceRegistry,
		/// so both see the same factory.
		/// </summary>
		internal ServiceFactory ServiceFactory;

		/// <summary>
		/// Assigned from the constructor argument and passed to the AnalysisServiceRegistry
		/// together with ServiceFactory.
		/// </summary>
		internal AddInManager AddInManager;

		#endregion


        #region public methods


		/// <summary>
		/// Opens the document file at the specified path.
		/// </summary>
		/// <param name="filePath">
		/// The full path of the Elteno analysis or data file.
		/// </param>
		/// <param name="settings">
		/// The settings for the document opening. Specially designed constructor to for the <see cref="DocumentOpenSettings"/>
		/// makes it
		/// possible to use this argument without causing an extra dependency for scripts that don't use this type.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the document was successfully opened; otherwise, <see langword="false"/>.
		/// </returns>
		/// <remarks>
		/// Only one document can be opened at any time. If a document is currently opened, it will be closed prior to opening the new document.
		/// 
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// </remarks>
		[ApiVersion("2.1.0")]
        public abstract bool Open(string filePath, DocumentOpenSettings settings);


        /// <summary>
        /// Closes the document and exits the analysis application.
        /// </summary>
        /// <remarks>
        /// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
        /// </remarks>
		[ApiVersion("2.0")]
		public abstract void Exit();

		#endregion

		#region internal methods

		/// <summary>
		/// Subclasses open a prepared document through this overload; it returns the prompts still
		/// to be answered.
		/// </summary>
		internal abstract IEnumerable<PromptRequest> Open(PartiallyOpenedDocument partiallyOpenedDocument, DocumentOpenSettings documentOpenSettings);

		/// <summary>
		/// The order of the steps matters. The thread is bound first, then the service registry is
		/// created and this instance registered, so that later GetService calls resolve.
		/// Preferences are loaded and synchronized before the immutable snapshot and the settings
		/// services read them. Contributors and mods come last. The constructor must run on the
		/// thread that will own the application.
		/// </summary>
		[Protected]
		internal AnalysisApplication(UserServiceRegistry parentProvider, bool enablePreferenceManager, ServiceFactory serviceFactory, AddInManager addinManager, bool disableMultipleViews)
		{
			// Only parentProvider is validated. serviceFactory and addinManager go straight into
			// the registry.
			Robustness.ValidateArgumentNotNull("parentProvider", parentProvider);

			// Created before anything that could throw, so that a partially built instance is
			// still tracked.
			this.disposeTracker = DisposeTrackerLog<AnalysisApplication>.CreateDisposeTracker(DisposeTrackerLogOverhead.Low);
			this.previousServiceProvider = AnalysisServices.CurrentServiceProvider;

			// Binding the ApplicationThread of the current thread ties every later
			// ValidateCurrentThreadMayAccessApplication check to the constructing thread.
			this.applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
			this.applicationThread.BindToApplication(this);
			this.analysisViews = new List<AnalysisView>();

			// licenseManager is dereferenced without a null check, here and again at the toolbar
			// and mod steps, so the parent provider must supply one.
			LicenseManager licenseManager = parentProvider.GetService<LicenseManager>();
			// Multiple views need both the caller's consent and the license. For example,
			// disableMultipleViews=false with the feature unlicensed still gives a single-view
			// manager.
			var createMultipleViews = !disableMultipleViews && licenseManager.IsEnabled(LicensedFeatures.CreateMultipleViews);
			this.documentViewManager = DocumentViewManager.Create(createMultipleViews);

			this.documentMetadata = new DocumentMetadata(this);

			this.ServiceFactory = serviceFactory;
			this.AddInManager = addinManager;
			// Until this registry exists, GetService can only answer the types resolved locally,
			// which is why no service lookups happen before this point.
			this.analysisServices = new AnalysisServiceRegistry(parentProvider, serviceFactory, addinManager);
			analysisServices.Register(this);

			// Any of these three may be null. Only internalPreferences is null-checked; po is used
			// only when enablePreferenceManager is true.
			InternalPreferenceManager internalPreferences = GetService<InternalPreferenceManager>();
			PreferenceManager preferences = GetService<PreferenceManager>();
			PreferenceObjectService po = GetService<PreferenceObjectService>();
			if (internalPreferences != null)
			{
				// Caching to disk mirrors enablePreferenceManager. Dispose(true) synchronizes only
				// when this flag is set.
				internalPreferences.CachePreferencesToLocalDisk = enablePreferenceManager;
			}

			if (enablePreferenceManager)
			{
				// The local cache is loaded before Synchronize, so that the synchronization starts
				// from the cached values instead of empty ones.
				if (internalPreferences != null)
				{
					internalPreferences.PopulatePreferencesFromLocalCache();
					internalPreferences.Synchronize();
				}

				po.InitializeWithLocalCache();
				// Culture is applied only when the preference manager is enabled, because
				// otherwise the server language preference has not been loaded.
				ApplyCulturePreferences(preferences);
			}

			ConnectivityService connectivityService = this.RequireService<ConnectivityService>();
			// Serverless decides below whether desktop settings or server preferences feed the
			// immutable snapshot and the sanitation and caching defaults.
			var serverless = connectivityService.Serverless;
			ModManager.DisableModsIfOldServer(connectivityService, licenseManager);

			// Built after preferences are synchronized, and pushed into SessionOverrides so that
			// code without access to this instance sees the same snapshot.
			this.immutablePreferences = new ImmutablePreferences(preferences, serverless);
			SessionOverrides.CurrentOverrides.SetImmutablePreferences(this.immutablePreferences);

			// These settings services are dereferenced without null checks, so the registry must
			// provide them; only the adapter registry is optional.
			this.GetService<DataOptimizationSettings>().LoadSettings(preferences, serverless);
			var app = preferences.GetPreference<ApplicationPreferences>();
			this.GetService<DataImportSettings>().LoadSettings(preferences, app);

			this.GetService<AdapterLibraryRegistry>()?.Initialize(preferences, this);
			this.GetService<DataAccessClient>().Initialize(preferences);

			this.GetService<DataFunctionSettings>().LoadSettings(preferences);
			// Optional service. When present it is told about the just-loaded data function
			// settings, with false as the argument.
			LocalPythonProcessService lpps = this.GetService<LocalPythonProcessService>();
			if (lpps != null)
			{
				// Make the dataFunctionSettings synchronized to the LocalPythonProcessService      
				lpps.DataFunctionSettingsUpdated(false);
			}

			this.GetService<VisualizationHeuristicsSettings>().LoadSettings(preferences);
			this.GetService<ExpressionSettings>().LoadSettings(preferences);

			// Without a server, desktop application settings override the sanitation and
			// calculated-column defaults that would otherwise come from preferences.
			if (serverless)
			{
				var textAreaPreferences = preferences.GetPreference<TextAreaPreferences>();
				textAreaPreferences.PerformHtmlSanitation = Properties.Settings.Default.Desktop_Preference_PerformHtmlSanitation;
				var saveCalculatedColumn = preferences.GetPreference<SaveDataPreference>();
				saveCalculatedColumn.DefaultBehaviorForCalculatedColumns = Properties.Settings.Default.Desktop_Preference_CacheCalculatedColumnsDefaultBehavior;

				// The desktop value replaces the preference only when it is below 8000; otherwise
				// the preference keeps its current value.
				if (Properties.Settings.Default.Desktop_Preference_MaxNumberOfWindowHandles < 8000u)
				{
					app.MaxNumberOfWindowHandles = Properties.Settings.Default.Desktop_Preference_MaxNumberOfWindowHandles;
				}
			}

			// Created after the registry exists because it needs the ToolRegistry service. MRU,
			// toolbar shortcuts and portfolio are optional and are skipped when absent.
			this.toolbox = new Toolbox(this.GetService<ToolRegistry>());
			this.GetService<MRUListService>()?.Initialize(preferences);
			this.GetService<ToolbarShortcutsService>()?.Initialize(app, licenseManager.IsEnabled(LicensedFeatures.CustomizeQuickAccessToolbar));
			GetService<PortfolioService>()?.StartService(this);

			// Decides the product caption from the enabled licenses; see SetProductCaption.
			SetProductCaption(licenseManager, GetService<CobrandingService>());

			this.importContext = new ImportContext(this);

			this.fileContributors = new DxpFileContributorRegistry();

			// The bookmark manager is registered first, so it is the first contributor in
			// registration order.
			this.bookmarkManager = new BookmarkManager(this);
			this.fileContributors.Register(this.bookmarkManager);
			// The data access contributor reads and writes the document's data access plan in the
			// analysis file.
			this.fileContributors.Register(new DataAccessFileContributor(this, this.GetService<DataAccessManager>()));

			this.libraryPreview = new LibraryPreviews(this);
			this.fileContributors.Register(new PreviewFileContributor(this, this.libraryPreview));
			this.fileContributors.Register(new ModFileContributor(this));
			this.fileContributors.Register(new Elteno.Dxp.Application.Actions.ExternalActionsFileContributor(this));
			// Bound to the application thread and exposed as IPerformanceLogger.
			performanceLogger = new PerformanceLogger(applicationThread);

			// Mods and pinned function definitions are synchronized last, because they need the
			// preferences loaded above and the application thread.
			this.RequireService<InstalledMods>().SynchronizeUsingPreferences(this.RequireService<ILibraryMods>(), this.applicationThread);
			this.RequireService<PinnedFunctionDefinitions>().SynchronizeUsingPreferences(this.RequireService<ILibraryFunctionDefinitions>(), this.RequireService<ScriptTrustService>(), this.applicationThread);
		}


		/// <summary>
		/// Explicit interface access without a thread check, unlike most public members.
		/// </summary>
		DocumentViewManager IAnalysisApplication.DocumentViewManager
		{
			get
			{
				return this.documentViewManager;
			}
		}

		/// <summary>
		/// Switches the UI culture to the server's language preference, but only when all gates
		/// pass. For example, current en-US and server de-DE, with no command-line culture and
		/// de-DE present on disk, changes both the localization culture and the thread settings.
		/// Any failed gate returns silently after at most an info log.
		/// </summary>
		private void ApplyCulturePreferences(PreferenceManager prefManager)
		{
			ApplicationPreferences appPrefs = prefManager.GetPreference<ApplicationPreferences>();
			CultureInfo currentUi = Localization.CurrentUICulture;
			CultureInfo serverUi = appPrefs.Language;
			if (Log.IsInfoEnabled)
			{
				Log.InfoFormat("CurrentUICulture is {0}, server specifies {1}.", currentUi, serverUi);
			}

			if (currentUi.Equals(serverUi))
			{
				return; // Nothing to do. We already use this UI culture. 
			}

			LocalizationService localizationService = this.GetService<LocalizationService>();
			if (localizationService == null)
			{
				return; // Localization not enabled.
			}

			// A culture given on the command line always wins, even when the server asks for
			// another one that is available.
			if (localizationService.CultureSpecifiedOnCommandLine)
			{
				return; // User-specified preferred culture takes precedence over server.
			}

			if (!localizationService.IsCultureAvailableOnDisk(serverUi))
			{
				if (Log.IsInfoEnabled)
				{
					Log.InfoFormat("The culture specified by the server, {0}, is not available.", serverUi);
				}
				return; // This culture is not available.
			}

			if (Log.IsInfoEnabled)
			{
				Log.InfoFormat("Changing UI culture to {0}.", Thread.CurrentThread.CurrentUICulture);
			}

			// Both the process-wide localization culture and the application thread's own settings
			// are changed, so that work marshalled to this thread uses the new culture.
			LocalizationService.SetUICulture(serverUi);
			ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings.ChangeUiCulture(serverUi);
		}

		private static string GetApplicationTitle(CobrandingService cobrandingService)
		{
			// cobrandingService is dereferenced, so callers must pass a non-null service.
			return cobrandingService.ProductName;
		}

		/// <summary>
		/// Saves the current document to the library.
		/// </summary>
		/// <param name="path">The path to the library folder where to save the document (or "/" for the root-folder).</param>
		/// <param name="name">The name under wich the document are stored in the library.</param>
		/// <param name="description">The document description stored in the library.</param>
		/// <param name="keywords">The document keywords stored in the library.</param>
		/// <returns><see langword="true"/> if the document was successfully saved; otherwise, <see langword="false"/>.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// <para>
		/// Overwriting existing library items is not possible with this method. If overwriting is necessary, first delete the
		/// existing item. This method may also fail if the user
		/// does not have sufficient permissions to write to a certain part of the library. Failures are signaled by throwing a <see cref="LibraryException"/>.
		/// </para>
		/// </remarks>
		[ApiVersion("2.0")]
		[Obsolete("Use Save() or SaveAs(LibraryItem, ...) instead.")]
		public bool SaveToLibrary(string path, string name, string description, string keywords)
		{
			// Defaults to overwrite=false and default save settings, so an existing entry with the
			// same name makes the core method throw.
			return SaveToLibrary(path, name, description, keywords, false, new DocumentSaveSettings());
		}

		/// <summary>
		/// Saves the current document to the library.
		/// </summary>
		/// <param name="path">The path to the document folder (or "/" for the root-folder) on the Library.</param>
		/// <param name="name">The name under which the document is saved in the Library.</param>
		/// <param name="description">The document description that is saved on the Library.</param>
		/// <param name="keywords">The document keywords that are saved on the Library.</param>
		/// <param name="overwrite">Indicates whether to overwrite a file if it already exists in the Library.</param>
		/// <param name="settings">The settings for the document saving. Specially designed constructor to for the <see cref="DocumentSaveSettings"/>
		/// makes it possible to use this argument without causing an extra dependency for scripts that don't use this type.</param>
		/// <returns><see langword="true"/> if the document was successfully saved; otherwise, <see langword="false"/>.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// <para>
		/// Overwriting a file is not possible with this method if the <paramref name="overwrite"/> parameter is
		/// <see langword="false"/>; in that case a <see cref="LibraryException"/> is thrown if the entry exists.
		/// Setting this parameter to <see langword="true"/> allows you to both overwrite an existing file and to create a new file.
		/// </para>
		/// <para>
		/// The <paramref name="settings"/> parameter controls the way that the document is saved.
		/// </para>
		/// </remarks>
		[ApiVersion("2.1.0")]
		[Obsolete("Use Save() or SaveAs(LibraryItem, ...) instead.")]
		public virtual bool SaveToLibrary(string path, string name, string description, string keywords, bool overwrite, DocumentSaveSettings settings)
		{
			// Virtual so that subclasses can redirect; the work is done in SaveToLibraryCore.
			return this.SaveToLibraryCore(path, name, description, keywords, overwrite, settings);
		}

		/// <summary>
		/// The base implementation always reports author mode. OnDocumentChanged starts the insight
		/// service only when this returns true and an author feature is licensed.
		/// </summary>
		internal virtual bool DetermineAuthorMode()
		{
			return true;
		}

		/// <summary>
		/// The base class never creates an insight service because this returns false. Setting the
		/// value always throws here.
		/// </summary>
		internal virtual bool InsightServiceEnabled
		{
			get
			{
				return false;
			}
			set
			{
				throw ExceptionHelper.InvalidOperation("Not allowed to set value for the application");
			}
		}

		/// <summary>
		/// Resolves the folder and the target entry by path, writes Description and Keywords into
		/// the document, then delegates to SaveAs. The path is only null-checked, while the name
		/// must be non-empty and is trimmed and validated before use.
		/// </summary>
		internal virtual bool SaveToLibraryCore(string path, string name, string description, string keywords, bool overwrite, DocumentSaveSettings settings)
		{
			Robustness.ValidateArgumentNotNull("path", path);
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNull("description", description);
			Robustness.ValidateArgumentNotNull("keywords", keywords);

			// The thread check comes after argument validation, so bad arguments throw
			// ArgumentException even from a foreign thread.
			ValidateCurrentThreadMayAccessApplication();

			var libraryManager = GetService<InternalLibraryManager>();

			libraryManager.ValidateOnline();

			name = LibraryEntry.ValidateAndTrimEntryTitle(name);

			string entryPath = LibraryEntry.CombinePath(path, name);

			// PathToId yields Guid.Empty when no folder exists at the path, which is turned into
			// EntryDoesNotExist.
			Guid parentFolder = libraryManager.PathToId(path, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
			if (parentFolder == Guid.Empty)
			{
				throw new LibraryException(LibraryExceptionFaultCode.EntryDoesNotExist, Localization.FormatInvariant("The path named '{0}' does not exist.", path));
			}

			// Looked up as an analysis item, so an item of another type with the same name is not
			// treated as existing.
			Guid existingEntry = libraryManager.PathToId(entryPath, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp));

			Document.Data.Properties.GetProperty(DataPropertyClass.Document, "Description").Value = description;
			// The keyword string is converted by MakeKeywordList before it is stored as the
			// Keywords document property.
			Document.Data.Properties.GetProperty(DataPropertyClass.Document, "Keywords").Value = LibraryPropertyCollection.MakeKeywordList(keywords);

			LibraryEntry newEntry;
			if (existingEntry != Guid.Empty)
			{
				if (!overwrite)
				{
					throw new LibraryException(LibraryExceptionFaultCode.EntryExist, Localization.FormatInvariant("A library entry named '{0}' already exists at '{1}'.", name, path));
				}

				// The existing entry is reloaded with its Content field, because the static SaveAs
				// needs content, default and dependency fields; missing ones are added there by
				// cloning.
				newEntry = libraryManager.GetEntry(existingEntry, LibraryEntry.Fields.Content);
				newEntry.Title = name;
			}
			else
			{
				// A new unsaved analysis entry under the resolved parent folder, with an empty
				// description string.
				newEntry = LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp), parentFolder, name, string.Empty);
			}

			// The result is true only when SaveAs returned an entry; it returns null when no
			// document manager exists.
			return this.SaveAs(newEntry, new LibraryItemMetadataSettings(), settings) != null;
		}

		/// <summary>
		/// Saves the current document to the library.
		/// </summary>
		/// <param name="entryId">The GUID of the existing library entry where the analysis or data file is to be saved.</param>
		/// <param name="settings">The settings for the document saving. Specially designed constructor to for the <see cref="DocumentSaveSettings"/>
		/// makes it possible to use this argument without causing an extra dependency for scripts that don't use this type.</param>
		/// <returns><see langword="true"/> if the document was successfully saved; otherwise, <see langword="false"/>.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// <para>
		/// The <paramref name="settings"/> parameter controls the way that the document is saved.
		/// </para>
		/// </remarks>
		[ApiVersion("2.1.0")]
		[Obsolete("Use Save() or SaveAs(LibraryItem, ...) instead.")]
		public virtual bool SaveToLibrary(Guid entryId, DocumentSaveSettings settings)
		{
			// Virtual entry point; SaveToLibraryCore does the validation and the save.
			return this.SaveToLibraryCore(entryId, settings);
		}

		/// <summary>
		/// Saves over an existing library entry given by id. The id must be non-empty, a document
		/// must be open and the entry must exist; each failure throws instead of returning false.
		/// </summary>
		internal virtual bool SaveToLibraryCore(Guid entryId, DocumentSaveSettings settings)
		{
			Robustness.ValidateArgumentNotNull("settings", settings);
			ValidateCurrentThreadMayAccessApplication();

			if (entryId == Guid.Empty)
			{
				throw ExceptionHelper.Argument("entryId may not be an empty GUID.");
			}

			if (Document == null)
			{
				throw ExceptionHelper.InvalidOperation("A document opened to be able to save to the Library.");
			}

			var libraryManager = GetService<InternalLibraryManager>();

			libraryManager.ValidateOnline();

			// TryGetEntry is used here, so a missing id becomes an ArgumentException instead of a
			// library fault.
			LibraryEntry entry = libraryManager.TryGetEntry(entryId, LibraryEntry.Fields.Content | LibraryEntry.Fields.Default);
			if (entry == null)
			{
				throw ExceptionHelper.Argument("No entry with id '{0}' exists in the library.", entryId);
			}

			return this.SaveAs(entry, new LibraryItemMetadataSettings(), settings) != null;
		}

		/// <summary>
		/// Opens an analysis file or Information Services data file that is saved in a location in the Elteno Library.
		/// </summary>
		/// <param name="path">The location in the analysis library where the analysis or data file is saved.</param>
		/// <param name="name">The name of the analysis or data file.</param>
		/// <returns><see langword="true"/> if the file if successfully opened; otherwise, <see langword="false"/>.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// </remarks>
		[ApiVersion("2.0")]
		[Obsolete("Use Open(LibraryItem, DocumentOpenSettings) instead.")]
		public bool OpenFromLibrary(string path, string name)
		{
			// Uses default open settings, not the preference-derived ones that Open(DataSource)
			// builds.
			return this.OpenFromLibraryCore(path, name);
		}

		internal bool OpenFromLibraryCore(string path, string name)
		{
			DocumentOpenSettings settings = new DocumentOpenSettings();
			return this.OpenFromLibraryCore(path, name, settings);
		}

		/// <summary>
		/// Opens an analysis file or Information Services data file that is saved in a location in the Elteno library.
		/// </summary>
		/// <param name="path">The location in the analysis library where the analysis or data file is saved.</param>
		/// <param name="name">The name of the analysis or data file.</param>
		/// <param name="settings">The settings for the document opening. Specially designed constructor to for the <see cref="DocumentOpenSettings"/>
		/// makes it possible to use this argument without causing an extra dependency for scripts that do not use this type.</param>
		/// <returns><see langword="true"/> if the file if successfully opened; otherwise, <see langword="false"/>.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// </remarks>
		[ApiVersion("2.1.0")]
		[Obsolete("Use Open(LibraryItem, DocumentOpenSettings) instead.")]
		public virtual bool OpenFromLibrary(string path, string name, DocumentOpenSettings settings)
		{
			return this.OpenFromLibraryCore(path, name, settings);
		}

		/// <summary>
		/// Converts a folder path and name into an id and delegates to the Guid overload. A name
		/// that resolves to Guid.Empty ends in the LibraryException thrown there when GetEntry
		/// yields null.
		/// </summary>
		internal virtual bool OpenFromLibraryCore(string path, string name, DocumentOpenSettings settings)
		{
			Robustness.ValidateArgumentNotNull("path", path);
			Robustness.ValidateArgumentNotNull("name", name);
			Robustness.ValidateArgumentNotNull("settings", settings);

			ValidateCurrentThreadMayAccessApplication();

			var libraryManager = GetService<InternalLibraryManager>();

			libraryManager.ValidateOnline();

			// The name is trimmed and validated before it is combined, so surrounding spaces in
			// the name do not break the lookup.
			name = LibraryEntry.ValidateAndTrimEntryTitle(name);
			string entryPath = LibraryEntry.CombinePath(path, name);
			Guid libraryItemId = libraryManager.PathToId(entryPath, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp));

			return OpenFromLibraryCore(libraryItemId, settings);
		}

		/// <summary>
		/// Opens an analysis file or Information Services data file that is saved in the Elteno library.
		/// </summary>
		/// <param name="entryId">The library entry corresponding to the analysis or data file that is opened.</param>
		/// <param name="settings">The settings for the document opening. Specially designed constructor to for the <see cref="DocumentOpenSettings"/>
		/// makes it
		/// possible to use this argument without causing an extra dependency for scripts that don't use this type.</param>
		/// <returns><see langword="true"/> if the file if successfully opened; otherwise, <see langword="false"/>.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// </remarks>
		[ApiVersion("2.1.0")]
		[Obsolete("Use Open(LibraryItem, DocumentOpenSettings) instead.")]
		public virtual bool OpenFromLibrary(Guid entryId, DocumentOpenSettings settings)
		{
			return this.OpenFromLibraryCore(entryId, settings);
		}

		/// <summary>
		/// Dispatches on the item type of the entry. Data connections open as information-link
		/// sources, binary data files as library data sources, and only analysis items go through
		/// the download path below; any other type, or a missing entry, throws EntryDoesNotExist.
		/// </summary>
		internal virtual bool OpenFromLibraryCore(Guid entryId, DocumentOpenSettings settings)
		{
			Robustness.ValidateArgumentNotNull("settings", settings);

			ValidateCurrentThreadMayAccessApplication();

			var libraryManager = GetService<InternalLibraryManager>();

			libraryManager.ValidateOnline();

			// Content, properties and dependencies are all requested because the analysis path
			// downloads content and trusts scripts from the entry's properties.
			var entry = libraryManager.GetEntry(entryId, LibraryEntry.Fields.Content | LibraryEntry.Fields.Properties | LibraryEntry.Fields.Dependencies);
			if (entry != null && entry.ItemType.Type == InternalLibraryItemType.KnownType.DataConnection)
			{
				return this.Open(new InformationLinkDataSource(entry.Id), settings);
			}
			if (entry != null && entry.ItemType.Type == InternalLibraryItemType.KnownType.EltenoBinaryDataFormat)
			{
				return this.Open(new SbdfLibraryDataSource(entry, true), settings);
			}
			if (entry == null || entry.ItemType.Type != InternalLibraryItemType.KnownType.AnalysisDxp)
			{
				throw new LibraryException(LibraryExceptionFaultCode.EntryDoesNotExist, "No matching saved library entry of type File found.");
			}

			// The entity is not an information link, so we download the content,
			string tempFile = string.Empty;

			try
			{
				tempFile = libraryManager.LoadContent(entry);
				// Trusted scripts are read from the entry before the file is parsed, so that the
				// read result is produced with that trust information.
				List<KeyValuePair<ScriptTrustService.ScriptType, string>> keyValuePairs = ScriptTrustService.LoadTrustedScripts(entry);
				
				DxpFileReadResult dxpFileReadResult = InternalLibraryManager.LoadFileDataTemp(tempFile, keyValuePairs, this, GetService<UserLevelPersistenceManager>());
				
				// A null read result means the downloaded content is not an analysis, reported as
				// EntryWrongType.
				if (dxpFileReadResult == null)
				{
					throw new LibraryException(LibraryExceptionFaultCode.EntryWrongType, "The loaded document is not a valid analysis.");
				}

				// The MRU list and the MRU service are updated before the document is opened, so a
				// later failure while opening still leaves the entry in the MRU list.
				LibraryUserSettings libraryUserSettings = GetService<PreferenceManager>().GetPreference<LibraryUserSettings>();
				libraryUserSettings.MruListAddItem(entry.Id);
				libraryUserSettings.Save();
				this.GetService<MRUListService>()?.AddLibraryEntry(entry);

				DocumentLocation documentOrigin = new DocumentLocation(entry);
				// Enumerating the prompts is what actually performs the open, because
				// OpenDxpReadResult is lazy.
				ConsumeDataLoadPromptRequests(this.OpenDxpReadResult(dxpFileReadResult, documentOrigin, settings));

				// Set after opening, because opening creates a new document manager whose title
				// would otherwise replace this one.
				DocumentManager.Title = entry.Title;
			}
			catch (ImportException exception)
			{
				// Only import failures are wrapped as a LibraryException; cancellation and other
				// exceptions propagate unchanged.
				throw new LibraryException("Import failed", exception);
			}
			finally
			{				
				// The temporary download is removed on success and on failure alike.
				InternalIOUtilities.TryDeleteFile(tempFile);
			}

			// Reaching this line means the open succeeded, so this overload either returns true or
			// throws.
			return true;
		}

		/// <summary>
		/// Opens a data source.
		/// </summary>
		/// <param name="source">The data source to open.</param>
		/// <returns><see langword="true"/> if the data source is successfully opened; otherwise, <see langword="false"/>.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// <para>Only one document can be opened at any time. If a document is currently opened, it will be closed prior to opening the new document.</para>
		/// </remarks>
		[ApiVersion("2.0")]
		public bool Open(DataSource source)
		{
			// Builds the settings from the ApplicationPreferences AutoCreateFilters value before
			// opening.
			DocumentOpenSettings settings = this.CreateDocumentOpenSettings();
			return this.Open(source, settings);
		}

		/// <summary>
		/// Only AutoCreateFilters is copied from preferences; every other setting keeps the
		/// DocumentOpenSettings default.
		/// </summary>
		private DocumentOpenSettings CreateDocumentOpenSettings()
		{
			ApplicationPreferences app = this.GetService<PreferenceManager>().GetPreference<ApplicationPreferences>();
			DocumentOpenSettings docOpenSettings = new DocumentOpenSettings();
			docOpenSettings.AutoCreateFilters = app.AutoCreateFilters;
			return docOpenSettings;
		}

		/// <summary>
		/// Opens a data source. <see langword="AutoConfigure"/> and <see langword="AutoCreateFilters"/> is determined by the
		/// settings passed to the function.
		/// </summary>
		/// <param name="source">The data source to open.</param>
		/// <param name="settings">The settings of which the relevant ones to this method are <see langword="AutoConfigure"/> and
		/// <see langword="AutoCreateFilters"/>. Specially
		/// designed constructor to for the <see cref="DocumentOpenSettings"/>
		/// makes it possible to use this argument without causing an extra dependency for scripts that don't use this type.</param>
		/// <returns><see langword="true"/> if the data source is successfully opened; otherwise, <see langword="false"/>.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// <para>Only one document can be opened at any time. If a document is currently opened, it will be closed prior to opening the new document.</para>
		/// </remarks>
		[ApiVersion("2.1.0")]
		public virtual bool Open(DataSource source, DocumentOpenSettings settings)
		{
			// Builds the document origin from the source, runs the lazy open by consuming its
			// prompts, then applies the source's title. The result is true when a document manager
			// exists afterward; a closing cancelled by a handler leaves the previous document in
			// place, and the result then still reports true.
			ValidateCurrentThreadMayAccessApplication();

			DocumentLocation loadDataSourceOrigin = BuildDocumentOrigin(source);

			ConsumeDataLoadPromptRequests(this.OpenDataSource(source, loadDataSourceOrigin, settings));

			// An empty or null title keeps the title that the document manager was created with.
			if (DocumentManager != null && !string.IsNullOrEmpty(source.DocumentTitle))
			{
				DocumentManager.Title = source.DocumentTitle;
			}

			return DocumentManager != null;
		}


		/// <summary>
		/// Opens an analysis file or Information Services data file.
		/// </summary>
		/// <param name="filePath">
		/// The full path of the analysis or data file.
		/// </param>
		/// <returns><see langword="true"/> if the file if successfully opened; otherwise, <see langword="false"/>.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// <para>
		/// Only one document can be opened at any time. If a document is currently opened, it will be closed prior to opening the new document.
		/// </para>
		/// </remarks>
		[ApiVersion("2.0")]
		public bool Open(string filePath)
		{
			// Delegates to the abstract Open(string, DocumentOpenSettings) with settings taken
			// from preferences.
			DocumentOpenSettings settings = this.CreateDocumentOpenSettings();
			return this.Open(filePath, settings);
		}

		/// <summary>
		/// Order: thread check, managed cleanup, finalizer suppression, and last the dispose
		/// tracker, so that the tracker sees a completed disposal.
		/// </summary>
		void IDisposable.Dispose()
		{
			this.ValidateCurrentThreadMayAccessApplication();
			this.Dispose(true);
			GC.SuppressFinalize(this);
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);
		}

		/// <summary>
		/// Unloads the active analysis or saved information services and refreshes the state for the analytics engine.
		/// </summary>
		/// <returns><see langword="true"/> if the document is successfully closed; otherwise, <see langword="false"/>.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// <para>
		/// <see langword="false"/> is returned if no document is opened or if closing the document was canceled.
		/// </para>
		/// </remarks>
		[ApiVersion("2.0")]
		public bool Close()
		{
			// Returns false without raising events when no document is open; otherwise the result
			// of CloseDocument, which is false when a handler cancels.
			ValidateCurrentThreadMayAccessApplication();
			if (DocumentManager == null)
			{
				return false;
			}

			return this.CloseDocument();
		}

		/// <summary>
		/// Raises DocumentClosing and stops if any handler cancels. Otherwise it disposes
		/// per-document services, runs the registered close actions, logs the close, nulls the
		/// document manager before raising DocumentChanged, disposes the old manager and builds a
		/// new view manager. Handlers therefore see Document as null during DocumentChanged.
		/// </summary>
		internal bool CloseDocument()
		{
			Log.Debug("Closing the document. Calling AnalysisApplication.OnDocumentClosing event listeners.");
			ClosingEventArgs<Document> args = new ClosingEventArgs<Document>();
			ApplicationThread thread = GetService<ApplicationThread>();
			// Run through thread.Invoke, and OnDocumentClosing marshals on to the UI thread, so
			// handlers can set IsCanceled before the decision below.
			thread.Invoke(() => this.OnDocumentClosing(args));

			if (args.IsCanceled)
			{
				Log.Debug("Closing the document was cancelled.");
				return false;
			}

			Log.Debug("Closing the document, proceeding.");

			// The data function manager must be gone before the next open, because
			// InitializeDataFunctionManager throws when one still exists.
			this.DisposeDataFunctionManager();

			this.insightService?.Dispose();
			this.insightService = null;

			// These actions must succeed for the transition from one document to another to be valid.
			thread.Invoke(args.InvokeCloseActions);

			// The audit close entry is written only when both a document and its origin exist.
			var analyticsDocument = this.documentManager.Document;
			var docLoc = this.documentManager.DocumentOrigin;
			if (analyticsDocument != null && docLoc != null)
			{
				this.ActionLogOpenOrClose(docLoc, false);
			}

			if (analyticsDocument != null)
			{
				// Every node of the old document is handed to MemoryLeakWatchdog.Add, after the
				// close actions have run.
				analyticsDocument.ForEachNodeInSubTree(MemoryLeakWatchdog.Add);
			}

			// Save the document manager in a local variable to avoid the property to be non-null during the removal of the document.
			DocumentManager<Document> localDocumentManager = this.documentManager;

			// The field is cleared before OnDocumentChanged, so that handlers see Document as null
			// during the change notification.
			this.documentManager = null;
			thread.Invoke(this.OnDocumentChanged);

			// The title is read before Dispose, because the disposed manager may no longer be able
			// to supply it.
			var docTitle = localDocumentManager.Title;
			localDocumentManager.Dispose();

			// Reset the views.
			bool multipleViewsEnabled = this.documentViewManager.MultipleViewsEnabled;
			var defaultView = this.documentViewManager.DefaultDocumentView?.AnalysisView;
			this.documentViewManager = DocumentViewManager.Create(multipleViewsEnabled);
			foreach (var analysisView in analysisViews)
			{
				documentViewManager.AddUnattachedView(analysisView, thread);
			}
			if (defaultView != null)
			{
				documentViewManager.DefaultDocumentView = defaultView.DocumentView;
			}

			if (docTitle != null && docTitle.StartsWith("crashwpnowanalysis", true, Localization.InvariantCulture))
			{
				// The digits in the title select the crash type; 10 is used when there are none.
				int delay;
				if (!int.TryParse(
					new string(
						docTitle.ToCharArray().Where(character => char.IsDigit(character)).ToArray()
						), out delay))
				{
					delay = 10;
				}

				Thread.Sleep(5000);

				CrashNow.CrashWithConfiguredType(delay);
			}

			// Reached only when closing was not cancelled.
			Log.Debug("Closing the document, finished successfully.");

			return true;
		}

		/// <summary>
		/// Saves the current analysis to the path specified.
		/// </summary>
		/// <param name="fileName">The name of the file to save to.</param>
		[ApiVersion("2.0")]
		[Obsolete("Use Save() or SaveAs(string, DocumentSaveSettings) instead.")]
		public virtual void Save(string fileName)
		{
			// Builds SaveAs settings targeting a file from the preference manager and saves
			// through SaveCore.
			var serviceRegistry = this.GetService<PreferenceManager>();
			DocumentSaveSettings saveSettings = new DocumentSaveSettings(SaveMode.SaveAs, DocumentLocationType.File, serviceRegistry);
			this.SaveCore(fileName, saveSettings);
		}

		/// <summary>
		/// Saves the current analysis to the path specified.
		/// </summary>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// <para>
		/// Saving is done to file so the save target is set to a file (<see cref="DocumentLocationType.File"/>).
		/// </para>
		/// </remarks>
		/// <param name="fileName">The name of the file to save to.</param>
		/// <param name="settings">The settings for the document saving. Specially designed constructor to for the <see cref="DocumentSaveSettings"/>
		/// makes it
		/// possible to use this argument without causing an extra dependency for scripts that don't use this type.</param>
		[ApiVersion("2.1.0")]
		[Obsolete("Use Save() or SaveAs(string, DocumentSaveSettings) instead.")]
		public virtual void Save(string fileName, DocumentSaveSettings settings)
		{
			// Passes the caller's settings to SaveCore, which forces the save target to File.
			this.SaveCore(fileName, settings);
		}

		/// <summary>
		/// Returns silently when no document is open, in contrast to Save(), which throws. The save
		/// is bracketed by DocumentSaving and DocumentSaved inside a preview-generation scope.
		/// </summary>
		private void SaveCore(string fileName, DocumentSaveSettings settings)
		{
			Robustness.ValidateArgumentNotNull("settings", settings);
			ValidateCurrentThreadMayAccessApplication();
			if (DocumentManager == null)
			{
				return;
			}

			// The target is overwritten even if the caller set another one, because this path
			// always writes a file.
			settings.SaveTarget = DocumentLocationType.File;

			using (LibraryPreview.StartPreviewGeneration())
			{
				this.OnDocumentSaving(settings);
				DocumentManager.Save(fileName, settings);
				this.OnDocumentSaved(settings);
			}
		}

		/// <summary>
		/// Creates a document-independent data source that represents a file on disk.
		/// </summary>
		/// <param name="filePath">On disk path to the file.</param>
		/// <returns>The created data source.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// <para>If the file does not represent a data source, an <see cref="ArgumentException"/> is thrown.</para>
		/// </remarks>
		[ApiVersion("3.1.0")]
		public DataSource CreateFileDataSource(string filePath)
		{
			// The file is opened through UserLevelPersistenceManager, and only a document that is
			// a DataSource is accepted; an analysis file throws ArgumentException.
			var fileForDocument = this.GetService<UserLevelPersistenceManager>().Open(filePath);
			DataSource dataSource = fileForDocument.GetDocument(this) as DataSource;
			if (dataSource == null)
			{
				throw new ArgumentException("Not a data source: " + filePath);
			}

			return dataSource;
		}

		/// <summary>
		/// Creates a DataWriter for a registered TypeIdentifier.
		/// </summary>
		/// <param name="typeId">The TypeIdentifier to create a DataWriter for.</param>
		/// <returns>A DataWriter corresponding to the typeId argument.</returns>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// <para>
		/// If a corresponding DataWriter does not exist, a null value is returned.
		/// </para>
		/// </remarks>
		[ApiVersion("3.1.0")]
		public DataWriter CreateDataWriter(Elteno.Dxp.Framework.DocumentModel.TypeIdentifier typeId)
		{
			// The registry decides whether a writer exists; per the documented contract, an
			// unknown type id gives null.
			return this.GetService<LicensedDataWriterRegistry>().CreateDataWriter(typeId);
		}

		/// <summary>
		/// Gets the loaded analysis document.
		/// </summary>
		/// <value><see cref="Document"/> The retrived document or <see langword="null"/> indicates that no document is loaded. </value>
		public Document Document
		{
			[ApiVersion("2.0")]
			get
			{
				// Throws for callers on another thread. It returns null both when no manager
				// exists and when the manager has no document.
				ValidateCurrentThreadMayAccessApplication();

				if (this.documentManager == null)
				{
					return null;
				}

				var analyticsDocument = this.documentManager.Document;

				if (analyticsDocument == null)
				{
					return null;
				}

				return analyticsDocument;
			}
		}

		/// <summary>
		/// Gets the metadata for the current document.
		/// </summary>
		/// <value><see cref="DocumentMetadata"/> Object that containt meta data about Elteno analysisfiles.</value>
		public DocumentMetadata DocumentMetadata
		{
			[ApiVersion("2.0")]
			get
			{
				// Same instance for the lifetime of the application; only the thread is checked.
				ValidateCurrentThreadMayAccessApplication();
				return this.documentMetadata;
			}
		}

		/// <summary>
		/// Gets a toolbox providing tools for validating a document and viewing a report of the document's memory structure. 
		/// </summary>
		public Toolbox Toolbox
		{
			[ApiVersion("2.0")]
			get
			{
				// Fixed toolbox created in the constructor; the getter only checks the thread.
				ValidateCurrentThreadMayAccessApplication();
				return this.toolbox;
			}
		}

		/// <summary>
		/// Gets the ImportContext from which all data can be imported.
		/// </summary>     
		public ImportContext ImportContext
		{
			// Unlike most properties, this one can be read from any thread.
			[ApiVersion("2.1.0")]
			get { return importContext; }
		}

		internal AnalysisServiceRegistry AnalysisServiceRegistry
		{
			get
			{
				// Returns the live registry, which Dispose(true) sets to null.
				return analysisServices;
			}
		}

		/// <summary>
		/// The document manager of the current session.
		/// </summary>
		internal DocumentManager<Document> DocumentManager
		{
			get
			{
				// Internal code reads the field directly where no thread check is wanted; this
				// property always checks.
				ValidateCurrentThreadMayAccessApplication();
				return this.documentManager;
			}
		}

		/// <summary>
		/// Disposing the returned object sets the field to null instead of restoring a previous
		/// manager, unlike OverrideDocumentViewManager.
		/// </summary>
		internal IDisposable OverrideDocumentManager(DocumentManager<Document> manager)
		{
			this.documentManager = manager;
			return new DisposableAction(() => this.documentManager = null);
		}

		internal PerformanceLogger PerformanceLogger
		{
			// Created once in the constructor; never null after construction.
			get { return performanceLogger; }
		}

		internal IDisposable OverrideDocumentViewManager(DocumentViewManager manager)
		{
			// The previous manager is captured, so disposing the returned object restores exactly
			// what was in place before.
			var oldDocumentViewManager = this.documentViewManager;
			this.documentViewManager = manager;
			return new DisposableAction(() => this.documentViewManager = oldDocumentViewManager);
		}

		#region IDataFunctionProvider Members

		/// <summary>
		/// Returns an empty list when there is no document manager, no document or no current node;
		/// otherwise a copy of the current node's expression functions. No thread check is done
		/// here.
		/// </summary>
		ImmutableList<DataFunctionExpressionFunction> IDataFunctionProvider.GetExpressionFunctions()
		{
			if (documentManager == null)
			{
				Log.Debug("Trying to get expression functions with no document manager.");
				return new ImmutableList<DataFunctionExpressionFunction>();
			}
			Document doc = documentManager.Document;
			if (doc == null)
			{
				Log.Debug("Trying to get expression functions with no document.");
				return new ImmutableList<DataFunctionExpressionFunction>();
			}

			// The current node is read with the unsafe accessor, so this can run where the checked
			// accessors would throw.
			Document currentNode = doc.UnsafeGetCurrentNode();
			if (currentNode == null)
			{
				Log.Debug("Trying to get expression functions with no current node.");
				return new ImmutableList<DataFunctionExpressionFunction>();
			}
			var result = new ImmutableListBuilder<DataFunctionExpressionFunction>();
			result.AddRange(currentNode.Data.ExpressionFunctions);
			return result.Build();
		}

		ApprovedDataFunctionFinder IDataFunctionProvider.CreateApprovedDataFunctionFinder()
		{
			// Passes the thread-checked Document, which may be null when nothing is open.
			return new ApprovedDataFunctionFinder(Document, this.RequireService<PinnedFunctionDefinitions>());
		}

		#endregion

		/// <summary>
		/// Only one manager may exist at a time. Every open path calls this after CloseDocument,
		/// which has already disposed the previous manager.
		/// </summary>
		internal void InitializeDataFunctionManager(DataManager dataManager)
		{
			if (dataFunctionManager != null)
			{
				throw new InvalidOperationException("No DataFunctionManager should exist.");
			}
			this.dataFunctionManager = new DataFunctionManager(dataManager);
		}

		/// <summary>
		/// Safe to call repeatedly; the field is nulled so the guard in
		/// InitializeDataFunctionManager passes next time.
		/// </summary>
		internal void DisposeDataFunctionManager()
		{
			if (dataFunctionManager != null)
			{
				dataFunctionManager.Dispose();
				dataFunctionManager = null;
			}
		}

		internal LibraryPreviews LibraryPreview
		{
			get { return libraryPreview; }
		}

		internal DocumentViewManager DocumentViewManager
		{
			get { return this.documentViewManager; }
		}

		/// <summary>
		/// Copies library properties, bookmark permissions and preview data from the entry onto a
		/// newly opened document, in that order.
		/// </summary>
		internal static void SetLibraryItemPropertiesAsDocumentProperties(LibraryEntry entry, Document document)
		{
			AnalysisLibraryProperties.OnOpen(entry, document);
			BookmarkPermissions.OnOpen(entry, document);
			LibraryPreviews.OnOpen(entry, document);
		}

		/// <summary>
		/// Picks the origin from the source type. A stream-backed file source gives a DataSource
		/// origin with the title, a path-backed file gives DataFile with the internal path, and
		/// every other source gives Other with the title.
		/// </summary>
		internal static DocumentLocation BuildDocumentOrigin(DataSource source)
		{
			FileDataSource fsource = source as FileDataSource;
			if (fsource != null)
			{
				if (fsource.DataOriginIsStream)
				{
					return new DocumentLocation(DocumentLocationType.DataSource, source.DocumentTitle);
				}
				return new DocumentLocation(DocumentLocationType.DataFile, fsource.FilePathInternal);
			}

			return new DocumentLocation(DocumentLocationType.Other, source.DocumentTitle);
		}

		/// <summary>
		/// Opens with default settings and consumes the prompts, so the caller gets true when a
		/// document manager exists afterward.
		/// </summary>
		internal virtual bool Open(DxpFileReadResult dxpFileReadResult, DocumentLocation documentOrigin)
		{
			DocumentOpenSettings documentOpenSettings = new DocumentOpenSettings();

			ConsumeDataLoadPromptRequests(this.OpenDxpReadResult(dxpFileReadResult, documentOrigin, documentOpenSettings));

			return this.DocumentManager != null;
		}

		internal IOpenDataHandle BeginOpenData()
		{
			// The handle knows this application; the opener below commits it only on success.
			return new OpenDataHandle(this);
		}

		/// <summary>
		/// The opener receives the current document and whether the handle created a new one. The
		/// handle is committed only when the opener returns true; otherwise it is disposed without
		/// a commit.
		/// </summary>
		internal void Open(Func<Document, bool, bool> opener)
		{
			using (IOpenDataHandle handle = this.BeginOpenData())
			{
				bool done = opener(this.Document, handle.NewDocument);
				if (done)
				{
					handle.Commit();
				}
			}
		}

		/// <summary>
		/// With no enabled licenses, or exactly one equal to EnterprisePlayer.InstanceId, the
		/// installed player caption is used and flagged true. Otherwise, including when
		/// licenseManager is null, the cobranded product name is used and flagged false. For
		/// example, two licenses where one is the player id still take the cobranded name.
		/// </summary>
		internal static void SetProductCaption(LicenseManager licenseManager, CobrandingService cobrandingService)
		{
			if (licenseManager != null)
			{
				List<string> licencesIds = licenseManager.EnabledLicenseIDs();
				if (licencesIds.Count == 0 || (licencesIds.Count==1  && licencesIds[0]==EnterprisePlayer.InstanceId))
				{
					//Here we do not want to use ApplicationName - we want to display the product caption that the user has installed. 
					ProductConstants.ProductCaption = ProductConstants.GetApplicationTitleEnterprisePlayer();
					ProductConstants.SetInstalledProductCaption(true);
					return;
				}
			}
			ProductConstants.ProductCaption = GetApplicationTitle(cobrandingService);
			ProductConstants.SetInstalledProductCaption(false);
		}

		/// <summary>
		/// Drives a lazy open to completion. Each prompt is shown synchronously and its result
		/// stored on the request before the iterator resumes. A Cancel result throws
		/// PromptCanceledException, which ends the iteration and lets the opener's cleanup run.
		/// </summary>
		internal void ConsumeDataLoadPromptRequests(IEnumerable<PromptRequest> prompts)
		{
			try
			{
				PromptService promptService = this.GetService<PromptService>();
				foreach (PromptRequest prompt in prompts)
				{
					object promptArgument = prompt.PromptModel;
					PromptResult promptResult = promptService.Prompt(promptArgument);
					prompt.PromptResult = promptResult;

					if (promptResult == PromptResult.Cancel)
					{
						throw new PromptCanceledException();
					}
				}
			}
			catch (Exception exception)
			{
				// Exceptions of the listed types propagate unchanged; any other failure during
				// prompting or opening is wrapped in an ImportException with the original as inner
				// exception.
				if (exception is CanceledException ||
					exception is ImportException ||
					exception is DataException ||
					exception is LibraryException ||
					exception is TargetInvocationException ||
					exception is InvalidOperationException ||
					exception is DxpFileFormatException)
				{
					throw;
				}
				throw new ImportException("Failed to prompt.", exception);
			}
		}

		/// <summary>
		/// With a document open, the view is attached to the document under the given parent view.
		/// Otherwise it is created unattached and attached later by AttachUnattachedDocumentViews.
		/// </summary>
		internal AnalysisView AddAnalysisView(DocumentView parentView)
		{
			if (this.documentManager != null)
			{
				var analysisView = new AnalysisView();
				this.documentManager.AddView(parentView, analysisView);
				this.analysisViews.Add(analysisView);
				return analysisView;
			}
			else
			{
				return AddUnattachedAnalysisView();
			}
		}

		internal List<AnalysisView> AnalysisViews
		{
			// The live list is returned, so callers can change it directly.
			get
			{
				return this.analysisViews;
			}
		}

		/// <summary>
		/// The view is removed from the list first, then from the document or the unattached set
		/// while that view is in use, so that removal code sees the right current view.
		/// </summary>
		internal void RemoveAnalysisView(AnalysisView analysisView)
		{
			this.analysisViews.Remove(analysisView);

			var documentView = analysisView.DocumentView;
			using (DocumentView.BeginUse(documentView))
			{
				if (this.DocumentManager != null)
				{
					this.DocumentManager.RemoveView(documentView);
				}
				else
				{
					this.DocumentViewManager.RemoveUnattachedView(documentView);
				}
			}
		}

		/// <summary>
		/// Registers the view with the current view manager on the application thread;
		/// CloseDocument carries it over to the next manager.
		/// </summary>
		internal AnalysisView AddUnattachedAnalysisView()
		{
			AnalysisView analysisView = new AnalysisView();
			this.analysisViews.Add(analysisView);
			this.documentViewManager.AddUnattachedView(analysisView, this.applicationThread);
			return analysisView;
		}

		/// <summary>
		/// Only records the view in the list; it is not registered with the view manager here.
		/// </summary>
		internal void AddAnalysisViewsForScheduledUpdateRefresh(AnalysisView analysisView)
		{
			this.analysisViews.Add(analysisView);
		}

		#endregion


		#region IDispose implementation

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="AnalysisApplication"/> and optionally releases the
		/// managed resources.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Preferences are synchronized first while services still exist. Then the per-document
			// objects are released, the previous ambient service provider is restored, and the
			// registry is disposed last, because the steps before it still resolve services
			// through it.
			if (disposing)
			{
				InternalPreferenceManager ipm=GetService<InternalPreferenceManager>();
				if (ipm != null && ipm.CachePreferencesToLocalDisk)
				{
					ipm.Synchronize();
				}
				
				if (dataFunctionManager != null)
				{
					dataFunctionManager.Dispose();
					dataFunctionManager = null;
				}

				insightService?.Dispose();

				// The document manager is disposed, but the field keeps its reference.
				if (this.documentManager != null)
				{
					this.documentManager.Dispose();
				}
				if (this.bookmarkManager != null)
				{
					this.bookmarkManager.Dispose();
					this.bookmarkManager = null;
				}
				PreferenceManager manager = this.GetService<PreferenceManager>();
				if (manager != null)
				{
					manager.Dispose();
				}
				// Restored before the registry is disposed, so the ambient provider never points
				// at a disposed registry.
				AnalysisServices.CurrentServiceProvider = previousServiceProvider;
				if (this.analysisServices != null)
				{
					this.analysisServices.Dispose();
					this.analysisServices = null;
				}

			}
		}

		#endregion

		#region non-public methods (but protected can be used for non-API functionality)

		/// <summary>
		/// Opens the given DocumentFile with the given settings.
		/// </summary>
		/// <remarks>
		/// Threading: This method must be invoked on the same thread as the Application instance was created on.
		/// </remarks>
		[Protected]
		internal IEnumerable<PromptRequest> OpenDocumentFile(IDocumentFile documentFile, DocumentLocation documentOrigin, DocumentOpenSettings documentOpenSettings)
		{
			// This is an iterator, so the thread check and all work run on the first MoveNext, not
			// when the method is called. Only analysis and data files are opened; any other
			// document type, or contents of an unexpected type, yield nothing and leave the
			// current document untouched.
			ValidateCurrentThreadMayAccessApplication();

			object fileContents = documentFile.GetDocument(this);
			if (documentFile.DocumentType == DocumentTypes.Analysis)
			{
				DxpFileReadResult dxpFileReadResult = fileContents as DxpFileReadResult;
				if (dxpFileReadResult != null)
				{
					foreach (PromptRequest request in this.OpenDxpReadResult(dxpFileReadResult, documentOrigin, documentOpenSettings))
					{
						yield return request;
					}
				}
			}
			else if (documentFile.DocumentType == DocumentTypes.Data)
			{
				DataSource dataSource = fileContents as DataSource;
				if (dataSource != null)
				{
					// The source is connected with required-only prompting, and the connection's
					// source replaces the original before opening.
					using (DataSourceConnection dataSourceConnection = dataSource.Connect(this, DataSourcePromptMode.RequiredOnly))
					{
						dataSource = dataSourceConnection.DataSource;
					}

					foreach (PromptRequest request in this.OpenDataSource(dataSource, documentOrigin, documentOpenSettings))
					{
						yield return request;
					}
				}
			}
		}

		/// <summary>
		/// Opens the given DataSource with the given settings.
		/// </summary>
		/// <remarks>
		/// Threading: This method must be invoked on the same thread as the Application instance was created on.
		/// </remarks>
		[Protected]
		internal IEnumerable<PromptRequest> OpenDataSource(DataSource source, DocumentLocation documentOrigin, DocumentOpenSettings documentOpenSettings)
		{
			// The partially opened wrapper is disposed once enumeration finishes or is abandoned.
			// The document is marked dirty afterward, because a document built from a data source
			// has not been saved yet.
			ValidateCurrentThreadMayAccessApplication();

			using (
				PartiallyOpenedDataSource partiallyOpenedDocument = new PartiallyOpenedDataSource(source, documentOpenSettings.AutoConfigure, documentOrigin, documentOpenSettings.AutoCreateFilters)
				)
			{
				foreach (PromptRequest request in this.OpenPartiallyOpenedDocument(partiallyOpenedDocument, documentOpenSettings))
				{
					yield return request;
				}
			}

			// Null-conditional because a cancelled close or a failed open can leave no document
			// manager.
			this.DocumentManager?.SetDirty();
		}

		/// <summary>
		/// No thread check happens here; OpenPartiallyOpenedDocument performs it when enumeration
		/// reaches it. The open audit entry is written on the first MoveNext, before the document
		/// is actually loaded.
		/// </summary>
		internal IEnumerable<PromptRequest> OpenDxpReadResult(DxpFileReadResult dxpFileReadResult, DocumentLocation documentOrigin, DocumentOpenSettings documentOpenSettings)
		{
			PartiallyOpenedDocument partiallyOpenedDocument;
			using (Timing.BeginBlock("Create partially opened document"))
			{
				partiallyOpenedDocument = new PartiallyOpenedDxpFile(dxpFileReadResult, GetService<DataPool>(), GetService<PersistenceManager>(), documentOrigin);
			}
			this.ActionLogOpenOrClose(documentOrigin, true);
			using (partiallyOpenedDocument)
			{
				foreach (PromptRequest request in this.OpenPartiallyOpenedDocument(partiallyOpenedDocument, documentOpenSettings))
				{
					yield return request;
				}
			}
		}

		/// <summary>
		/// Hook for subclasses to adjust the settings before a document is opened; the base
		/// implementation changes nothing.
		/// </summary>
		[Protected]
		internal virtual void ApplyApplicationSpecificDocumentOpenSettings(DocumentOpenSettings documentOpenSettings)
		{
		}

		/// <summary>
		/// Writes one audit entry for opening or closing. Library origins use the library actions
		/// and the entry's item type. File and Url origins use the file actions and the AnalysisDxp
		/// type name. Other origins use the file actions with an empty type. Nothing is written
		/// when no ServerLoggerManager is registered.
		/// </summary>
		private void ActionLogOpenOrClose(DocumentLocation documentLocation, bool isOpen)
		{
			var logger = this.GetService<ServerLoggerManager>();
			if (logger == null)
			{
				return;
			}

			string type = string.Empty;
			string id = documentLocation.Id.ToString();
			string path = documentLocation.Path;
			var auditAction = isOpen ? ServerLoggerManager.AuditAction.FileAnalysisOpen : ServerLoggerManager.AuditAction.FileAnalysisClose;
			if (documentLocation.LibraryEntry != null)
			{
				type = documentLocation.LibraryEntry.ItemType.Type.ToString();
				auditAction = isOpen ? ServerLoggerManager.AuditAction.LibraryAnalysisOpen : ServerLoggerManager.AuditAction.LibraryAnalysisClose;
			}
			// Checked after the library branch, so a File or Url origin always reports the
			// AnalysisDxp type name.
			if (documentLocation.OriginType == DocumentLocationType.File || documentLocation.OriginType == DocumentLocationType.Url)
			{
				type = InternalLibraryItemType.KnownType.AnalysisDxp.ToString();
			}
			logger.AuditLog(auditAction, true, id, path, new[] { type }, false, false);
		}

		/// <summary>
		/// Builds an empty document with fresh parameter collections after closing the current one.
		/// It returns an aggregated handle whose commit runs NewDocumentTransactionHandle.Commit
		/// (autoconfigure, state, change event, undo/redo) before the inner load transaction is
		/// released.
		/// </summary>
		internal AggregatedTransactionHandle CreateEmptyPartialDocument(DocumentOpenSettings documentOpenSettings)
		{
			ValidateCurrentThreadMayAccessApplication();

			// Applied before anything is created, so subclass adjustments affect the serialization
			// flag read below.
			ApplyApplicationSpecificDocumentOpenSettings(documentOpenSettings);

			AggregatedTransactionHandle loadTransaction;

			using (Timing.BeginBlock("CreateEmptyPartialDocument"))
			{
				var newDocument = new Document();

				using (Timing.BeginBlock("Close previous document"))
				{
					if (DocumentManager != null)
					{
						CloseDocument();
					}
				}

				var configurationParameters = new ConfigurationParameterCollection();
				var runtimeParameters = new ConfigurationParameterCollection();

				var parameterManager = new ConfigurationParameterManager(
					configurationParameters,
					runtimeParameters,
					this.GetService<PromptService>(),
					this.GetService<LicenseManager>());

				using (Timing.BeginBlock("Create document manager"))
				{
					// No file metadata and an Other origin with an empty path, so Save() on this
					// document throws until it is saved somewhere.
					this.documentManager = DocumentManager<Document>.Create(
						newDocument,
						this,
						null,
						new DocumentLocation(DocumentLocationType.Other, string.Empty),
						parameterManager,
						documentOpenSettings.SerializeUsingWorkerThread,
						this.documentViewManager);
					this.documentManager.LoadReport = new DataLoadReport();
				}
				DataPool dataPool = this.GetService<DataPool>();

				// Fresh embedded and linked data section keys come from the data pool, because
				// there is no file data to reuse.
				this.documentManager.SetDataSectionKeys(dataPool.CreateEmbeddedSectionKey(), dataPool.CreateLinkedSectionKey());

				loadTransaction = this.documentManager.AttachDocument(true);

				// Must follow AttachDocument, and relies on CloseDocument having disposed any
				// earlier data function manager.
				this.InitializeDataFunctionManager(newDocument.Data);

				this.documentManager.Title = Resources.AnalysisApplication_EmptyDocumentTitle;

				this.documentManager.AttachUnattachedDocumentViews();
			}
			// The outer handle wraps the inner load transaction. Committing it runs the
			// new-document steps, and rolling it back closes the document.
			return new AggregatedTransactionHandle(new NewDocumentTransactionHandle(loadTransaction, this, documentOpenSettings), loadTransaction);
		}

		/// <summary>
		/// Yields one credential prompt for each virtual column producer that needs credentials.
		/// Table plots among a page's visuals come first, then that page's details-on-demand table,
		/// page by page. The iteration is lazy, so producers are checked only as the consumer
		/// advances.
		/// </summary>
		private static IEnumerable<PromptRequest> PromptForVirtualColumns(Document document)
		{
			foreach (Page page in document.Pages)
			{
				foreach (Visual visual in page.Visuals)
				{
					TablePlotBase tablePlot = visual.As<TablePlotBase>();
					if (tablePlot != null)
					{
						foreach (VirtualColumnProducer vcp in tablePlot.VirtualColumnProducers)
						{
							if (vcp.NeedsCredentialsPrompting)
							{
								yield return new PromptRequest(vcp.GetCredentialsModel());
							}
						}
					}
				}

				DetailsOnDemandPanel detailsOnDemandPanel = page.DetailsOnDemandPanel;
				if (detailsOnDemandPanel != null)
				{
					TablePlotBase tablePlot = detailsOnDemandPanel.ActiveTablePlot;
					if (tablePlot != null)
					{
						foreach (VirtualColumnProducer vcp in tablePlot.VirtualColumnProducers)
						{
							if (vcp.NeedsCredentialsPrompting)
							{
								yield return new PromptRequest(vcp.GetCredentialsModel());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The main open pipeline. It parses the configuration block, closes the current document,
		/// creates the parameter and document managers, attaches the document and loads data inside
		/// nested transactions, then applies configurators, state, notifications, bookmarks and
		/// undo/redo. Prompt requests are yielded from inside the transactions, so the consumer
		/// answers each one before loading continues.
		/// </summary>
		internal IEnumerable<PromptRequest> OpenPartiallyOpenedDocument(PartiallyOpenedDocument partiallyOpenedDocument, DocumentOpenSettings documentOpenSettings)
		{
			Log.Debug("Opening partially opened document.");

			using (Timing.BeginBlock("OpenPartiallyOpenedDocument"))
			{
				Document document;
				using (Timing.BeginBlock("OpenPartiallyOpenedDocument.Init"))
				{
					this.ValidateCurrentThreadMayAccessApplication();
					this.ApplyApplicationSpecificDocumentOpenSettings(documentOpenSettings);
					document = partiallyOpenedDocument.Document;
				}

				ConfigurationBlock embeddedConfigurationBlock = null;
				using (Timing.BeginBlock("OpenPartiallyOpenedDocument.Retrieve the configuration block"))
				{
					// The block is parsed before the current document is closed, so a corrupt
					// block throws with the old document still open.
					if (partiallyOpenedDocument.ConfigurationBlockText != null)
					{
						try
						{
							Log.Debug("Parsing configuration block.");
							embeddedConfigurationBlock = new ConfigurationBlock(partiallyOpenedDocument.ConfigurationBlockText);
						}
						catch (ArgumentException e)
						{
							// May be thrown when XML is malformed.
							throw new DxpFileFormatException(DxpFileFormatException.FailureType.FileCorrupt, e);
						}
					}
				}

				// Set only at the very end. The finally block uses it to close a half-built
				// document on an exception or on abandoned enumeration.
				bool success = false;
				using (Timing.BeginBlock("Close previous document"))
				{
					// When a closing handler cancels, the iterator stops before the try block, so
					// the previous document stays open and no new manager is created.
					if (DocumentManager != null)
					{
						Log.Debug("Closing currently opened document.");
						if (!CloseDocument())
						{
							yield break;
						}
					}
				}

				try
				{
					ParameterManager parameterManager;
					ConfigurationParameterCollection configurationParameters;
					ConfigurationParameterCollection runtimeParameters;
					PromptService promptService;
					LicenseManager licenseManager;
					// Parameter values come from the embedded block, then the argument block;
					// runtime values come from the settings (see CreateParameterManager).
					using (Timing.BeginBlock("OpenPartiallyOpenedDocument.Create the ParameterManager"))
					{
						promptService = this.GetService<PromptService>();
						licenseManager = this.GetService<LicenseManager>();

						TraceLogger.Trace(Log, "Creating parameter manager.");
						// Create the parameter manager.

						parameterManager = CreateParameterManager(embeddedConfigurationBlock, documentOpenSettings,
																				 promptService, licenseManager, out configurationParameters,
																				 out runtimeParameters);
					}

					// Create the document manager
					using (Timing.BeginBlock("OpenPartiallyOpenedDocument.Create document manager"))
					{
						DocumentLocation documentOrigin = partiallyOpenedDocument.DocumentOrigin;

						// Created with the partially opened document's metadata and origin, and
						// with the current view manager so that existing views can attach later.
						documentManager = DocumentManager<Document>.Create(document,
																								 this,
																								 partiallyOpenedDocument.DxpFileMetaData,
																								 documentOrigin,
																								 parameterManager,
																								 documentOpenSettings.SerializeUsingWorkerThread,
																								 this.documentViewManager);
						documentManager.LoadReport = new DataLoadReport();
					}
					using (Timing.BeginBlock("OpenPartiallyOpenedDocument.EmbeddedDataSectionKey"))
					{
						DataPool pool = GetService<DataPool>();

						// The embedded data section key is reused when the partially opened
						// document already owns one. The key is cleared on the source so that only
						// the document manager owns it; otherwise a new key is created.
						DisposableDataPoolSectionKey embeddedSectionKey = partiallyOpenedDocument.GetAndClearEmbeddedDataSectionKey();
						if (embeddedSectionKey == null)
						{
							embeddedSectionKey = pool.CreateEmbeddedSectionKey();
						}
						documentManager.SetDataSectionKeys(embeddedSectionKey, pool.CreateLinkedSectionKey());
					}

					// This block is ended inside the using below, once AttachDocument has
					// returned.
					string timingBlock6 = Timing.BeginBlockOld("OpenPartiallyOpenedDocument.Attach document");
					try
					{
						Log.Debug("Attaching the document.");
						string timingBlock23;
						// Committed near the end of this block, after the inner transaction has
						// been flagged for commit. ShallConfigure controls how the document is
						// attached.
						using (AggregatedTransactionHandle loadTransaction = documentManager.AttachDocument(partiallyOpenedDocument.ShallConfigure))
						{
							Timing.EndBlock(timingBlock6);

							Log.Debug("Initializing data function manager-");
							// Requires that no data function manager exists; the earlier
							// CloseDocument guarantees this.
							InitializeDataFunctionManager(document.Data);

							ScriptTrustService scriptTrustService = this.GetService<ScriptTrustService>();
							InternalLibraryManager libraryManager = this.GetService<InternalLibraryManager>();

							Log.Debug("Updating script trust service.");
							// Trust is updated before data is loaded, so that scripts in the
							// document are trusted during loading.
							partiallyOpenedDocument.UpdateTrustServices(scriptTrustService, libraryManager);

							string timingBlock7 = Timing.BeginBlockOld("OpenPartiallyOpenedDocument.BeginTransaction");
							Log.Debug("Starting load transaction.");
							// Flagged for commit only after every loading step has succeeded.
							using (TransactionHandle initialLoadDataTransaction = document.BeginTransaction())
							{
								Timing.EndBlock(timingBlock7);

								// Assign the parameters to properties.
								using (Timing.BeginBlock("OpenPartiallyOpenedDocument.Assign configuration parameters"))
								{
									Log.Debug("Assigning configuration parameters.");
									// This dictionary will stay after a DataPropertyValueChangedMessages.SendEnd message
									// and can thus be used to store information that can not be stored on a data property value.
									TransactionContext.SetInfo(DataManager.LoadTransactionMarker, "OnDemandsRequiringRebuild",
																		 new HashSet<BaseDataOnDemandImpl>());
									// Configuration parameters are assigned before runtime
									// parameters, both to the document's data properties.
									configurationParameters.AssignToDataProperties(document.DataPropertyContainer);
									runtimeParameters.AssignToDataProperties(document.DataPropertyContainer);
								}

								using (Timing.BeginBlock("OpenPartiallyOpenedDocument.Load data"))
								{
									Log.Debug("Loading data.");

									// Check whether we allow prompting (needs both the prompt service being around, and allowed to prompt).

									bool promptForMissingFiles = false;
									// Prompting for missing files needs four things: a UI prompt
									// service that can show FailedToOpenDataTableModel, a
									// PromptService, prompting being allowed, and the
									// OpenEmptyData license. For example, a missing license
									// manager keeps this false.
									var uiPromptService = GetService<IPromptUserService>();
									if (uiPromptService != null && uiPromptService.CanPrompt(typeof(FailedToOpenDataTableModel)) &&
										promptService != null && promptService.IsPromptingAllowed)
									{
										//check for license - default to false if there is no license manager
										promptForMissingFiles = licenseManager != null && licenseManager.IsEnabled(LicensedFeatures.OpenEmptyData);
									}
									Log.DebugFormat("OpenDataPromptingMode: {0}.", promptForMissingFiles);

									// Collects what the data producers already hold cached in
									// their connections; the result is passed to the load settings
									// so that loading can use it.
									var caches = new CachedDataInConnectionsVisitor(false);

									foreach (var table in documentManager.Document.Data.Tables)
									{
										table.Producer.Accept(caches);
									}

									bool promptForMissingFilesDialog = promptForMissingFiles;
									DataLoadSettings loadSettings = new DataLoadSettings(true, promptForMissingFilesDialog,
										false,
										this.DocumentManager,
										promptService,
										uiPromptService,
										true,
										caches.Result,
										true);
							
									// Each request is yielded from inside the open transactions;
									// loading continues only after the consumer has answered it.
									foreach (
										PromptRequest doesFileExistsRequest in
											partiallyOpenedDocument.LoadData(documentManager, loadSettings))
									{
										yield return doesFileExistsRequest;
									}

									TraceLogger.Trace(Log, "Validating on-demand settings.");
									// The base ValidateOnDemandSettings yields nothing; subclasses
									// may add prompts here.
									foreach (
										PromptRequest doesFileExistsRequest in
											ValidateOnDemandSettings(document, loadSettings))
									{
										yield return doesFileExistsRequest;
									}
								}

								using (Timing.BeginBlock("OpenPartiallyOpenedDocument.Virtual Columns Prompts"))
								{
									// Credential prompts for virtual columns come after data has
									// loaded, so the producers exist.
									foreach (PromptRequest request in PromptForVirtualColumns(document))
									{
										yield return request;
									}
								}

								using (Timing.BeginBlock("OpenPartiallyOpenedDocument.InvokeCompatibilityCallbacks"))
								{
									Log.Debug("Invoking compatibility callbacks.");
									// Compatibility callbacks run after data loading and before
									// autoconfiguration and configurators.
									partiallyOpenedDocument.InvokeCompatibilityCallbacks();
								}

								using (Timing.BeginBlock("OpenPartiallyOpenedDocument.AutoConfigure"))
								{
									if (partiallyOpenedDocument.ShallAutoConfigure)
									{
										Log.Debug("Auto configuring document.");
										document.AutoConfigure();
									}
								}

								using (Timing.BeginBlock("OpenPartiallyOpenedDocument.Apply configurators"))
								{
									// Bookmark configurators are excluded here and applied after
									// the document has been announced. Embedded configurators run
									// before argument ones, and all issues go into the load report
									// as warnings.
									var configurationIssues = new ConfigurationIssueCollection();

									if (embeddedConfigurationBlock != null)
									{
										Log.Debug("Applying embedded configurators.");
										embeddedConfigurationBlock.ApplyConfigurators(document, configurationIssues, ConfiguratorFilter.AllExceptBookmark);
									}
									if (documentOpenSettings.ConfigurationBlock != null)
									{
										Log.Debug("Applying argument configurators.");
										documentOpenSettings.ConfigurationBlock.ApplyConfigurators(document, configurationIssues, ConfiguratorFilter.AllExceptBookmark);
									}
									if (configurationIssues.Count > 0)
									{
										Log.Debug("Adding configuration issues to load report.");
										document.Data.LoadReport.AddSection(Resources.ConfigurationBlockIssues);
										foreach (string issue in configurationIssues)
										{
											document.Data.LoadReport.AddWarning(issue);
										}
									}
								}

								using (Timing.BeginBlock("OpenPartiallyOpenedDocument.Update Mods in Library"))
								{
									// Mods are updated and trust synchronized while still inside
									// the load transaction.
									document.UpdateAndSyncTrust();
								}

								using (Timing.BeginBlock("OpenPartiallyOpenedDocument.FlagForCommit"))
								{
									initialLoadDataTransaction.FlagForCommit();
								}
								Log.Debug("Finishing load transaction.");
							}

							using (Timing.BeginBlock("OpenPartiallyOpenedDocument.loadTransaction.Commit"))
							{
								Log.Debug("Disposing aggregated transaction.");
								// Committing the aggregated transaction ends the attach phase
								// started by AttachDocument.
								loadTransaction.Commit();
							}

							timingBlock23 = Timing.BeginBlockOld("OpenPartiallyOpenedDocument.loadTransaction.Dispose");
						}
						Timing.EndBlock(timingBlock23);
					}
					finally
					{
						Log.Debug("Cleaning up after initial load.");
						// Temporary load structures are always released, whether loading succeeded
						// or failed.
						document.Data.CleanUpTemporaryStructuresUsedDuringDataLoad();
					}

					// A library-backed document gets its entry's properties, bookmark permissions
					// and previews copied onto it.
					if (this.DocumentManager != null && this.DocumentManager.DocumentSaveLocation != null && this.DocumentManager.DocumentSaveLocation.LibraryEntry != null)
					{
						SetLibraryItemPropertiesAsDocumentProperties(this.DocumentManager.DocumentSaveLocation.LibraryEntry, document);
					}

					// State is initialized only when no block carries a bookmark configurator,
					// because bookmark configurators applied later set their own state.
					if (!HasBookmarkConfigurator(embeddedConfigurationBlock) && !HasBookmarkConfigurator(documentOpenSettings.ConfigurationBlock))
					{
						using (Timing.BeginBlock("OpenPartiallyOpenedDocument.HandleState"))
						{
							Log.Debug("Handling state.");
							this.HandleState(document);
						}
					}

					NotificationService notificationService;
					using (Timing.BeginBlock("OpenPartiallyOpenedDocument.Prompt the user with issues"))
					{
						notificationService = document.Context.GetService<NotificationService>();
						// Load report issues become notifications before the change event is
						// raised.
						document.Data.LoadReport.ReportToNotificationService(notificationService);
					}

					document.NotifyAboutUntrustedContent();

					// Unattached views are attached before OnDocumentChanged, so handlers find the
					// views in place.
					documentManager.AttachUnattachedDocumentViews();

					using (Timing.BeginBlock("OnDocumentChanged"))
					{
						Log.Debug("OnDocumentChanged.");
						this.OnDocumentChanged();
					}

					this.HandleCompatiblityIssues(notificationService);

					using (Timing.BeginBlock("OpenPartiallyOpenedDocument.Apply Bookmark"))
					{
						// Bookmarks are migrated before any initial bookmark is applied.
						Document.Bookmarks.Migrate(false);
						if (documentOpenSettings.HasBookmarkId)
						{
							try
							{
								Log.Debug("Applying provided bookmark.");
								// An unknown bookmark id raises ArgumentException, which becomes
								// an error notification instead of failing the open.
								this.bookmarkManager.ApplyInitialBookmark(documentOpenSettings.BookmarkId);
							}
							catch (ArgumentException)
							{
								notificationService.AddErrorNotification(Resources.BookmarkReferencedFromUrlNotFound, null, null);
							}
						}

						if (embeddedConfigurationBlock != null)
						{
							Log.Debug("Applying embedded bookmark configurators.");
							embeddedConfigurationBlock.ApplyConfigurators(document, ConfiguratorFilter.Bookmark);
						}

						if (documentOpenSettings.ConfigurationBlock != null)
						{
							Log.Debug("Applying argument bookmark configurators.");
							documentOpenSettings.ConfigurationBlock.ApplyConfigurators(document, ConfiguratorFilter.Bookmark);
						}
					}

					if (documentOpenSettings.EnableUndoRedo)
					{
						using (Timing.BeginBlock("OpenPartiallyOpenedDocument.StartUndoRedoManager"))
						{
							Log.Debug("Starting undo/redo.");
							documentManager.StartUndoRedoManager();
						}
					}

					// When autoconfiguring, the active visualization is also configured with
					// progress reporting after undo/redo starts.
					if (partiallyOpenedDocument.ShallAutoConfigure)
					{
						if (Document.ActiveVisualization != null)
						{
							Log.Debug("Autoconfigurating active visualization.");
							Document.ActiveVisualization.AutoConfigureWithProgress();
						}
					}

					Log.Debug("Finished opening document.");
					success = true;
				}
				finally
				{
					// Runs on exceptions and when the consumer stops enumerating early. For
					// example, a Cancel in ConsumeDataLoadPromptRequests disposes the iterator
					// here, and the half-opened document is closed.
					if (!success)
					{
						if (DocumentManager != null)
						{
							CloseDocument();
							documentManager = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Null-tolerant; a missing block counts as having no bookmark configurator.
		/// </summary>
		private static bool HasBookmarkConfigurator(ConfigurationBlock configurator)
		{
			return configurator != null && configurator.HasBookmarkConfigurator;
		}

		/// <summary>
		/// Prefers the thread's analysis path and falls back to the document manager's origin path.
		/// It stays empty when the thread is null and the document has no typed manager.
		/// </summary>
		private static string GetPath(Document document, ApplicationThread thread)
		{
			string folder = thread == null ? string.Empty : thread.AnalysisPath;
			if (string.IsNullOrEmpty(folder))
			{
				DocumentManager<Document> documentManager = document.Context.GetService<IDocumentManager>() as DocumentManager<Document>;
				if (documentManager != null)
				{
					folder = documentManager.DocumentOrigin.Path;
				}
			}
			return folder;
		}

		/// <summary>
		/// Writes a debug timing entry with session, instance and normalized folder. A missing
		/// ApplicationThread gives empty ids instead of throwing.
		/// </summary>
		internal static void TimingLogWithWpIds(string operation, long durationMs, OperationStatus status, Document document)
		{
			ApplicationThread thread = document.Context.GetService<ApplicationThread>();
			string sessionId = thread == null ? string.Empty : thread.SessionId;
			string webPlayerWindowId = thread == null ? string.Empty : thread.AnalysisInstanceId;
			string folder = GetPath(document, thread);
			WebTimingLog.LogToTimingLog(new TimingLogEventData(operation, Level.Debug, durationMs,
				sessionId, null, status, LibraryEntry.NormalizePath(folder), webPlayerWindowId));
		}

		/// <summary>
		/// Static entry point that finds the application through AnalysisServices; when none is
		/// registered the action is not logged.
		/// </summary>
		internal static void LogAction(AnalysisAction action, bool success, string arg1 = null, string arg2 = null,
			string arg6 = null)
		{
			AnalysisApplication app = AnalysisServices.GetService<AnalysisApplication>();
			if (app == null)
			{
				return;
			}
			app.ActionAndAuditLogWithWpIds(action, success, arg1, arg2, arg6);
		}

		/// <summary>
		/// The thread's analysis path and library entry id are preferred, with the document origin
		/// as fallback. Null arguments become empty strings. Search actions use the Find audit
		/// category and all others Analysis. The thread is dereferenced without a null check, so an
		/// ApplicationThread service must exist.
		/// </summary>
		private void ActionAndAuditLogWithWpIds(AnalysisAction action, bool success, string arg1 = null, string arg2 = null, string arg6 = null)
		{
			ApplicationThread thread = this.GetService<ApplicationThread>();
			string folder = thread.AnalysisPath;
			if (string.IsNullOrEmpty(folder))
			{
				folder = this.DocumentManager?.DocumentOrigin.Path;
			}
			string analysisId = thread.LibraryEntryId;
			if (string.IsNullOrEmpty(analysisId))
			{
				analysisId = this.DocumentManager?.DocumentOrigin.Id.ToString();
			}
			arg1 = arg1 ?? string.Empty;
			arg2 = arg2 ?? string.Empty;
			arg6 = arg6 ?? string.Empty;
			ServerLoggerManager serverLogger = GetService<ServerLoggerManager>();
			string actionStr = LogValueAction(action);
			var audCategory = action == AnalysisAction.Search ? ServerLoggerManager.AuditCategory.Find : ServerLoggerManager.AuditCategory.Analysis;
			if (serverLogger != null)
			{
				// The detail array is positional: arg1, arg2, session id, instance id, a null
				// slot, then arg6.
				serverLogger.AuditLog(audCategory, actionStr, success,
					analysisId, folder, new[] { arg1, arg2, thread.SessionId, thread.AnalysisInstanceId, null, arg6 }, true, false);
			}
			if (WebAuditLog.IsDebugEnabled)
			{
				WebAuditLog.LogToAuditLog(new AuditLogEventData(actionStr, Level.Debug, thread.SessionId,
					success ? OperationStatus.Success : OperationStatus.Failure, null, null, arg1, thread.AnalysisInstanceId));
			}
		}

		/// <summary>
		/// Maps each action to its fixed log token. An action without a case throws
		/// ArgumentOutOfRangeException, so every new AnalysisAction value needs a case here.
		/// </summary>
		private static string LogValueAction(AnalysisAction action)
		{
			switch (action)
			{
				case AnalysisAction.ApplyBookmark: return "apply_bookmark";
				case AnalysisAction.SetPage: return "set_page";
				case AnalysisAction.CreateVisualization: return "create_visualization";
				case AnalysisAction.CreateVisualizationRecommendations: return "create_vis_recommendations";
				case AnalysisAction.DuplicateVisualization: return "duplicate_visualization";
				case AnalysisAction.CreateDetailsVisualization: return "create_details_visualization";
				case AnalysisAction.ArrangeVisualizations: return "arrange_visualizations";
				case AnalysisAction.SwitchVisualization: return "switch_visualization";
				case AnalysisAction.CreateAnnotation: return "create_annotation";
				case AnalysisAction.CreateComment: return "create_comment";
				case AnalysisAction.ChangeColumnOrAggregation: return "change_column_or_aggregation";
				case AnalysisAction.ChangeNumberOfScales: return "y_axis_number_of_scales";
				case AnalysisAction.CreatePage: return "create_page";
				case AnalysisAction.RenamePage: return "rename_page";
				case AnalysisAction.DeletePage: return "delete_page";
				case AnalysisAction.DuplicatePage: return "duplicate_page";
				case AnalysisAction.HidePage: return "hide_page";
				case AnalysisAction.ShowPage: return "show_page";
				case AnalysisAction.VisualizationAreaLayoutMode: return "visualization_area_layout_mode";
				case AnalysisAction.ModifyFilter: return "modify_filter";
				case AnalysisAction.ResetFilter: return "reset_filter";
				case AnalysisAction.ResetAllFilters: return "reset_all_filters";
				case AnalysisAction.ResetAllVisibleFilters: return "reset_all_visible_filters";
				case AnalysisAction.SetCustomExpression: return "set_custom_expression";
				case AnalysisAction.Export: return "export";
				case AnalysisAction.CanvasSize: return "canvas_size";
				case AnalysisAction.Search: return "search";
				case AnalysisAction.SetPreferredAggregationMethod: return "set_preferred_aggregation";
				case AnalysisAction.ExcludeColumnFromRecommendation: return "incl_col_from_recommendations";
				case AnalysisAction.InitiateAnalyzeDataFromMarking: return "initiate_analyze_for_marking";
				case AnalysisAction.AddToolToToolbar: return "add_tool_to_toolbar";
				case AnalysisAction.MoveToolInToolbar: return "move_tool_in_toolbar";
				case AnalysisAction.RemoveToolFromToolbar: return "remove_tool_from_toolbar";
				case AnalysisAction.ResetToolbar: return "reset_toolbar";
				case AnalysisAction.ExportToolbarToClipboard: return "export_toolbar_to_clipboard";
				case AnalysisAction.ApplyDataActionInsight: return "apply_data_action_insight";
				case AnalysisAction.FullScreen: return "enter_full_screen_mode";
				case AnalysisAction.MaximizeCanvas: return "maximize_canvas";
				case AnalysisAction.ChangeNrShown: return "change_nr_shown";
				case AnalysisAction.OpenedFromRecommended: return "opened_from_recommended";
				case AnalysisAction.PageNavigation: return "page_navigation";
				case AnalysisAction.StatusBar: return "status_bar";
				case AnalysisAction.PageNavigationMode: return "page_navigation_mode";
				case AnalysisAction.ChangeMaxValuesPerLegendItem: return "change_max_values_legend";
				case AnalysisAction.LegendOrientation: return "legend_values_orientation";
				case AnalysisAction.HorizontalLegendDock: return "horiz_legend_values_position";
				case AnalysisAction.HorizontalLegendAlignment: return "horiz_legend_values_alignment";
				case AnalysisAction.RunExternalAction: return "run_external_action";
				case AnalysisAction.ConfigureVisualizationPropertyInPanel: return "configure_property_in_panel";
				case AnalysisAction.HelpPopout: return "help_tooltip";
				case AnalysisAction.RenameMarking: return "rename_marking";
				case AnalysisAction.CreateMarking: return "create_marking";
				case AnalysisAction.DeleteMarking: return "delete_marking";
				case AnalysisAction.ChangeMarkingColor: return "change_marking_color";
				case AnalysisAction.RenameFilteringScheme: return "rename_filtering_scheme";
				case AnalysisAction.CreateFilteringScheme: return "create_filtering_scheme";
				case AnalysisAction.DeleteFilteringScheme: return "delete_filtering_scheme";
				case AnalysisAction.FilteringSchemeMenu: return "filtering_scheme_menu";
				case AnalysisAction.ShowInsightsForMarking: return "show_insights_for_marking";
				default: throw new ArgumentOutOfRangeException(nameof(action), action, null);
			}
		}

		/// <summary>
		/// Raised on the UI thread after a document is attached and after one is closed; see
		/// OnDocumentChanged.
		/// </summary>
		[ApiVersion("2.0")]
		public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

		/// <summary>
		/// Occurs when a new document is attached to the <see cref="AnalysisApplication"/> or the document is closed.
		/// Each handler is invoked in the analysis view that was current when the handler was added.
		/// </summary>
		internal event EventHandler<DocumentChangedEventArgs> DocumentChangedViewAware
		{
			// Handlers are stored with the analysis view current at subscription time and invoked
			// inside that view.
			add
			{
				documentChangedEventViewAware.Add(value);
			}
			remove
			{
				documentChangedEventViewAware.Remove(value);
			}
		}

		/// <summary>
		/// Raised on the UI thread before closing; setting IsCanceled on the arguments keeps the
		/// document open.
		/// </summary>
		[ApiVersion("2.0")]
		public event EventHandler<ClosingEventArgs<Document>> DocumentClosing;

		/// <summary>
		/// Event invoked when the <see cref="AnalysisApplication"/> shuts down.
		/// </summary>
		/// <value>
		/// <see cref="AnalysisApplicationExitingEventArgs"/> with information about the application that is shutting down.
		/// </value>
		[ApiVersion("2.0")]
		public event EventHandler<AnalysisApplicationExitingEventArgs> Exiting;

		/// <summary>
		/// This API allows the user to define specific behavior when the document is saving.
		/// 
		/// <para>Threading: Callee must set up their own synchronization context for handling asynchronous events.</para>
		/// </summary>
		[ApiVersion("3.1.0")]
		public event EventHandler<DocumentSavingEventArgs> DocumentSaving;


		/// <summary>
		/// Raised after a successful file or library save, except when a library save finds no
		/// typed document manager.
		/// </summary>
		internal event EventHandler<DocumentSavedEventArgs> DocumentSaved;

		/// <summary>
		/// The handlers run on the UI thread, with permission to start transactions transferred to
		/// it.
		/// </summary>
		[Protected]
		internal void OnExiting()
		{
			applicationThread.InvokeOnUIThreadAndTransferTransactionStartPermission(() =>
			{
				if (Exiting != null)
				{
					Exiting(this, new AnalysisApplicationExitingEventArgs());
				}
			});
		}

		/// <summary>
		/// Recreates the insight service for the new document when enabled, and starts it only in
		/// author mode with an author license. Both events are then raised on the UI thread while a
		/// snapshot of the document is held. A handler that throws is logged as a warning, and
		/// handlers not yet run in that invocation are skipped.
		/// </summary>
		private void OnDocumentChanged()
		{
			Document doc = this.Document;
			Snapshot<Document> docOnRightThread = null;
			if (doc != null)
			{
				if (InsightServiceEnabled)
				{
					insightService?.Dispose();
					insightService = new InsightService(doc);
					if (DetermineAuthorMode() && this.RequireService<LicenseManager>().IsEnabled(AnyAuthorLicensedFeature.Instance))
					{
						insightService.Start();
					}
				}

				// The snapshot lives until the UI-thread invocation below returns, and is disposed
				// by the using even when it is null.
				docOnRightThread = Snapshot<Document>.Create(doc);
			}
			using (docOnRightThread)
			{
				this.applicationThread.InvokeOnUIThreadAndTransferTransactionStartPermission(() =>
					{
						try
						{
							var args = new DocumentChangedEventArgs();
							DocumentChanged?.Invoke(this, args);
							documentChangedEventViewAware.Invoke(args);
						}
						catch (Exception e)
						{
							Log.Warn("Exception when invoking document change action", e);
						}
					});
			}
		}

		private void OnDocumentClosing(ClosingEventArgs<Document> args)
		{
			// Runs synchronously through the application thread, so cancellation set by handlers
			// is visible to CloseDocument right after.
			applicationThread.InvokeOnUIThreadAndTransferTransactionStartPermission(
				() =>
				{
					if (DocumentClosing != null)
					{
						DocumentClosing(this, args);
					}
				});
		}

		/// <summary>
		/// The save settings travel in the event arguments, so handlers can tell save, save-as and
		/// copy apart.
		/// </summary>
		private void OnDocumentSaved(DocumentSaveSettings saveSettings)
		{
			applicationThread.InvokeOnUIThreadAndTransferTransactionStartPermission(
				() =>
				{
					if (DocumentSaved != null)
					{
						DocumentSaved(this, new DocumentSavedEventArgs(saveSettings));
					}
				});
		}

		private void OnDocumentSaving(DocumentSaveSettings saveSettings)
		{
			// Raised before the file or library save, inside the preview-generation scope.
			applicationThread.InvokeOnUIThreadAndTransferTransactionStartPermission(
				() =>
				{
					DocumentSaving?.Invoke(this, new DocumentSavingEventArgs(saveSettings));
				});
		}

		/// <summary>
		/// Keeps each handler with the analysis view that was current when it was added. Invoke
		/// runs each handler inside that view's document view, or inside the current document view
		/// when none was recorded. Invoke iterates over a copy, so handlers may subscribe or
		/// unsubscribe while it runs.
		/// </summary>
		private sealed class AnalysisViewAwareEvent<TEventArgs>
			where TEventArgs : EventArgs
		{

			private readonly List<KeyValuePair<AnalysisView, EventHandler<TEventArgs>>> handlers = new List<KeyValuePair<AnalysisView, EventHandler<TEventArgs>>>();

			public void Add(EventHandler<TEventArgs> handler)
			{
				// Null handlers are rejected at subscription time.
				this.handlers.Add(
					new KeyValuePair<AnalysisView, EventHandler<TEventArgs>>(
						AnalysisView.Current, Robustness.ValidateNotNull(handler)));
			}

			public void Invoke(TEventArgs args)
			{
				foreach (var pair in this.handlers.ToArray())
				{
					using (DocumentView.BeginUse(pair.Key == null ? DocumentView.Current : pair.Key.DocumentView))
					{
						pair.Value(this, args);
					}
				}
			}

			public void Remove(EventHandler<TEventArgs> handler)
			{
				// Only the first matching registration is removed, so a handler added twice must
				// be removed twice.
				int indexOfHandler = handlers.FindIndex(kvp => handler == kvp.Value);
				if (indexOfHandler > -1)
				{
					this.handlers.RemoveAt(indexOfHandler);
				}
			}
		}

		/// <summary>
		/// Commit order: optional autoconfigure, inner commit, state initialization, change
		/// notification, then undo/redo if enabled. Rollback undoes the inner transaction and
		/// closes the half-built document.
		/// </summary>
		private class NewDocumentTransactionHandle : AggregatedTransactionHandleImpl
		{
			private readonly AggregatedTransactionHandle innerHandle;
			private readonly AnalysisApplication application;
			private readonly DocumentOpenSettings documentOpenSettings;

			/// <summary>
			/// The base constructor reads the application's document manager, so this must be
			/// created after that manager exists.
			/// </summary>
			public NewDocumentTransactionHandle(AggregatedTransactionHandle innerHandle
				, AnalysisApplication application
				, DocumentOpenSettings documentOpenSettings)
				: base(application.documentManager.CommandHistory, "initial transaction")
			{
				this.innerHandle = innerHandle;
				this.application = application;
				this.documentOpenSettings = documentOpenSettings;
			}

			public override void Commit()
			{
				using (Timing.BeginBlock("AutoConfigure"))
				{
					if (this.documentOpenSettings.AutoConfigure)
					{
						application.Document.AutoConfigure();
					}
				}

				innerHandle.Commit();

				this.application.HandleState(this.application.Document);
				using (Timing.BeginBlock("OnDocumentChanged"))
				{
					this.application.OnDocumentChanged();
				}

				if (this.documentOpenSettings.EnableUndoRedo)
				{
					using (Timing.BeginBlock("StartUndoRedoManager"))
					{
						this.application.documentManager.StartUndoRedoManager();
					}
				}
			}

			public override void Rollback()
			{
				this.innerHandle.Rollback();
				if (this.application.DocumentManager != null)
				{
					this.application.CloseDocument();
					this.application.documentManager = null;
				}
			}
		}

		/// <summary>
		/// Snapshot of the security-related preferences taken once. Without a server the desktop
		/// application settings are used; with a server the ApplicationPreferences values are used.
		/// With null preferences every flag is false and every list empty.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class ImmutablePreferences : IImmutablePreferences
		{
			private readonly bool allowAdditionalUriSchemes;
			private readonly ImmutableList<string> additionalUriSchemes;
			private readonly bool allowAdditionalFileExtensions;
			private readonly ImmutableList<string> additionalFileExtensions;
			private readonly bool useWhitelistForSecuritySensitiveUris;
			private readonly ImmutableList<string> whitelistForSecuritySensitiveUris;
			private readonly bool useAdditionalSystemTypesNotAllowedToBePersisted;
			private readonly ImmutableList<string> additionalSystemTypesNotAllowedToBePersisted;
			private readonly string pageFooterForExports;

			public ImmutablePreferences(PreferenceManager preferences, bool serverless)
			{
				this.allowAdditionalUriSchemes = GetAllowAdditionalUriSchemes(preferences, serverless);
				this.additionalUriSchemes = GetAdditionalUriSchemes(preferences, serverless);
				this.allowAdditionalFileExtensions = GetAllowAdditionalFileExtensions(preferences, serverless);
				this.additionalFileExtensions = GetAdditionalFileExtensions(preferences, serverless);
				this.useWhitelistForSecuritySensitiveUris = GetUseWhitelistForSecuritySensitiveUris(preferences, serverless);
				this.whitelistForSecuritySensitiveUris = GetWhitelistForSecuritySensitiveUris(preferences, serverless);
				this.useAdditionalSystemTypesNotAllowedToBePersisted = GetUseAdditionalSystemTypesAllowedToBePersisted(preferences, serverless);
				this.additionalSystemTypesNotAllowedToBePersisted = GetAdditionalSystemTypesAllowedToBePersisted(preferences, serverless);

				// Null preferences or a missing data function preference make
				// IgnoreDataFunctionTrustCheck false.
				DataFunctionPreferences dataFunctionPreferences = preferences?.GetPreference<DataFunctionPreferences>();
				IgnoreDataFunctionTrustCheck = dataFunctionPreferences != null && dataFunctionPreferences.IgnoreTrustCheck;

				ApplicationPreferences applicationPreferences = preferences?.GetPreference<ApplicationPreferences>();
				pageFooterForExports = applicationPreferences?.PageFooterForExports;
			}

			/// <summary>
			/// Serverless reads the desktop setting; otherwise the server preference. Null
			/// preferences with a server give false.
			/// </summary>
			private static bool GetAllowAdditionalUriSchemes(PreferenceManager preferences, bool serverless)
			{
				var allowAdditionalUriSchemes = false;
				if (serverless)
				{
					allowAdditionalUriSchemes = Properties.Settings.Default.Desktop_Preference_AllowAdditionalUriSchemes;
				}
				else if (preferences != null)
				{
					allowAdditionalUriSchemes = preferences.GetPreference<ApplicationPreferences>().AllowAdditionalUriSchemes;
				}

				return allowAdditionalUriSchemes;
			}

			/// <summary>
			/// The desktop value is split on commas and each part trimmed, so " ftp, sftp" gives
			/// ["ftp","sftp"]. Empty parts are kept, so "a,,b" yields three entries.
			/// </summary>
			private static ImmutableList<string> GetAdditionalUriSchemes(PreferenceManager preferences, bool serverless)
			{
				string[] additionalUriSchemes = new string[0];
				if (serverless)
				{
					string additionalUriSchemesString = Properties.Settings.Default.Desktop_Preference_AdditionalUriSchemes;
					if (!string.IsNullOrEmpty(additionalUriSchemesString))
					{
						string[] split = additionalUriSchemesString.Split(',');
						for (int i = 0; i < split.Length; i++)
						{
							split[i] = split[i].Trim();
						}
						additionalUriSchemes = split;
					}
				}
				else if (preferences != null)
				{
					additionalUriSchemes = preferences.GetPreference<ApplicationPreferences>().AdditionalUriSchemes;
				}

				return new ImmutableList<string>(additionalUriSchemes);
			}

			private static bool GetAllowAdditionalFileExtensions(PreferenceManager preferences, bool serverless)
			{
				var allowAdditionalFileExtensions = false;
				if (serverless)
				{
					allowAdditionalFileExtensions = Properties.Settings.Default.Desktop_Preference_AllowAdditionalFileExtensions;
				}
				else if (preferences != null)
				{
					allowAdditionalFileExtensions = preferences.GetPreference<ApplicationPreferences>().AllowAdditionalFileExtensions;
				}

				return allowAdditionalFileExtensions;
			}

			/// <summary>
			/// Same comma-split-and-trim rule as the URI schemes, applied to the desktop file
			/// extension setting.
			/// </summary>
			private static ImmutableList<string> GetAdditionalFileExtensions(PreferenceManager preferences, bool serverless)
			{
				string[] additionalFileExtensions = new string[0];
				if (serverless)
				{
					string additionalFileExtensionsString = Properties.Settings.Default.Desktop_Preference_AdditionalFileExtensions;
					if (!string.IsNullOrEmpty(additionalFileExtensionsString))
					{
						string[] split = additionalFileExtensionsString.Split(',');
						for (int i = 0; i < split.Length; i++)
						{
							split[i] = split[i].Trim();
						}
						additionalFileExtensions = split;
					}
				}
				else if (preferences != null)
				{
					additionalFileExtensions = preferences.GetPreference<ApplicationPreferences>().AdditionalFileExtensions;
				}

				return new ImmutableList<string>(additionalFileExtensions);
			}

			/// <summary>
			/// Turns on the URI whitelist check performed by IsAllowedInSecuritySensitiveContext.
			/// </summary>
			private static bool GetUseWhitelistForSecuritySensitiveUris(PreferenceManager preferences, bool serverless)
			{
				var whitelistForSecuritySensitiveUris = false;
				if (serverless)
				{
					whitelistForSecuritySensitiveUris = Properties.Settings.Default.Desktop_Preference_UseWhitelistForSecuritySensitiveUris;
				}
				else if (preferences != null)
				{
					whitelistForSecuritySensitiveUris = preferences.GetPreference<ApplicationPreferences>().UseWhitelistForSecuritySensitiveUris;
				}
				return whitelistForSecuritySensitiveUris;
			}

			private static ImmutableList<string> GetWhitelistForSecuritySensitiveUris(PreferenceManager preferences, bool serverless)
			{
				string[] whitelistForSecuritySensitiveUris = new string[0];
				if (serverless)
				{
					string whitelistString = Properties.Settings.Default.Desktop_Preference_WhitelistForSecuritySensitiveUris;
					if (!string.IsNullOrEmpty(whitelistString))
					{
						whitelistForSecuritySensitiveUris = whitelistString.Split(',').Select(s => s.Trim()).ToArray();
					}
				}
				else if (preferences != null)
				{
					// A null preference list falls back to the empty array, so the normalization
					// below never sees null.
					whitelistForSecuritySensitiveUris = preferences.GetPreference<ApplicationPreferences>().WhitelistForSecuritySensitiveUris ?? whitelistForSecuritySensitiveUris;
				}

				whitelistForSecuritySensitiveUris = whitelistForSecuritySensitiveUris
					.Select(v => !v.EndsWithOrdinal("/") && !v.ContainsOrdinal("?") ? v + "/" : v)
					.ToArray();

				return new ImmutableList<string>(whitelistForSecuritySensitiveUris);
			}

			/// <summary>
			/// Reads the desktop setting or the preference field as named, with false when
			/// preferences are null with a server.
			/// </summary>
			private static bool GetUseAdditionalSystemTypesAllowedToBePersisted(PreferenceManager preferences, bool serverless)
			{
				var useAdditionalSystemTypesAllowedToBePersisted = false;
				if (serverless)
				{
					useAdditionalSystemTypesAllowedToBePersisted = Properties.Settings.Default.Desktop_Preference_UseAdditionalSystemTypesAllowedToBePersisted;
				}
				else if (preferences != null)
				{
					useAdditionalSystemTypesAllowedToBePersisted = preferences.GetPreference<ApplicationPreferences>().UseAdditionalSystemTypesNotAllowedToBePersisted;
				}
				return useAdditionalSystemTypesAllowedToBePersisted;
			}

			/// <summary>
			/// Same comma-split-and-trim handling as the other desktop lists.
			/// </summary>
			private static ImmutableList<string> GetAdditionalSystemTypesAllowedToBePersisted(PreferenceManager preferences, bool serverless)
			{
				string[] additionalSystemTypesAllowedToBePersisted = new string[0];
				if (serverless)
				{
					string additionalSystemTypesAllowedToBePersistedString = Properties.Settings.Default.Desktop_Preference_AdditionalSystemTypesAllowedToBePersisted;
					if (!string.IsNullOrEmpty(additionalSystemTypesAllowedToBePersistedString))
					{
						additionalSystemTypesAllowedToBePersisted = additionalSystemTypesAllowedToBePersistedString.Split(',').Select(s => s.Trim()).ToArray();
					}
				}
				else if (preferences != null)
				{
					additionalSystemTypesAllowedToBePersisted = preferences.GetPreference<ApplicationPreferences>().AdditionalSystemTypesNotAllowedToBePersisted;
				}
				
				return new ImmutableList<string>(additionalSystemTypesAllowedToBePersisted);
			}

			public bool AllowAdditionalUriSchemes
			{
				get { return this.allowAdditionalUriSchemes; }
			}

			public IList<string> AdditionalUriSchemes
			{
				get { return this.additionalUriSchemes; }
			}

			public bool AllowAdditionalFileExtensions
			{
				get { return this.allowAdditionalFileExtensions; }
			}

			public IList<string> AdditionalFileExtensions
			{
				get { return this.additionalFileExtensions; }
			}

			public bool UseAdditionalSystemTypesNotAllowedToBePersisted
			{
				get { return this.useAdditionalSystemTypesNotAllowedToBePersisted; }
			}

			public IList<string> AdditionalSystemTypesNotAllowedToBePersisted
			{
				get { return this.additionalSystemTypesNotAllowedToBePersisted; }
			}

			public bool UseWhitelistForSecuritySensitiveUris
			{
				get { return this.useWhitelistForSecuritySensitiveUris; }
			}

			public IEnumerable<string> WhitelistForSecuritySensitiveUris
			{
				get { return this.whitelistForSecuritySensitiveUris; }
			}

			public string PageFooterForExports
			{
				get { return this.pageFooterForExports; }
			}

			public bool IsAllowedInSecuritySensitiveContext(Uri uri)
			{
				if (!this.useWhitelistForSecuritySensitiveUris)
				{
					// No white-list specified. Nothing to restrict.
					return true;
				}
				foreach (string str in WhitelistForSecuritySensitiveUris)
				{
					// Look for a scheme and a host name: http://www.example.com.
					// Then find a path if it exists: http://www.example.com/path.
					// Thereafter, make a comparison with the URI.
					int schemeIndex = str.IndexOf("://", StringComparison.Ordinal);
					// The search starts after "://", so the slashes of the scheme are not mistaken
					// for the path start.
					int pathIndex = str.IndexOf("/", schemeIndex + 3, StringComparison.Ordinal);
					if (pathIndex >= schemeIndex && schemeIndex != -1 && pathIndex != -1)
					{
						string safeString = str;

						// If hostname starts with *.
						if (str.IndexOf("*.", schemeIndex, StringComparison.Ordinal) == schemeIndex + 3)
						{
							// Create absolute URL:
							Uri subdomain;
							// An entry whose wildcard-free form is not a valid absolute URI is
							// skipped.
							if (!Uri.TryCreate(str.Replace("*.", string.Empty), UriKind.Absolute, out subdomain))
							{
								continue;
							}
							string hostname = subdomain.Host;

							// Test if URL should be considered safe:
							if (uri.Host.EndsWith("." + hostname, StringComparison.OrdinalIgnoreCase))
							{
								// Create safe URL from matching subdomain:
								var strAbsolute = subdomain.AbsoluteUri;
								// The host is located case-insensitively in the normalized URI and
								// replaced by the request's host, so the path and scheme of the
								// entry are kept.
								int matchIndex = strAbsolute.IndexOf(hostname, StringComparison.OrdinalIgnoreCase);
								string prefix = strAbsolute.Substring(0, matchIndex);
								string postfix = strAbsolute.Substring(matchIndex + hostname.Length);
								safeString = prefix + uri.Host + postfix;
							}
						}

						Uri safeUri;
						// IsBaseOf requires the URI to lie under the entry's path, so "/p/" admits
						// "/p/x" but not "/q".
						if (Uri.TryCreate(safeString, UriKind.Absolute, out safeUri) && safeUri.IsBaseOf(uri))
						{
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Each whitelist entry becomes its own single-entry pattern, so a match reports the
			/// exact entry that allowed it.
			/// </summary>
			IEnumerable<WhitelistedUriPattern> IImmutablePreferences.WhitelistForSecuritySensitiveUris
			{
				// Each white-list entry is a pattern of its own.
				get { return this.whitelistForSecuritySensitiveUris.Select(entry => new WhitelistedUriPattern(new[] { entry })).ToList(); }
			}

			/// <summary>
			/// SHA-256 over the UTF-8 entries joined with newlines, written as uppercase hex
			/// without dashes. Reordering or changing any entry changes the hash.
			/// </summary>
			string IImmutablePreferences.WhiteListForSecuritySensitiveUrisHash
			{
				get
				{
					using (var sha = System.Security.Cryptography.SHA256.Create())
					{
						byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(string.Join("\n", this.whitelistForSecuritySensitiveUris)));
						return BitConverter.ToString(hash).Replace("-", string.Empty);
					}
				}
			}

			/// <summary>
			/// Collects every matching pattern, not just the first. With the whitelist off the
			/// result is true with an empty match list.
			/// </summary>
			bool IImmutablePreferences.IsAllowedInSecuritySensitiveContext(Uri uri, out IEnumerable<WhitelistUriMatch> matches)
			{
				var found = new List<WhitelistUriMatch>();
				matches = found;
				if (!this.useWhitelistForSecuritySensitiveUris)
				{
					// No white-list specified. Nothing to restrict.
					return true;
				}

				foreach (WhitelistedUriPattern pattern in ((IImmutablePreferences)this).WhitelistForSecuritySensitiveUris)
				{
					if (pattern.IsAllowed(uri, out WhitelistUriMatch match))
					{
						found.Add(match);
					}
				}

				return found.Count > 0;
			}

			/// <summary>
			/// Set once in the constructor and true only when the data function preference asks to
			/// ignore the trust check.
			/// </summary>
			public bool IgnoreDataFunctionTrustCheck { get; }
		}

		/// <summary>
		/// Reads the data access plan from the analysis archive on load and writes the current plan
		/// on save; the other contributor callbacks do nothing.
		/// </summary>
		private class DataAccessFileContributor : IDxpFileContributor
		{
			private readonly AnalysisApplication analysisApplication;
			private readonly DataAccessManager dataAccessManager;

			public DataAccessFileContributor(AnalysisApplication analysisApplication, DataAccessManager dataAccessManager)
			{
				this.analysisApplication = analysisApplication;
				this.dataAccessManager = dataAccessManager;
			}

			public void OnBeforeSave()
			{
			}

			public void OnDocumentSaveLocationDetermined(DocumentLocation documentLocation, IDocumentSaveSettings saveSettings)
			{
			}

			public void OnReadFromDxp(ZipReader zipReader, DocumentNode document, LibraryEntryRedirector libraryEntryRedirector)
			{
				var dataAccessClient = document.Context.GetService<DataAccessClient>();
				// The plan is read with the redirector, so library references inside it can be
				// redirected during load.
				var dataAccessPlan = this.dataAccessManager.ReadDataAccessPlan(zipReader, libraryEntryRedirector, dataAccessClient);
				((Document)document).Data.ManagedDataAccessPlan.UpdateAfterLoad(dataAccessPlan);
			}

			public void OnWriteToDxp(DocumentLocationType documentLocationType, ZipWriter zipWriter)
			{
				// Reads the document through the field, so a document must be open when the
				// archive is written.
				DataArchiveReaderWriter.Write(this.analysisApplication.documentManager.Document.Data.ManagedDataAccessPlan.CreateDataAccessPlan(), zipWriter);
			}
		}

		/// <summary>
		/// Adds a PNG preview, when one exists, and the document description as text to every saved
		/// archive. Reading needs no work.
		/// </summary>
		private class PreviewFileContributor : IDxpFileContributor
		{
			private const string DescriptionPropertyName = "Description";
			private readonly AnalysisApplication application;
			private readonly LibraryPreviews libraryPreview;

			public PreviewFileContributor(AnalysisApplication analysisApplication, LibraryPreviews libraryPreview)
			{
				this.application = analysisApplication;
				this.libraryPreview = libraryPreview;
			}

			#region IDxpFileContributor Members


			public void OnWriteToDxp(DocumentLocationType documentLocationType, ZipWriter zipWriter)
			{
				// Runs as a progress subtask, so the preview step shows its own title in the
				// progress display.
				ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_SerializePreview, () =>
				{
					using (Timing.BeginBlock("PreviewFileContributor.OnWriteToDxp"))
					{
						//The OnWriteToDxp method occasionally caused crashes, so the document property is cached in a local
						//variable as a workaround to try to prevent the crashes.
						var document = application.Document;
						using (SfImage previewImage = libraryPreview.GetPreviewImage())
						{
							if (previewImage != null)
							{
								// The image is encoded as PNG in memory and copied into the
								// "Preview.png" archive entry.
								using (var stream = previewImage.ToMemoryStream(SfImageFormat.Png))
								using (var entryStream = zipWriter.Stream4Entry("Preview.png"))
								{
									stream.CopyTo(entryStream);
								}
							}

							DataProperty prop = document.Data.Properties.GetProperty(DataPropertyClass.Document, DescriptionPropertyName);
							// The description is written only when that property holds strings.
							if (prop.ValueType == typeof(string))
							{
								using (var stream = zipWriter.Stream4Entry("Preview.txt"))
								using (var writer = new StreamWriter(stream))
								{
									writer.Write(prop.Value.ToString());
								}
							}
						}
					}
				});
			}

			public void OnReadFromDxp(ZipReader zipReader, DocumentNode doc, LibraryEntryRedirector libraryEntryRedirector)
			{
			}

			public void OnBeforeSave()
			{
			}

			public void OnDocumentSaveLocationDetermined(DocumentLocation documentLocation, IDocumentSaveSettings saveSettings)
			{
			}

			#endregion
		}
		#endregion non-public methods (but protected can be used for non-API functionality)

		#region ImportAndSavePartiallyOpenedDocument

		/// <summary>
		/// Warns when the file metadata names a compatibility version this build does not know.
		/// Documents without file metadata, such as new empty ones, skip the check.
		/// </summary>
		private void HandleCompatiblityIssues(NotificationService notificationService)
		{
			var fileMeta = this.documentManager.DxpFileMetadata;
			if (fileMeta == null)
			{
				return;
			}

			string versionString;
			if (fileMeta.ContainsUnknownCompatibilityVersion(out versionString))
			{
				string description = Localization.FormatInvariant(
					Resources.CompatibilityInformationFutureVersionWarning,
					versionString);
				notificationService.AddWarningNotification(
					Resources.CompatibilityInformationTitle, description, null);
			}
		}

		/// <summary>
		/// Embedded parameter values are assigned first and argument values second, so both blocks
		/// write into the same collection. Runtime parameters come from the settings, or an empty
		/// collection when none were given.
		/// </summary>
		private static ParameterManager CreateParameterManager(ConfigurationBlock embeddedConfigurationBlock,
																				 DocumentOpenSettings documentOpenSettings,
																				 PromptService promptService,
																				 LicenseManager licenseManager,
																				 out ConfigurationParameterCollection configurationParameters,
																				 out ConfigurationParameterCollection runtimeParameters)
		{
			configurationParameters = new ConfigurationParameterCollection();

			if (embeddedConfigurationBlock != null)
			{
				embeddedConfigurationBlock.AssignParameterValues(configurationParameters);
			}

			if (documentOpenSettings.ConfigurationBlock != null)
			{
				documentOpenSettings.ConfigurationBlock.AssignParameterValues(configurationParameters);
			}

			runtimeParameters = documentOpenSettings.RuntimeParameters ?? new ConfigurationParameterCollection();

			return new ConfigurationParameterManager(configurationParameters, runtimeParameters, promptService, licenseManager);
		}

		/// <summary>
		/// Rebuilds a document from a crash dump. It closes the current document, restores views,
		/// the undo history and data from the dump, optionally undoes, announces the change and
		/// starts undo/redo. On failure the half-restored document is closed.
		/// </summary>
		internal void OpenCrashDump(CrashDump crashDump, OpenCrashDumpUndoOptions openCrashDumpUndoOptions, ZipReader zReader)
		{
			this.ValidateCurrentThreadMayAccessApplication();
			bool success = false;
			try
			{
				if (DocumentManager != null)
				{
					this.CloseDocument();
				}

				var configurationParameters = new ConfigurationParameterCollection();
				var runtimeParameters = new ConfigurationParameterCollection();

				var parameterManager = new ConfigurationParameterManager(
					configurationParameters,
					runtimeParameters,
					this.GetService<PromptService>(),
					this.GetService<LicenseManager>());

				// Create the document manager
				// when opening crash dump: use an origin that is neither library nor file to avoid save errors after recovery.
				string documentName = string.Empty;
				var documentOrigin = new DocumentLocation(DocumentLocationType.Url, documentName);
				var processingAction = true;
				// The view manager is rebuilt from the persisted views in the dump and replaces
				// the current one; errors while restoring it are thrown.
				this.documentViewManager = new DocumentViewManager(processingAction, DocumentViewManager.ErrorReportType.Throw, analysisViews, crashDump.PersistedAnalysisViews, crashDump.PersistedDocumentViewManager);
				var document = crashDump.Document;

				// The persisted undo history and the archive reader are passed in so that undo
				// steps can be replayed later.
				documentManager = DocumentManager<Document>.CreateForCrashDump(document, this, documentOrigin, parameterManager, true, crashDump.PersistedUndoRedoManager, zReader, documentViewManager);
				documentManager.SaveSettings = crashDump.PersistentDataContainer.SaveSettings;
				documentManager.LoadReport = new DataLoadReport();

				DataPool dataPool = this.GetService<DataPool>();
				PersistenceManager persistenceManager = this.GetService<PersistenceManager>();

				// The dump's data is loaded into the pool, and the returned key becomes the
				// embedded data section key.
				var hackedDataSectionKey =
					 this.Document.Data.LoadCrashDumpData(crashDump.PersistentDataContainer, dataPool, persistenceManager, null);

				documentManager.SetDataSectionKeys(hackedDataSectionKey, dataPool.CreateLinkedSectionKey());

				((IDocumentNode)document).EnqueuedToBeAttachedFromUndo();

				// The document is attached the way undo reattaches nodes, with an empty set of
				// properties.
				DocumentNode.AttachFromUndo(new List<Node>() { document }, new Set<IMutableProperty>());

				// OneStepUndo undoes one command if possible, UndoToBeginning undoes everything,
				// and any other option keeps the state as it was at the crash.
				if (openCrashDumpUndoOptions == OpenCrashDumpUndoOptions.OneStepUndo)
				{
					if (DocumentManager.CommandHistory.CanUndo())
					{
						DocumentManager.CommandHistory.UndoCommand();
					}
				}
				else if (openCrashDumpUndoOptions == OpenCrashDumpUndoOptions.UndoToBeginning)
				{
					DocumentManager.CommandHistory.UndoAll();
				}

				this.OnDocumentChanged();

				using (Timing.BeginBlock("OpenPartiallyOpenedDocument.StartUndoRedoManager"))
				{
					// Undo/redo always starts here, independent of any open settings.
					documentManager.StartUndoRedoManager();
				}

				success = true;
			}
			finally
			{
				if (!success && DocumentManager != null)
				{
					this.CloseDocument();
					documentManager = null;
				}
			}
		}

		/// <summary>
		/// Opens a given <code>PartiallyOpenedDocument</code> in the context given by the <paramref name="masterDocumentManager"/>.
		/// with settings from {documentOpenSettings}.
		/// </summary>
		[Protected]
		internal IEnumerable<PromptRequest> OpenSharedPartiallyOpenedDocument(
			DocumentManager<Document> masterDocumentManager,
			PartiallyOpenedDocument sessionPartiallyOpenedDocument,
			DocumentOpenSettings documentOpenSettings)
		{
			// Opens a per-session view of a document shared by masterDocumentManager. Its manager
			// and readable data keys come from the master, and only user-specific data is loaded.
			// The flow follows OpenPartiallyOpenedDocument, but a cancelled close does not stop
			// it, and it ends with a SetPage audit entry.
			Log.Debug("Opening shared partially opened document.");

			this.ValidateCurrentThreadMayAccessApplication();

			this.ApplyApplicationSpecificDocumentOpenSettings(documentOpenSettings);
			// Ended in the finally block, so the timing entry covers failures too.
			string openSharedPartiallyOpenedDocument = Timing.BeginBlockOld("OpenSharedPartiallyOpenedDocument");

			Document document = sessionPartiallyOpenedDocument.Document;

			ConfigurationBlock embeddedConfigurationBlock = null;
			if (sessionPartiallyOpenedDocument.ConfigurationBlockText != null)
			{
				// Parsed before the current document is closed, so malformed XML leaves the
				// previous document open.
				try
				{
					Log.Debug("Parsing configuration block.");
					embeddedConfigurationBlock = new ConfigurationBlock(sessionPartiallyOpenedDocument.ConfigurationBlockText);
				}
				catch (ArgumentException e)
				{
					// May be thrown when XML is malformed.
					throw new DxpFileFormatException(DxpFileFormatException.FailureType.FileCorrupt, e);
				}
			}

			bool success = false;
			try
			{
				// The result of CloseDocument is not checked, so the open continues even if a
				// handler cancelled the close.
				if (DocumentManager != null)
				{
					Log.Debug("Closing currently opened document.");
					this.CloseDocument();
				}

				ParameterManager parameterManager;
				using (Timing.BeginBlock("OpenSharedPartiallyOpenedDocument.Create the ParameterManager"))
				{
					PromptService promptService = this.GetService<PromptService>();
					LicenseManager licenseManager = this.GetService<LicenseManager>();

					TraceLogger.Trace(Log, "Creating parameter manager.");
					// Create the parameter manager.
					ConfigurationParameterCollection configurationParameters;
					ConfigurationParameterCollection runtimeParameters;
					parameterManager = CreateParameterManager(embeddedConfigurationBlock, documentOpenSettings,
																				 promptService, licenseManager, out configurationParameters,
																				 out runtimeParameters);
				}

				// Create the document manager
				TraceLogger.Trace(Log, "Creating document manager.");
				using (Timing.BeginBlock("Create document manager"))
				{
					DocumentLocation documentOrigin = sessionPartiallyOpenedDocument.DocumentOrigin;

					// The session manager is derived from the master's, so the shared document
					// structure is not rebuilt.
					this.documentManager = masterDocumentManager.CreateSessionDocumentManagerForSharedDocument(this,
						parameterManager,
						documentOrigin,
						this.documentViewManager);
					documentManager.LoadReport = new DataLoadReport();
				}
				DataPool dataPool = this.GetService<DataPool>();

				// Readable data keys are cloned from the master so that data is shared, while this
				// session gets its own linked section key.
				IEnumerable<IDisposableValue<string>> clonedKeys = masterDocumentManager.CloneReadableDataSectionKeys();
				DisposableDataPoolSectionKey linkedSectionKeyClone = dataPool.CreateLinkedSectionKey();
				this.documentManager.SetDataSectionKeys(clonedKeys, linkedSectionKeyClone);

				TraceLogger.Trace(Log, "Starting aggregated transaction.");
				using (AggregatedTransactionHandle loadTransaction = document.Transactions.BeginAggregatedTransaction())
				{
					TraceLogger.Trace(Log, "Initializing data function mananger.");
					this.InitializeDataFunctionManager(document.Data);

					TraceLogger.Trace(Log, "Starting initial transaction.");
					using (TransactionHandle initialTransaction = document.BeginTransaction())
					{
						// Data save settings from the partially opened document are applied inside
						// the transaction, before the configurators.
						sessionPartiallyOpenedDocument.SetDataSaveSettings(this.documentManager);
						var issues = new ConfigurationIssueCollection();

						if (embeddedConfigurationBlock != null)
						{
							Log.Debug("Applying embedded configuration block configurators.");
							embeddedConfigurationBlock.ApplyConfigurators(document, issues, ConfiguratorFilter.AllExceptBookmark);
						}
						if (documentOpenSettings.ConfigurationBlock != null)
						{
							Log.Debug("Applying argument configuration block configurators.");
							documentOpenSettings.ConfigurationBlock.ApplyConfigurators(document, issues, ConfiguratorFilter.AllExceptBookmark);
							// Parameters in the argument block are applied to the document
							// explicitly here, after its configurators.
							if (documentOpenSettings.ConfigurationBlock.ContainsParameters)
							{
								documentOpenSettings.ConfigurationBlock.ApplyParameters(document, issues);
							}
						}

						TraceLogger.Trace(Log, "Loading user specific data.");
						var caches = new CachedDataInConnectionsVisitor(false);
						foreach (var table in document.Data.Tables)
						{
							table.Producer.Accept(caches);
						}
						// Loads only user-specific data; the shared data is already present
						// through the cloned keys.
						var loadSettings = new DataLoadSettings(true, false, this, true, caches.Result);

						foreach (PromptRequest request in document.Data.LoadUserSpecificData(loadSettings))
						{
							yield return request;
						}

						TraceLogger.Trace(Log, "Updating locale.");
						// Called after the parameters and configurators have set the default
						// document culture.
						document.UpdateLocale(); // The default document culture has been set. Update the formatting of data functions and descriptions.

						if (issues.Count > 0)
						{
							Log.Debug("Adding configuration issues to load report.");
							document.Data.LoadReport.AddSection(Resources.ConfigurationBlockIssues);
							foreach (string issue in issues)
							{
								document.Data.LoadReport.AddWarning(issue);
							}
						}

						// On-demand validation runs for each user only when the scheduled-updates
						// setting asks for it.
						if (Properties.Settings.Default.ScheduledUpdates_ValidateOnDemandForEachUser)
						{
							Log.Debug("Validating on-demand settings.");
							foreach (PromptRequest request in this.ValidateOnDemandSettings(document, loadSettings))
							{
								yield return request;
							}
						}

						initialTransaction.FlagForCommit();
						TraceLogger.Trace(Log, "Finishing initial transaction.");
					}

					// Credential prompts come after the inner transaction ends but before the
					// aggregated transaction commits.
					foreach (PromptRequest request in PromptForVirtualColumns(document))
					{
						yield return request;
					}

					TraceLogger.Trace(Log, "Updating mods and syncing trust.");
					document.UpdateAndSyncTrust();

					TraceLogger.Trace(Log, "Commiting load transaction.");
					loadTransaction.Commit();
				}

				// State is initialized only when no bookmark configurator will set it later, as in
				// the non-shared open.
				if (!HasBookmarkConfigurator(embeddedConfigurationBlock) && !HasBookmarkConfigurator(documentOpenSettings.ConfigurationBlock))
				{
					TraceLogger.Trace(Log, "Handling state.");
					this.HandleState(document);
				}

				document.NotifyAboutUntrustedContent();

				TraceLogger.Trace(Log, "OnDocumentChanged");
				this.OnDocumentChanged();
				NotificationService notificationService = document.Context.GetService<NotificationService>();

				this.HandleCompatiblityIssues(notificationService);

				if (documentOpenSettings.HasBookmarkId)
				{
					try
					{
						Log.Debug("Applying bookmark.");
						this.bookmarkManager.ApplyInitialBookmark(documentOpenSettings.BookmarkId);
					}
					catch (ArgumentException)
					{
						notificationService.AddErrorNotification(Resources.BookmarkReferencedFromUrlNotFound, null, null);
					}
				}

				if (embeddedConfigurationBlock != null)
				{
					Log.Debug("Applying embedded bookmark configurators.");
					embeddedConfigurationBlock.ApplyConfigurators(document, ConfiguratorFilter.Bookmark);
				}

				if (documentOpenSettings.ConfigurationBlock != null)
				{
					Log.Debug("Applying argument bookmark configurators.");
					documentOpenSettings.ConfigurationBlock.ApplyConfigurators(document, ConfiguratorFilter.Bookmark);
				}

				if (documentOpenSettings.EnableUndoRedo)
				{
					using (Timing.BeginBlock("StartUndoRedoManager"))
					{
						TraceLogger.Trace(Log, "Starting undo/redo.");
						documentManager.StartUndoRedoManager();
					}
				}

				// The audit entry uses the active page title, or an empty string when there is no
				// page manager or active page.
				PageManager pageManager = DocumentManager.Document.PageManager;
				string pageTitle = pageManager == null || pageManager.ActivePage == null ? string.Empty : pageManager.ActivePage.Title;
				this.ActionAndAuditLogWithWpIds(AnalysisAction.SetPage, true, pageTitle);

				success = true;
			}
			finally
			{
				// Runs after an exception or when enumeration is abandoned, closing the
				// half-opened session document.
				if (!success)
				{
					if (DocumentManager != null)
					{
						this.CloseDocument();
						documentManager = null;
					}
				}
				Timing.EndBlock(openSharedPartiallyOpenedDocument);
				Log.Debug("Finished opening shared partially opened document.");
			}
		}
		#endregion ImportAndSavePartiallyOpenedDocument

        #region non-public methods

		private void HandleState(Document document)
		{
			// The state is initialized only when a document exists; ReapplyStateCore runs in
			// either case.
			if (document != null)
			{
				DocumentState.InitializeDocument(document);
			}
			ReapplyStateCore();
		}

		/// <summary>
		/// Called after the state of a newly opened document has been initialized.
		/// </summary>
		protected virtual void ReapplyStateCore()
		{
		}

        /// <summary>
        /// Validates the on-demand settings of the document; yields the prompts that are needed.
        /// </summary>
        internal virtual IEnumerable<PromptRequest> ValidateOnDemandSettings(Document document, DataLoadSettings loadSettings)
		{
			// The base class adds no prompts; overrides yield requests that the open methods pass
			// on.
			yield break;
		}

		/// <summary>
		/// No check is made when no ApplicationThread service resolves, so the check is skipped on
		/// an instance without one.
		/// </summary>
		internal void ValidateCurrentThreadMayAccessApplication()
		{
			ApplicationThread thread = this.GetService<ApplicationThread>();
			if (thread != null)
			{
				thread.ValidateOnApplicationThread();
			}
		}


		internal void EnterAuthorMode()
		{
			// Does nothing when no insight service exists, which is always the case in the base
			// class.
			insightService?.Start();
		}
		#endregion


		#region IServiceProvider Members

		/// <summary>
		/// Gets the <typeparamref name="T"/> service from the analytics engine.
		/// </summary>
		/// <typeparam name="T">Type of object requested.</typeparam>
		/// <returns>Service of request type or <see langword="null"/>.</returns>
		[ApiVersion("2.0")]
		public T GetService<T>() where T : class
		{
			// Goes through the framework's extension helper, which in turn reaches
			// GetService(Type) below.
			return Elteno.Dxp.Framework.Services.Extensions.GetService<T>(this);
		}

		/// <summary>
		/// Gets a service from the analytics engine. 
		/// </summary>
		/// <param name="serviceType">The requested type of service corresponding to the object.</param>
		/// <returns>The service, or <see langword="null"/> if it is not available.</returns>
		[ApiVersion("2.0")]
		public virtual object GetService(Type serviceType)
		{
			// Order matters. Types owned by this instance are answered first. Document-backed
			// types are answered only while a document exists; otherwise most fall through, while
			// DataPropertyRegistry returns null. Then the current or default view's registry
			// answers, and its result is final even when null. The application registry is reached
			// only when no view registry exists.
			if (serviceType == typeof(AnalysisApplication))
			{
				return this;
			}
			if (serviceType == typeof(IAnalysisApplication))
			{
				return this;
			}
			if (serviceType == typeof(BookmarkManager))
			{
				return this.bookmarkManager;
			}
			if (serviceType == typeof(DxpFileContributorRegistry))
			{
				return this.fileContributors;
			}
			if (serviceType == typeof(ImportContext))
			{
				return this.ImportContext;
			}
			// With no document this falls through to the view and application registries instead
			// of returning null.
			if (serviceType == typeof(PageManager) && this.Document != null && this.Document.PageManager != null)
			{
				return this.Document.PageManager;
			}
			if (serviceType == typeof(DataManager) && this.Document != null && this.Document.Data != null)
			{
				return this.Document.Data;
			}
			if (serviceType == typeof(ServiceRegistry))
			{
				return analysisServices;
			}
			if (serviceType == typeof(IDocumentManager))
			{
				return this.documentManager;
			}
			if (serviceType == typeof(DataSaveSettings) && this.documentManager != null)
			{
				return this.documentManager.SaveSettings;
			}
			if (serviceType == typeof(Toolbox))
			{
				return this.Toolbox;
			}
			if (serviceType == typeof(ParameterManager) && this.documentManager != null)
			{
				return this.documentManager.ParameterManager;
			}
			if (serviceType == typeof(DataFunctionManager))
			{
				return this.dataFunctionManager;
			}
			if (serviceType == typeof(IImmutablePreferences))
			{
				return immutablePreferences;
			}
			if (serviceType == typeof(IDataFunctionProvider))
			{
				return this;
			}
			if (serviceType == typeof (IDataPropertyRegistry))
			{
				// With no document, IDataPropertyRegistry falls back to the registered property
				// register, unlike DataPropertyRegistry below.
				if (Document != null && Document.Data != null)
				{
					return Document.Data.Properties;
				}
				return GetService<RegisteredDataPropertyRegister>();
			}
			if (serviceType == typeof (DataPropertyRegistry))
			{
				if (this.Document != null && this.Document.Data != null)
				{
					return this.Document.Data.Properties;
				}
				return null;
			}
			if (serviceType == typeof (RecommendationsCache))
			{
				return recommendationsCache;
			}

			if (serviceType == typeof(InsightService))
			{
				return insightService;
			}
			if (serviceType == typeof(DocumentViewManager))
			{
				return this.documentViewManager;
			}
			if (serviceType == typeof(IPerformanceLogger))
			{
				return performanceLogger;
			}
			// The view current for this application's thread is used. When there is none and the
			// caller is on the application thread, the default view is used instead.
			DocumentView view = DocumentView.GetUnsafeCurrent(applicationThread);
			if (view == null && ApplicationThread.ApplicationThreadOfCurrentThread == this.applicationThread)
			{
				view = this.documentViewManager.DefaultDocumentView;
			}

			if (view != null)
			{
				AnalysisViewServiceRegistry viewServices = view.AnalysisView.ServiceRegistry;
				if (viewServices != null)
				{
					return viewServices.GetService(serviceType);
				}
			}

			if (this.analysisServices != null)
			{
				return this.analysisServices.GetService(serviceType);
			}

			return null;
		}

		#endregion IServiceProvider Members

		/// <summary>
		/// Saves the current document to the library.
		/// </summary>
		/// <param name="folder">The folder where to save the document in the library.</param>
		/// <param name="title">The title under which the document is to be saved in the library.
		/// If validation fails for this parameter (zero-length, only spaces and/or contains forbidden characters), 
		/// an exception is thrown.</param>
		/// <param name="metadataSettings">Specifies the meta data to be saved when the document is saved. 
		/// The required SBDF library item dependencies are also saved when saving data.</param>
		/// <param name="settings">The settings for the document saving.</param>
		/// <returns>Library entry the saved document.</returns>
		/// <remarks>
		/// <para>All required library item dependencies are saved when saving data.</para>
		/// <para>Threading: This method must be invoked on the same 
		/// thread as the Application instance was created on.</para>
		/// </remarks>
		[ApiVersion("3.0.0")]
		public LibraryItem SaveAs(LibraryItem folder, string title, LibraryItemMetadataSettings metadataSettings, DocumentSaveSettings settings)
		{
			// The folder entry is fetched before the online check and must be a folder. The
			// trimmed title decides whether an existing analysis entry is overwritten or a new
			// unsaved one is created, and the save goes through the instance SaveAs.
			Robustness.ValidateArgumentNotNull("folder", folder);
			Robustness.ValidateArgumentNotNullOrEmptyString("title", title);
			Robustness.ValidateArgumentNotNull("metadataSettings", metadataSettings);
			Robustness.ValidateArgumentNotNull("settings", settings);
			ValidateCurrentThreadMayAccessApplication();

			var libraryManager = GetService<InternalLibraryManager>();
			// Dependencies are requested for the folder, and the folder's Path is combined with
			// the title below.
			var libraryFolder = libraryManager.GetEntry(folder.Id, LibraryEntry.Fields.Dependencies);

			libraryManager.ValidateOnline();

			title = LibraryEntry.ValidateAndTrimEntryTitle(title);

			if (!libraryFolder.IsFolder)
			{
				throw new LibraryException(LibraryExceptionFaultCode.EntryWrongType, Localization.FormatInvariant("The specified folder is not folder."));
			}

			string path = LibraryEntry.CombinePath(libraryFolder.Path, title);
			Guid id = libraryManager.PathToId(path, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp));
			LibraryEntry existentEntry;
			if (id == Guid.Empty)
			{
				existentEntry = LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp), folder.Id, title, string.Empty);
			}
			else
			{
				existentEntry = libraryManager.GetEntry(id, LibraryEntry.Fields.Content);
			}

			// SaveAs returns null when no document is open, and the new LibraryItem then wraps
			// null.
			return new LibraryItem(SaveAs(existentEntry, metadataSettings, settings));
		}

		/// <summary>
		/// Saves a copy of the document in a given folder with a given title.
		/// </summary>
		/// <param name="folder">The folder where to save a copy of the document in the library.</param>
		/// <param name="title">The title of the copy to be saved. If validation fails for this parameter (zero-length, only spaces and/or 
		/// contains forbidden characters), an exception is thrown.</param>
		/// <param name="metadataSpecification">Specifies the meta data to be saved when the copy is saved. The required SBDF library item 
		/// dependencies are also saved when saving data.</param>
		/// <param name="settings">The settings for the document saving.</param>
		/// <returns>Library entry representing the saved document.</returns>
		/// <remarks>
		/// <para>All required library item dependencies are saved when saving data.</para>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// </remarks>
		[ApiVersion("3.0.0")]
		public LibraryItem SaveCopy(LibraryItem folder, string title, LibraryItemMetadataSettings metadataSpecification, DocumentSaveSettings settings)
		{
			// The mode is forced to SaveCopy, so the save leaves the document's title, location
			// and dirty flag unchanged.
			Robustness.ValidateArgumentNotNull("folder", folder);
			Robustness.ValidateArgumentNotNullOrEmptyString("title", title);
			Robustness.ValidateArgumentNotNull("settings", settings);

			ValidateCurrentThreadMayAccessApplication();
			settings.SaveMode = SaveMode.SaveCopy;
			return this.SaveAs(folder, title, metadataSpecification, settings);
		}

		/// <summary>
		/// Saves an analysis or data file to a file path.
		/// </summary>
		/// <param name="fileName">The path of the file where the current analysis or data file is saved. If validation fails for this 
		/// parameter (zero-length), an exception is thrown.</param>
		/// <param name="settings">The settings for the document saving.</param>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// </remarks>
		[ApiVersion("3.0.0")]
		public void SaveAs(string fileName, DocumentSaveSettings settings)
		{
			// The file name must be non-empty. SaveCore then returns silently when no document is
			// open.
			Robustness.ValidateArgumentNotNullOrEmptyString("fileName", fileName);
			Robustness.ValidateArgumentNotNull("settings", settings);
			ValidateCurrentThreadMayAccessApplication();

			settings.SaveTarget = DocumentLocationType.File;

			this.SaveCore(fileName, settings);
		}

		/// <summary>
		/// Saves a copy of an analysis or data file to a file path.
		/// </summary>
		/// <param name="fileName">The path of the file where the copy is saved. If validation fails for this 
		/// parameter (zero-length), an exception is thrown.</param>
		/// <param name="settings">The settings for the document saving.</param>
		/// <remarks>
		/// <para>Threading: This method must be invoked on the same thread as the Application instance was created on.</para>
		/// </remarks>
		[ApiVersion("3.0.0")]
		public void SaveCopy(string fileName, DocumentSaveSettings settings)
		{
			// Copy mode and file target are set on the caller's settings object, which keeps those
			// changes afterwards.
			Robustness.ValidateArgumentNotNullOrEmptyString("fileName", fileName);
			Robustness.ValidateArgumentNotNull("settings", settings);

			ValidateCurrentThreadMayAccessApplication();
			settings.SaveMode = SaveMode.SaveCopy;
			settings.SaveTarget = DocumentLocationType.File;
			this.SaveAs(fileName, settings);
		}

		/// <summary>
		/// Opens an analysis or data file.
		/// </summary>
		/// <param name="libraryItem"><see cref="LibraryItem"/> representing the the analysis or data file to be opened. If validation fails for this 
		/// parameter, an <see cref="ArgumentException"/> is thrown. If the current user does not have READ access,
		/// an exception of type <see cref="LibraryException"/> is thrown.</param>
		/// <param name="settings">The settings for the document opening. Specially designed constructor to <see cref="DocumentOpenSettings"/> makes it 
		/// possible to use this argument without causing an extra dependency for scripts that do not use this type.</param>
		/// <remarks>
		/// <para>If the analytics engine on which the method is invoked is not connected to Server the method requirement
		/// will not be met and a <see cref="LibraryException"/> will be thrown.</para>
		/// </remarks>
		[ApiVersion("3.0.0")]
		public void Open(LibraryItem libraryItem, DocumentOpenSettings settings)
		{
			// Only analyses, information links and binary data files are accepted. The boolean
			// result of the core open is discarded, so failures surface only as exceptions.
			Robustness.ValidateArgumentNotNull("libraryItem", libraryItem);
			Robustness.ValidateArgumentNotNull("settings", settings);

			ValidateCurrentThreadMayAccessApplication();
			if (libraryItem.ItemType != LibraryItemType.Analysis && libraryItem.ItemType != LibraryItemType.InformationLink && libraryItem.ItemType != LibraryItemType.SbdfDataFile)
			{
				throw ExceptionHelper.Argument("Only analysis and information links may be opened.");
			}
			this.GetService<InternalLibraryManager>().ValidateOnline();
			this.OpenFromLibraryCore(libraryItem.Id, settings);
		}

		/// <summary>
		/// Saves the current document to its original location in the Elteno Library or on file.
		/// </summary>
		/// <remarks>The original location of this document is overwritten. 
		/// If the document has never been saved to the library or to a file, an <see cref="InvalidOperationException"/> is thrown.</remarks>
		[ApiVersion("3.0.0")]
		public void Save()
		{
			// The saved entry is discarded; SaveImpl reports it to internal callers.
			LibraryEntry savedEntry;
			this.SaveImpl(out savedEntry);
		}

		/// <summary>
		/// Saves to the current save location with Save mode. Library origins go through the static
		/// SaveAs and report the entry; file origins go through SaveAs(string) and leave savedEntry
		/// null; every other origin throws.
		/// </summary>
		internal void SaveImpl(out LibraryEntry savedEntry)
		{
			savedEntry = null;

			ValidateCurrentThreadMayAccessApplication();
			if (DocumentManager == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to save a document when no document is opened.");
			}

			// The origin type of the save location selects both the settings target and the branch
			// below.
			DocumentSaveSettings settings = new DocumentSaveSettings(SaveMode.Save, DocumentManager.DocumentSaveLocation.OriginType, this.GetService<PreferenceManager>());

			if (DocumentManager.DocumentSaveLocation.OriginType == DocumentLocationType.Library)
			{
				var libraryManager = GetService<InternalLibraryManager>();

				libraryManager.ValidateOnline();

				LibraryEntry libraryEntry = DocumentManager.DocumentSaveLocation.LibraryEntry;

				savedEntry = SaveAs(libraryEntry, this.Document, new LibraryItemMetadataSettings(), settings);
			}
			else if (DocumentManager.DocumentSaveLocation.OriginType == DocumentLocationType.File)
			{
				this.SaveAs(DocumentManager.DocumentSaveLocation.Path, settings);
			}
			else
			{
				throw ExceptionHelper.InvalidOperation("Attempt to save a document which has never been saved before.");
			}
		}

		/// <summary>
		/// Returns null instead of throwing when no document is open; the static overload does the
		/// work.
		/// </summary>
		internal LibraryEntry SaveAs(LibraryEntry entry, LibraryItemMetadataSettings metadataSettings, DocumentSaveSettings saveSettings)
		{
			this.ValidateCurrentThreadMayAccessApplication();

			if (DocumentManager == null)
			{
				return null;
			}
			return SaveAs(entry, DocumentManager.Document, metadataSettings, saveSettings);
		}

		/// <summary>
		/// Raises DocumentSaving, makes sure the entry carries content, default and dependency
		/// fields, saves to a retained temp file and uploads it while filling in metadata. Then it
		/// records the last save folder, updates the document manager's title, location and dirty
		/// flag according to the save mode, notifies contributors and raises DocumentSaved.
		/// </summary>
		internal static LibraryEntry SaveAs(LibraryEntry entry, Document document, LibraryItemMetadataSettings metadataSettings, DocumentSaveSettings saveSettings)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			Robustness.ValidateArgumentNotNull("document", document);

			// Attach metadata to save settings.
			saveSettings.SaveTarget = DocumentLocationType.Library;
			// The application is looked up through the document context and used without a null
			// check.
			var analysisApplication = document.Context.GetService<AnalysisApplication>();

			using (analysisApplication.LibraryPreview.StartPreviewGeneration())
			{
				analysisApplication.OnDocumentSaving(saveSettings);

				if (entry.ItemType.Type != InternalLibraryItemType.KnownType.AnalysisDxp)
				{
					throw new ArgumentException("Invalid file type for the supplied library entry : " + entry.ItemType);
				}

				// Missing fields are added by cloning, so the caller's entry object is not
				// modified.
				if (!entry.HasField(LibraryEntry.Fields.Content) || !entry.HasField(LibraryEntry.Fields.Default) || !entry.HasField(LibraryEntry.Fields.Dependencies))
				{
					entry = entry.Clone(entry.ValidFields | LibraryEntry.Fields.Content | LibraryEntry.Fields.Default | LibraryEntry.Fields.Dependencies);
				}

				string blevel = Timing.BeginBlockOld("SaveLibrary");
				Stopwatch logTimer = null;
				// The stopwatch exists only when info timing is enabled; otherwise the logged
				// duration is zero.
				if (WebTimingLog.IsInfoEnabled)
				{
					logTimer = Stopwatch.StartNew();
				}
				// Keeps temp-file resources alive until the upload callback has copied them.
				using (var disposables = new Disposables())
				{
					string blockName = "SaveLibrary.Upload";
					try
					{
						Timing.BeginBlockOld(blockName);
						var articlePersistenceManager = document.Context.GetService<UserLevelPersistenceManager>().GlobalPersistenceManager;

						RetainedFile retainedTempFile;
						FileMetadata fm;
						using (Timing.BeginBlock("SaveLibrary.ToFile"))
						{
							// The document is fully written to a temp file before the upload
							// starts, so the stream callback only copies bytes and fills in
							// metadata.
							retainedTempFile = articlePersistenceManager.SaveToRetainedTempFile(DocumentTypes.Analysis, document, saveSettings, disposables, out fm);
						}

						// Inside the callback, entry still refers to the entry passed in, because
						// the assignment happens only after Save returns.
						entry = document.Context.GetService<InternalLibraryManager>().Save(entry, stream =>
						{
							using (Timing.BeginBlock("SaveLibrary.ToStream"))
							{
								using (var inputStream = retainedTempFile.OpenRead())
								{
									inputStream.CopyTo(stream);
								}

								// Metadata properties from the saved file are copied onto the
								// entry as string lists before dependencies and script properties
								// are added.
								fm.AnalysisMetadata.GetProperties().ForEach(kvp =>
								{
									entry.Properties.SetProperty(kvp.Key, new List<string>(kvp.Value));
								});
								entry.Description = fm.AnalysisMetadata.Description;
								entry.FormatVersion = fm.AnalysisMetadata.FormatVersion;
								analysisApplication.LibraryPreview.OnSave(entry);

								AddDependencies(entry, document);
								AddScriptProperties(entry, document);
								// Resource-size properties are removed after they were copied,
								// when preferences forbid storing them.
								PruneMemoryPropertiesAccordingToPreferences(entry, document);
								metadataSettings.Update(entry);
							}
						}, LibraryEntry.Fields.Content | LibraryEntry.Fields.Properties | LibraryEntry.Fields.Default | LibraryEntry.Fields.Dependencies, true);
					}
					finally
					{
						Timing.EndBlock(blockName);
						Timing.EndBlock(blevel);
						if (WebTimingLog.IsInfoEnabled)
						{
							long l = logTimer == null ? 0 : logTimer.ElapsedMilliseconds;
							AnalysisApplication.TimingLogWithWpIds(TimingOperations.SaveToLibrary, l, OperationStatus.Success, document);
						}
					}
				}

				// The parent folder of the saved entry becomes the remembered last save folder,
				// even for copies.
				UserSettings.LibraryUserSettings settings = document.Context.GetService<PreferenceManager>().GetPreference<UserSettings.LibraryUserSettings>();
				settings.LastSaveFolderGuid = entry.ParentId;
				settings.Save();

				var manager = document.Context.GetService<IDocumentManager>() as DocumentManager<Document>;
				// Without a typed document manager, location updates, contributor notification and
				// the saved event are all skipped.
				if (manager == null)
				{
					return entry;
				}
				var documentLocation = new DocumentLocation(entry);
				// SaveAs renames the document; Save keeps the title; SaveCopy changes neither
				// title nor location nor dirty flag.
				if (saveSettings.SaveMode == SaveMode.SaveAs)
				{
					manager.Title = entry.Title;
				}
				if (saveSettings.SaveMode != SaveMode.SaveCopy)
				{
					manager.DocumentSaveLocation = documentLocation;
					manager.SetNotDirty();
				}

				var contributors = document.Context.GetService<DxpFileContributorRegistry>();
				if (contributors != null)
				{
					contributors.OnDocumentSaveLocationDetermined(documentLocation, saveSettings);
				}
				analysisApplication.OnDocumentSaved(saveSettings);
				return entry;
			}
		}

		/// <summary>
		/// Gathers library ids from data sources, data functions, on-demand definitions, the data
		/// access plan and mods into a set, so duplicates collapse. The entry's dependencies are
		/// cleared and rebuilt, and Guid.Empty is skipped.
		/// </summary>
		private static void AddDependencies(LibraryEntry entry, Document document)
		{
			var dependencies = new Set<Guid>();
			foreach (var table in document.Data.Tables)
			{
				foreach (DataSource source in table.DataSources)
				{
					dependencies.AddRange(source.GetLibraryDependencies());
				}
			}

			foreach (DataFunction df in document.Data.DataFunctions)
			{
				dependencies.AddRange(df.GetLibraryDependencies());
			}

			foreach (DataOnDemand onDemand in document.Data.DataOnDemand)
			{
				dependencies.AddRange(onDemand.GetLibraryDependencies());
			}

			dependencies.AddRange(document.Data.ManagedDataAccessPlan.GetLibraryDependencies());
			dependencies.AddRange(document.ModManager.GetLibraryDependencies());

			entry.Dependencies = null;
			foreach (Guid guid in dependencies)
			{
				if (!guid.Equals(Guid.Empty))
				{
					entry.AddDependency(guid, string.Empty, false);
				}
			}
		}

		private static void AddScriptProperties(LibraryEntry entry, Document document)
		{
			// Only documents with a typed document manager get script trust properties on the
			// entry.
			if (!(document.Context.GetService<IDocumentManager>() is DocumentManager<Document>))
			{
				return;
			}

			// The script list is built from GetAllScripts with the flags false and true, then
			// written to the entry by the trust service.
			var scripts = new List<IApprovedScriptTrustIdentity>(document.GetAllScripts(false, true));
			var manager = document.Context.GetService<InternalLibraryManager>();
			document.Context.GetService<ScriptTrustService>().SetLibraryProperties(manager, entry, scripts);
		}

		/// <summary>
		/// When SaveResourceMetadataInLibrary is off, the ten table, column, memory, node, page,
		/// visualization and load-time properties are removed from the entry before upload;
		/// otherwise they stay.
		/// </summary>
		private static void PruneMemoryPropertiesAccordingToPreferences(LibraryEntry entry, Document document)
		{
			if (!document.GetService<PreferenceManager>().GetPreference<ApplicationPreferences>().SaveResourceMetadataInLibrary)
			{
				entry.Properties.RemoveProperty("Elteno.TableCount");
				entry.Properties.RemoveProperty("Elteno.ColumnCount");
				entry.Properties.RemoveProperty("Elteno.TableMemorySize");
				entry.Properties.RemoveProperty("Elteno.DocumentNodeCount");
				entry.Properties.RemoveProperty("Elteno.PageCount");
				entry.Properties.RemoveProperty("Elteno.VisualizationCount");
				entry.Properties.RemoveProperty("Elteno.VisualizationDataMemorySize");
				entry.Properties.RemoveProperty("Elteno.DocumentLoadTime");
				entry.Properties.RemoveProperty("Elteno.EmbeddedDataLoadTime");
				entry.Properties.RemoveProperty("Elteno.TotalTableLoadTime");
				TraceLogger.Trace(Log, "Not saving resource related properties to library entry.");
			}
		}
	}
}
