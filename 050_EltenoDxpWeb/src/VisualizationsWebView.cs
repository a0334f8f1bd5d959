/*
 * Backs the visualizations flyout web view. It answers background reads with JSON lists of the
 * licensed native visual types and the available mods, serves their icons, and carries out the
 * flyout's modify calls: creating visuals, installing and uninstalling mods, resetting pinned mods
 * and exporting a mod certificate. The nested ModManagerSnapshot keeps a snapshot of the current
 * document's mod manager, so background reads go through that snapshot instead of the live
 * manager. The snapshot is rebuilt whenever the document or its managed mods change. Changes to
 * installed mods or to the mod manager queue a trust sync on the application thread, and signature
 * trust changes push an update script to the flyout.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using static Elteno.Dxp.Framework.DocumentModel.SessionOverrides;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Web.Export;
using Elteno.Dxp.Web.Mods;
using Disposables = Elteno.Dxp.Internal.Disposables;
using InternalLibraryManager = Elteno.Dxp.Framework.Library.InternalLibraryManager;
using LibraryEntry = Elteno.Dxp.Framework.Library.LibraryEntry;
using LibraryEntryFields = Elteno.Dxp.Framework.Library.LibraryEntry.Fields;
using LibraryException = Elteno.Dxp.Framework.Library.LibraryException;
using ExceptionHelper = Elteno.Dxp.Internal.Utilities.ExceptionHelper;
using Robustness = Elteno.Dxp.Internal.Utilities.Robustness;
using StringExtensions = Elteno.Dxp.Internal.StringExtensions;
using JsonBundle = Elteno.Dxp.Json.JsonBundle;
using JsonSerializer = Elteno.Dxp.Json.JsonSerializer;
using LibraryMods = Elteno.Dxp.Application.Mods.ILibraryMods;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Web
{
	/// <summary>
	/// Gets every service it uses from the web analysis in the constructor. Dispose removes the
	/// event subscriptions made there.
	/// </summary>
	internal sealed class VisualizationsWebView : NonDocumentWebView
	{
		/// <summary>
		/// Stored as given. The public AddModVisualizationToActivePageUsingModFile forwards both of
		/// its strings to it unchanged.
		/// </summary>
		private readonly Action<string, string> addModVisualizationToActivePageUsingModFile;
		private readonly Disposables disposables = new Disposables();
		private readonly ModDeveloperSettings developerSettings;
		private readonly InstalledMods installedMods;

		/// <summary>
		/// Read once in the constructor and not refreshed afterwards. It is passed to the flyout at
		/// initialization and gates CanSaveToLibrary for mods.
		/// </summary>
		private readonly bool isOnline;
		private readonly LibraryMods libraryMods;
		private readonly LicenseManager licenseManager;
		private readonly ModManagementWebView modManagementWebView;
		/// <summary>
		/// The only path by which background-thread reads reach the document's mod manager.
		/// </summary>
		private readonly ModManagerSnapshot modManagerSnapshot;
		private readonly SignatureTrustService signatureTrustService;
		private readonly NotificationService notificationService;
		private readonly VisualRegistry visualRegistry;
		private readonly IWebAnalysis webAnalysis;

		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(VisualizationsWebView));

		/// <summary>
		/// Order matters here. The snapshot raises ModManagerChanged inside its own constructor,
		/// before the subscription below, so that first event reaches no handler. The SyncTrust
		/// call at the end then syncs trust once, synchronously, for the mods installed at
		/// construction.
		/// </summary>
		public VisualizationsWebView(IWebAnalysis webAnalysis, ModManagementWebView modManagementWebView, Action<string, string> addModVisualizationToActivePageUsingModFile) : base(webAnalysis)
		{
			this.webAnalysis = Robustness.ValidateNotNull(webAnalysis);
			this.modManagementWebView = Robustness.ValidateNotNull(modManagementWebView);
			this.addModVisualizationToActivePageUsingModFile = addModVisualizationToActivePageUsingModFile;

			visualRegistry = webAnalysis.RequireService<VisualRegistry>();
			licenseManager = webAnalysis.RequireService<LicenseManager>();
			notificationService = webAnalysis.RequireService<NotificationService>();
			libraryMods = webAnalysis.RequireService<LibraryMods>();
			installedMods = webAnalysis.RequireService<InstalledMods>();
			installedMods.Changed += InstalledModsOnChanged;

			modManagerSnapshot = new ModManagerSnapshot(webAnalysis.AnalysisApplication);
			modManagerSnapshot.ModManagerChanged += InstalledModsOnChanged;

			developerSettings = webAnalysis.RequireService<ModDeveloperSettings>();
			isOnline = webAnalysis.RequireService<InternalLibraryManager>().IsOnline();

			signatureTrustService = webAnalysis.RequireService<SignatureTrustService>();
			signatureTrustService.SignatureTrustChanged += OnSignatureTrustChanged;
			SyncTrust();
		}

		/// <summary>
		/// Evaluated anew on every access rather than cached, so licensing is checked again each
		/// time it is read.
		/// </summary>
		private IEnumerable<VisualFactory> GetLicensedVisualFactories =>
			SupportedVisuals.GetLicensedVisualFactories(visualRegistry, licenseManager, webAnalysis.IsProfessionalClient);

		/// <summary>
		/// Null whenever the application has no open document.
		/// </summary>
		public ModManager LiveModManager => modManagerSnapshot.LiveModManager;

		public void AddModVisualizationToActivePageUsingModFile(string modFilePath, string origin)
		{
			addModVisualizationToActivePageUsingModFile(modFilePath, origin);
		}

		public bool AnyLicensedVisualizations()
		{
			return GetLicensedVisualFactories.Any();
		}

		/// <summary>
		/// Undoes the constructor's subscriptions. Disposing the snapshot also detaches it from
		/// DocumentChanged and disposes its event triggers.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				disposables.Dispose();
				installedMods.Changed -= InstalledModsOnChanged;
				modManagerSnapshot.Dispose();
				signatureTrustService.SignatureTrustChanged -= OnSignatureTrustChanged;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Resolves image requests whose key is a native visual's TypeId.Name, the same name
		/// GetVisuals encodes into ImageUrl. Keys that match no factory fall through to the base
		/// lookup.
		/// </summary>
		protected override ImageData GetImageDataCore(string key)
		{
			VisualFactory imageVisualFactory = visualRegistry.Factories.FirstOrDefault(f => string.Equals(f.TypeId.Name, key, StringComparison.Ordinal));
			return imageVisualFactory != null ? ImageData.Create(imageVisualFactory.Image) : base.GetImageDataCore(key);
		}

		/// <summary>
		/// Emits the client init call with this view's Id and a JSON object carrying isOnline, for
		/// example initialize('&lt;Id&gt;', {isOnline: true}).
		/// </summary>
		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			var args = new JsonBundle().Add("isOnline", isOnline);
			scriptBuilder.AppendFormat("Elteno.Application.VisualizationsFlyout.initialize('{0}', {1});", Id, JsonSerializer.Serialize(args));
		}

		/// <summary>
		/// Modify returns false only for unrecognized method names, which become a warning. Only
		/// InvalidOperationException and LibraryException are turned into error notifications, such
		/// as CreateVisual outside author mode; any other exception propagates to the caller.
		/// </summary>
		protected override void InvokeModifyCore(string method, string args)
		{
			try
			{
				if (!Modify(method, args))
				{
					notificationService.AddWarningNotification("Unhandled modify", "The method " + method + " was not handled", args);
				}
			}
			catch (InvalidOperationException e)
			{
				notificationService.AddErrorNotification("VisualizationFlyout operation failed", e);
			}
			catch (LibraryException e)
			{
				notificationService.AddErrorNotification("VisualizationFlyout operation failed", e);
			}
		}

		/// <summary>
		/// GetVisuals returns both lists in one bundle. Any other method is first tried as a mod
		/// SVG icon read and then passed to the base class.
		/// </summary>
		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			if ("GetVisuals".Equals(method, StringComparison.Ordinal))
			{
				return new JsonBundle
				{
					{ "mods", GetModsInVisualizationFlyout().ToArray() },
					{
						"native", GetLicensedVisualFactories.Select(visualFactory =>
						{
							var bundle = new JsonBundle();
							bundle["DisplayName"] = visualFactory.DisplayName;
							// Built-in types get fixed resource texts; any other factory supplies
							// its own tooltip.
							GetTooltip(visualFactory, out string header, out string summary);
							bundle["TooltipHeader"] = header;
							bundle["TooltipSummary"] = summary;
							string typeId = visualFactory.TypeId.Name;
							bundle["TypeId"] = typeId;
							if (visualFactory.Image != null)
							{
								// ImageUrl is added only when the factory has an image, so the
								// client must handle entries without it.
								string url = ImageUrlGeneratorFactory(Id)(HttpUtility.UrlEncode(typeId)).ToString();
								bundle["ImageUrl"] = url;
							}

							// True only for factories registered as custom in the visual registry.
							bundle["IsThirdParty"] = visualRegistry.CustomFactories.Contains(visualFactory);
							bundle["PreferenceId"] = visualFactory.InternalId.ToPublic().Id;

							return bundle;
						}).ToArray() // read
					}
				}.AsReadResult();
			}

			// Resolves a mod id to its definition through the snapshot. It yields null when there
			// is no snapshot, the read fails, or the id is not managed by the document.
			SvgReadResult readResult = ModSvgIcon.WebViewRead(method, args, installedMods, modId =>
			{
				return modManagerSnapshot.TryRead(manager =>
					manager.TryGet(modId, out ManagedModDefinition managedModDefinition)
						? managedModDefinition.ModDefinition
						: null, out ModDefinition modDefinition)
					? modDefinition
					: null;
			});
			// A null result means the method was not an icon read for this view.
			if (readResult != null)
			{
				return readResult;
			}

			return base.InvokeReadOnBackgroundThreadCore(method, args);
		}

		/// <summary>
		/// Maps a fixed set of built-in type identifiers to flyout resource texts by comparing with
		/// ==. For example, MapChart2 gets the MapChart header and summary, and Table gets the
		/// TablePlot texts. Any unlisted type, including third-party factories, falls back to the
		/// factory's TooltipTitle and TooltipDescription.
		/// </summary>
		internal static void GetTooltip(VisualFactory factory, out string header, out string summary)
		{
			header = null;
			summary = null;

			TypeIdentifier typeIdentifier = factory.TypeId;
			if (typeIdentifier == VisualTypeIdentifiers.BarChart)
			{
				header = WebControlResources.VisualizationFlyoutBarChartHeader;
				summary = WebControlResources.VisualizationFlyoutBarChartSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.BoxPlot)
			{
				header = WebControlResources.VisualizationFlyoutBoxPlotHeader;
				summary = WebControlResources.VisualizationFlyoutBoxPlotSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.CombinationChart)
			{
				header = WebControlResources.VisualizationFlyoutCombinationChartHeader;
				summary = WebControlResources.VisualizationFlyoutCombinationChartSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.CrossTable)
			{
				header = WebControlResources.VisualizationFlyoutCrossTableHeader;
				summary = WebControlResources.VisualizationFlyoutCrossTableSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.GraphicalTable)
			{
				header = WebControlResources.VisualizationFlyoutGraphicalTableHeader;
				summary = WebControlResources.VisualizationFlyoutGraphicalTableSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.HeatMap)
			{
				header = WebControlResources.VisualizationFlyoutHeatMapHeader;
				summary = WebControlResources.VisualizationFlyoutHeatMapSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.HtmlTextArea)
			{
				header = WebControlResources.VisualizationFlyoutTextAreaHeader;
				summary = WebControlResources.VisualizationFlyoutTextAreaSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.KpiChart)
			{
				header = WebControlResources.VisualizationFlyoutKpiChartHeader;
				summary = WebControlResources.VisualizationFlyoutKpiChartSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.LineChart)
			{
				header = WebControlResources.VisualizationFlyoutLineChartHeader;
				summary = WebControlResources.VisualizationFlyoutLineChartSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.MapChart2)
			{
				header = WebControlResources.VisualizationFlyoutMapChartHeader;
				summary = WebControlResources.VisualizationFlyoutMapChartSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.ParallelCoordinatePlot)
			{
				header = WebControlResources.VisualizationFlyoutPcpHeader;
				summary = WebControlResources.VisualizationFlyoutPcpSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.PieChart)
			{
				header = WebControlResources.VisualizationFlyoutPieChartHeader;
				summary = WebControlResources.VisualizationFlyoutPieChartSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.ScatterPlot)
			{
				header = WebControlResources.VisualizationFlyoutScatterPlotHeader;
				summary = WebControlResources.VisualizationFlyoutScatterPlotSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.ScatterPlot3D)
			{
				header = WebControlResources.VisualizationFlyoutScatterPlot3DHeader;
				summary = WebControlResources.VisualizationFlyoutScatterPlot3DSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.SummaryTable)
			{
				header = WebControlResources.VisualizationFlyoutSummaryTableHeader;
				summary = WebControlResources.VisualizationFlyoutSummaryTableSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.Table)
			{
				header = WebControlResources.VisualizationFlyoutTablePlotHeader;
				summary = WebControlResources.VisualizationFlyoutTablePlotSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.Treemap)
			{
				header = WebControlResources.VisualizationFlyoutTreemapHeader;
				summary = WebControlResources.VisualizationFlyoutTreemapSummary;
			}
			else if (typeIdentifier == VisualTypeIdentifiers.WaterfallChart)
			{
				header = WebControlResources.VisualizationFlyoutWaterfallChartHeader;
				summary = WebControlResources.VisualizationFlyoutWaterfallChartSummary;
			}
			else
			{
				header = factory.TooltipTitle;
				summary = factory.TooltipDescription;
			}
		}

		private IEnumerable<JsonBundle> GetModsInVisualizationFlyout()
		{
			return modManagerSnapshot.TryRead(manager =>
			{
				Document document = manager.Context.GetAncestor<Document>();
				// Ids of the document's mods served from a development server. These must not
				// offer saving.
				HashSet<string> includedInFilters = developerSettings.GetModsUsingDevelopmentServer(document);
				var mods = new List<JsonBundle>();

				foreach (Either<AvailableMod, InstalledMod> available in AvailableMod.EnumerateIncludingStandIns(installedMods, licenseManager, manager))
				{
					var installedModBundle = available.Select(CreateJsonBundle, CreateForStandIn);
					
					bool developmentMod = available.IsLeft && includedInFilters.Contains(available.Left.Definition.Id);
					installedModBundle["CanSave"] = available.IsLeft && !developmentMod;
					installedModBundle["CanSaveToLibrary"] = available.IsLeft && !developmentMod && CanSaveToLibrary();

					mods.Add(installedModBundle);
				}

				return mods.ToArray(); // read
			}, out JsonBundle[] modsInVisualizationFlyout)
				? modsInVisualizationFlyout // already read
				: AvailableMod.EnumerateIncludingStandIns(installedMods, licenseManager, null).Select(e =>
					e.Select(CreateJsonBundle, CreateForStandIn)).ToArray(); // read

			// Requires both the online state captured at construction and the save-to-library
			// license function.
			bool CanSaveToLibrary()
			{
				return isOnline && licenseManager.IsEnabled(CustomLicense.Functions.ModsSaveToLibrary);
			}

			JsonBundle CreateJsonBundle(AvailableMod availableMod)
			{
				ModDefinition modDefinition = availableMod.Definition;
				// The template is chosen by whether the mod name's lowercased first character
				// appears in a resource string of initial characters. Each template is then
				// formatted with the name.
				string tooltipTemplate = modDefinition.Name[0] is var first && Resources.VisualizationsWebView_GetModsInVisualizationFlyout___Tooltip_InitialCharsTriggeringUseOf_NameStartingWithVowel.IndexOfOrdinal(char.ToLowerInvariant(first)) != -1
					? Resources.VisualizationsWebView_GetModsInVisualizationFlyout___Tooltip_NameStartingWithVowel
					: Resources.VisualizationsWebView_GetModsInVisualizationFlyout___Tooltip_NameNotStartingWithVowel;

				var bundle = new JsonBundle();
				bundle["IsStandIn"] = false;
				bundle["Location"] = availableMod.Location.ToString();
				bundle["Origin"] = availableMod.Origin.ToBundle();
				bundle["Metadata"] = modDefinition.GetMetadata().ToBundle();
				bundle["DisplayName"] = modDefinition.Name;
				bundle["TooltipHeader"] = StringExtensions.Printf(tooltipTemplate, modDefinition.Name);
				bundle["TypeId"] = modDefinition.Id;
				// Pinning is allowed for mods embedded by origin or installed by location, in
				// either case.
				bundle["CanPin"] = availableMod.Origin.Origin == ModOrigin.OriginValue.Embedded || availableMod.Location == ModLocation.Installed;
				bundle["CanSave"] = true;
				bundle["CanSaveToLibrary"] = CanSaveToLibrary();
				bundle["CardBundle"] = modDefinition.GetCardBundle();
				bundle["PreferenceId"] = availableMod.Definition.InternalId.ToPublic().Id;

				return bundle;
			}
		}

		internal static JsonBundle CreateForStandIn(InstalledMod standIn)
		{
			var bundle = new JsonBundle();
			bundle["IsStandIn"] = true;
			bundle["Location"] = ModLocation.Installed.ToString();
			var dummyVersion = new Version();
			bundle["Metadata"] = new ModMetadata(standIn.Id, standIn.Name, dummyVersion, dummyVersion, standIn.Hash, null).ToBundle();
			bundle["DisplayName"] = standIn.Name;
			bundle["TooltipHeader"] = StringExtensions.Printf(Resources.VisualizationsWebView_GetModsInVisualizationFlyout___StandIn_Tooltip, standIn.Name);
			bundle["TypeId"] = standIn.Id;
			bundle["CanPin"] = false;
			bundle["CanSave"] = false;
			bundle["CanSaveToLibrary"] = false;

			return bundle;
		}

		/// <summary>
		/// Both installed-mod changes and mod manager changes arrive here. The trust sync is queued
		/// on the application thread instead of running on the raising thread.
		/// </summary>
		private void InstalledModsOnChanged()
		{
			base.ApplicationThread.InvokeAsynchronously(SyncTrust);
		}

		/// <summary>
		/// Returns true for every recognized method, even when it ends up doing nothing, such as an
		/// unknown mod id or no document. It returns false only for unknown method names.
		/// </summary>
		private bool Modify(string method, string args)
		{
			// Captured once per call; only the Install branch's modId path uses it.
			ModManager modManager = modManagerSnapshot.LiveModManager;

			if ("CreateModVisual".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle addModVisualModifyArguments = JsonBundle.Deserialize(args);
				string modId = addModVisualModifyArguments.GetString("id", null);
				// A missing location is treated as Installed.
				var location = addModVisualModifyArguments.GetEnumValue("location", ModLocation.Installed);
				string actionLogOrigin = addModVisualModifyArguments.GetString("origin", null);
				
				// A document mod goes through a trust check before being added, and an installed
				// mod goes through a confirmation. If the guard of the matching case fails,
				// nothing is added.
				switch (location)
				{
					case ModLocation.Document
						 when webAnalysis.AnalysisApplication.Document is {} document
						 && document.ModManager.TryGet(modId, out ManagedModDefinition managedMod):
						modManagementWebView.AddExistingModWithTrustCheck(managedMod,
							() => managedMod.AddModVisualizationToActivePage(actionLogOrigin));
						break;
					case ModLocation.Installed
						 when installedMods.TryGet(modId, out InstalledMod installedMod):
					{
						modManagementWebView.AddModWithConfirmation(installedMod.Definition, installedMod.Origin,
							managedModDefinition => managedModDefinition.AddModVisualizationToActivePage(actionLogOrigin));
						break;
					}
				}

				return true;
			}

			if ("CreateVisual".Equals(method, StringComparison.Ordinal))
			{
				// With no document the call is silently ignored. With a document but outside
				// author mode it throws, which InvokeModifyCore reports as an error.
				Document document = webAnalysis.AnalysisApplication.Document;
				if (document is null)
				{
					return true;
				}

				if (!webAnalysis.IsInAuthorMode)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to create visual while in viewing mode");
				}

				JsonBundle bundle = JsonBundle.Deserialize(args);
				string typeId = bundle.GetString("typeId", null);
				string actionLogOrigin = bundle.GetString("origin", null);

				// Looks in all registered factories, not only the licensed ones. An unknown typeId
				// is ignored.
				VisualFactory factory = visualRegistry.Factories.FirstOrDefault(f => string.Equals(f.TypeId.Name, typeId, StringComparison.Ordinal));
				if (factory != null)
				{
					// The new visual is inserted and then auto-configured with progress reporting.
					UserActions.InsertNewVisual(document, factory.TypeId, actionLogOrigin).InternalContent.AutoConfigureWithProgress();
				}

				return true;
			}

			if ("Install".EqualsOrdinal(method))
			{
				JsonBundle argsBundle = JsonBundle.Deserialize(args);
				// Arguments name the mod either by a library entry GUID or by a modId from the
				// document's mod manager.
				if (argsBundle.TryGetGuid("libraryId", out Guid libraryEntryId))
				{
					if (this.RequireService<LibraryMods>().TryLoadModDefinition(libraryEntryId, out ModDefinition.ReadResult readResult, out ModOrigin modOrigin, out Exception readException))
					{
						// The already-installed check runs only after the library definition has
						// loaded successfully.
						if (TryGetInstalledModId(libraryEntryId, out _)) return true; // Ignore this instruction if mod is already installed.

						// A definition that loaded with issues but no ModDefinition is only
						// logged, together with those issues.
						if (readResult.ModDefinition is { } modDefinition)
						{
							InstallModToSelectedModDefinitionWithConfirmation(modDefinition, modOrigin);
						}
						else
						{
							Logger.Warn("Failed to add mod to visualizations flyout. A valid mod definition could not be read: " + StringExtensions.UnLines(readResult.Issues));
						}
					}
					else
					{
						Logger.Warn("Failed to load mod definition from library", readException);
					}
				}
				else
				{
					string modId = argsBundle.GetString("modId", null);
					// Needs an open document; with no live mod manager this form of the call does
					// nothing.
					if (modManager != null && modManager.TryGet(modId, out ManagedModDefinition managedMod))
					{
						InstallModToSelectedModDefinitionWithConfirmation(managedMod.ModDefinition, managedMod.ModOrigin);
					}
				}

				return true;
			}

			if ("Uninstall".EqualsOrdinal(method))
			{
				JsonBundle argsBundle = JsonBundle.Deserialize(args);
				// The same two argument forms as Install. The GUID is mapped to an installed mod
				// id through the library entry.
				if (argsBundle.TryGetGuid("libraryId", out Guid libraryEntryId))
				{
					if (TryGetInstalledModId(libraryEntryId, out string modId))
					{
						installedMods.UninstallAndSavePreference(modId);
					}
					else
					{
						Logger.Warn("Could not uninstall mod since it is not installed");
					}
				}
				else
				{
					string modId = argsBundle.GetString("modId", null);

					if (installedMods.IsInstalled(modId, true))
					{
						installedMods.UninstallAndSavePreference(modId);
					}
					else
					{
						Logger.Warn("Could not uninstall mod since it is not installed");
					}
				}

				return true;
			}

			if ("ResetPinned".EqualsOrdinal(method))
			{
				// Restores the pinned-mods preference, passing the library mods and the
				// application thread implementation.
				installedMods.ResetPreference(libraryMods, base.ApplicationThread.GetImpl());
				return true;
			}

			if ("exportCertificate".Equals(method, StringComparison.Ordinal))
			{
				// Here args is the raw mod id, not JSON. If no available mod matches, null is
				// passed on to the export tool.
				ModDefinition modToExport = AvailableMod.Enumerate(installedMods, licenseManager, LiveModManager)
					.Select(a => a.Definition)
					.FirstOrDefault(m => m.Id.EqualsOrdinal(args));
				CertificateExportTool.ExportModCertificate(webAnalysis.AnalysisApplication.Document, modToExport);
				return true;
			}

			return false;
		}

		private void OnSignatureTrustChanged()
		{
			// Asks the flyout script to refresh after trust decisions change.
			Update("Elteno.Application.VisualizationsFlyout.update();");
		}

		private void SyncTrust()
		{
			// Mods without a definition contribute null entries. The sync goes through the service
			// in CurrentOverrides, not the field.
			SignatureInfo[] signatureInfos = installedMods.GetInstalledMods().Select(modToInstall => modToInstall.Definition?.SignatureInfo).ToArray();
			CurrentOverrides.SignatureTrustService.SyncTrustIfNeeded(signatureInfos);
		}

		/// <summary>
		/// Returns true only when the library entry exists and an installed mod with a non-empty id
		/// matches it. Otherwise modId is left as string.Empty.
		/// </summary>
		private bool TryGetInstalledModId(Guid libraryEntryId, out string modId)
		{
			modId = string.Empty;

			InternalLibraryManager libraryManager = webAnalysis.RequireService<InternalLibraryManager>();
			// Only the Metadata and Location fields are fetched, enough to match an installed mod.
			LibraryEntry libraryEntry = libraryManager.TryGetEntry(libraryEntryId, LibraryEntryFields.Metadata | LibraryEntryFields.Location);
			if (libraryEntry == null)
			{
				Logger.WarnFormat("Failed fetching library entry from library ID: {0}", libraryEntryId);
				return false;
			}

			InstalledMods _installedMods = this.RequireService<InstalledMods>();
			if (_installedMods.TryGet(libraryEntry, out InstalledMod installedMod))
			{
				modId = installedMod.Id;
			}

			return !string.IsNullOrEmpty(modId);
		}

		private void InstallModToSelectedModDefinitionWithConfirmation(ModDefinition modDefinition, ModOrigin modOrigin)
		{
			modManagementWebView.InstallModWithConfirmation(modDefinition, modOrigin);
		}

		/// <summary>
		/// Owns the snapshot of the current document's mod manager. The lock on this guards
		/// swapping the snapshot reference. Triggers from the event manager rebuild the snapshot
		/// and raise ModManagerChanged.
		/// </summary>
		private class ModManagerSnapshot : IDisposable
		{
			private readonly AnalysisApplication analysisApplication;
			private ExternalEventManager eventManager;
			private Snapshot<ModManager> modManagerSnapshot;

			public ModManagerSnapshot(AnalysisApplication analysisApplication)
			{
				this.analysisApplication = Robustness.ValidateNotNull(analysisApplication);
				analysisApplication.DocumentChanged += OnDocumentChanged;
				// Called directly so triggers and the first snapshot exist for a document that is
				// already open.
				OnDocumentChanged(this, null);
			}

			public event Action ModManagerChanged;

			public ModManager LiveModManager => analysisApplication.Document?.ModManager;

			public void Dispose()
			{
				analysisApplication.DocumentChanged -= OnDocumentChanged;
				DisposeSnapshot();
			}

			/// <summary>
			/// The snapshot reference is copied under the lock and read outside it. Returns false
			/// when there is no snapshot or when the snapshot's Read reports failure. On success,
			/// result holds whatever reader returned.
			/// </summary>
			public bool TryRead<T>(Func<ModManager, T> reader, out T result)
			{
				result = default;
				Snapshot<ModManager> snapshot;
				lock (this)
				{
					snapshot = modManagerSnapshot;
				}

				if (snapshot == null)
				{
					return false;
				}

				T readResult = default;
				if (snapshot.Read(manager => readResult = reader(manager)))
				{
					result = readResult;
					return true;
				}

				return false;
			}

			/// <summary>
			/// Disposes the previous snapshot and takes a new one of the current document's mod
			/// manager, all under the lock.
			/// </summary>
			private void CreateSnapshot()
			{
				lock (this)
				{
					modManagerSnapshot?.Dispose();
					Document document = analysisApplication.Document;
					if (document != null)
					{
						modManagerSnapshot = Snapshot<ModManager>.Create(document.ModManager);
					}
				}
			}

			/// <summary>
			/// The event manager is disposed first so no trigger can rebuild the snapshot during
			/// teardown. The reference is then cleared under the lock, so TryRead returns false
			/// until a new snapshot exists.
			/// </summary>
			private void DisposeSnapshot()
			{
				eventManager?.Dispose();
				eventManager = null;
				lock (this)
				{
					modManagerSnapshot?.Dispose();
					modManagerSnapshot = null;
				}
			}

			/// <summary>
			/// Tears down the old document's triggers and snapshot. For a new document it watches
			/// its ManagedMods list and each ManagedModDefinition's ModDefinition and ModOrigin,
			/// then takes the first snapshot. ModManagerChanged is raised even when no document
			/// remains.
			/// </summary>
			private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
			{
				DisposeSnapshot();

				Document document = analysisApplication.Document;
				if (document != null)
				{
					eventManager = new ExternalEventManager();
					eventManager.AddThreadSafeEventHandler(
						() =>
						{
							CreateSnapshot();
							ModManagerChanged?.Invoke();
						},
						Trigger.CreatePropertyTrigger(document.ModManager, ModManager.PropertyNames.ManagedMods),
						Trigger.CreateSubTreeTrigger(document.ModManager, typeof(ManagedModDefinition), ManagedModDefinition.PropertyNames.ModDefinition, ManagedModDefinition.PropertyNames.ModOrigin));

					CreateSnapshot();
				}

				ModManagerChanged?.Invoke();
			}
		}
	}
}
