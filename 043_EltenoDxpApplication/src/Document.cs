/*
 * Acts as the root node of the document model. It owns the data manager, the page managers,
 * filtering schemes, bookmarks, scripts, mods, styling, export reports and related children as
 * read-only child properties. It also keeps view properties that mirror the active page's selected
 * visual, table, filtering and marking. The default constructor creates every child fresh, while
 * the serialization constructor reads each child or creates a default depending on the persisted
 * version, and GetObjectData writes them back gated by the persisting version. Style sheet text on
 * the StyleManager drives two runtime properties (the known theme and a cached HTML CSS JSON), and
 * the custom styles JSON is turned into extra style sheet text through IStyleSheetProvider. Trust
 * methods gather scripts, data functions, mods and external actions so untrusted content can be
 * reported and signature trust synchronized.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Cef;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Functions;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Scripting;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using INode = Elteno.Dxp.Framework.Styles.ContainmentModel.INode;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A document node defines the root of a Elteno document model.
	/// </summary>
	[Serializable]
	[PersistenceVersion(58, 0)]
#pragma warning disable 0618
	[PersistenceCompatibilityFieldAdded(21, 0, "MultipleViewsEnabled", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(33, 0, "PreparedExportReports", typeof(PreparedExportReportCollection))]
	[PersistenceCompatibilityFieldAdded(36, 0, "DataPanel", typeof(DataPanel))]
	[PersistenceCompatibilityFieldAdded(44, 0, "Compatibility", typeof(DocumentCompatibility))]
	[PersistenceCompatibilityFieldAdded(47, 0, "ModManager", typeof(ModManager))]
	[PersistenceCompatibilityFieldAdded(56, 0, "ExternalActions", typeof(ExternalActionCollection))]
	[PersistenceCompatibilityFieldAdded(58, 0, "DataCanvasDataPanel", typeof(DataCanvasDataPanel))]
#pragma warning restore 0618
	[ApiVersion("2.0")]
	[ToolContext]
	public sealed class Document : DocumentNode, IDocumentRoot, IDataPropertyContainerOwner, IDropVisualizationMemoryTriggerProvider, ILocaleTriggerProvider,
		IStyleSheetProvider, IDataFunctionsFinder, IAnalysisMetadataProvider
	{
		/// <summary>
		/// Entry name of the embedded resource that holds the custom styles JSON when the document
		/// is persisted. GetObjectData hands it to the EmbeddedResource it stores under the
		/// CustomStylesJson property name.
		/// </summary>
		internal const string CustomThemeEmbeddedResourceName = "CustomStyles.json";
		/// <summary>
		/// Child nodes are assigned in the default constructor or the deserialization constructor
		/// and written by GetObjectData. They are readonly, so every branch of both constructors
		/// has to assign each one exactly once.
		/// </summary>
		private readonly DataManager dataManager;
		private readonly PageManager pages;
		/// <summary>
		/// A second page manager kept apart from PageManager. It is written only by non-persistence
		/// serialization and is recreated empty whenever a document is loaded from persisted form.
		/// </summary>
		private readonly PageManager hiddenPages;
		private readonly CustomNodes customNodes;
		private readonly FilteringSchemeCollection filteringSchemeCollection;
		private readonly CalculationCollection calculationExecutions;
		private readonly DetailsOnDemandPlotCollection detailsOnDemandPlots;
		private readonly ScriptManager scriptManager;
		private readonly ModManager modManager;
		private readonly DataPropertyContainer dataPropertyContainer;
		private readonly DocumentProperties properties;
		private readonly ColoringTemplateCollection coloringTemplates;
		private readonly StyleManager styleManager;
		private readonly LoadInfo loadInfo;
		/// <summary>
		/// True in new documents and in documents persisted before major version 10, which did not
		/// store it.
		/// </summary>
		private readonly UndoableProperty<bool> autoHideTableScrollbars;
		/// <summary>
		/// True by default and for documents persisted before major version 13. The document
		/// exposes only a getter for it.
		/// </summary>
		private readonly UndoableProperty<bool> webAuthorModeAllowed;
		/// <summary>
		/// True by default and for documents persisted before version 21.
		/// </summary>
		private readonly UndoableProperty<bool> multipleViewsEnabled;
		/// <summary>
		/// These view properties mirror the active page's references. Only
		/// UpdateActivePageReferences writes them, inside an internal transaction, whenever the
		/// active page or any of these references on it change.
		/// </summary>
		private readonly UndoableCrossReferenceViewProperty<Page> activePageReference;
		private readonly UndoableCrossReferenceViewProperty<Visual> activeVisualReference;
		private readonly UndoableCrossReferenceViewProperty<DataFilteringSelection> activeFilteringSelectionReference;
		private readonly UndoableCrossReferenceViewProperty<DataMarkingSelection> activeMarkingSelectionReference;
		private readonly UndoableCrossReferenceViewProperty<DataTable> activeDataTableReference;
		/// <summary>
		/// Holds the culture name of the current thread at creation. It is not written by
		/// persistence serialization, so a document loaded from persisted form takes the loading
		/// thread's culture. ILocaleTriggerProvider exposes a trigger on this property.
		/// </summary>
		private readonly UndoableProperty<string> locale;
		private readonly DataPanel dataPanel;
		private readonly DataCanvasDataPanel dataCanvasDataPanel;
		/// <summary>
		/// These properties are computed from the style manager instead of being stored.
		/// InitRuntimeNodes recreates them as the last step of each constructor.
		/// </summary>
		private readonly RuntimeProperty<KnownTheme> currentKnownTheme;
		private readonly RuntimeProperty<string> styleSheetHtmlCssJson;
		/// <summary>
		/// Holds the JSON describing custom styles; an empty string means none, see
		/// HasCustomStyles. Persistence writes it as an embedded resource rather than as an
		/// ordinary property.
		/// </summary>
		private readonly UndoableProperty<string> customStylesJson;
		/// <summary>
		/// Controls whether the custom styles JSON is applied. SetTheme and
		/// BeginTransientTransactionUsingStyleSheet both clear it, and turning it on through
		/// UseCustomStyles seeds the JSON when it is empty.
		/// </summary>
		private readonly UndoableProperty<bool> useCustomStyles;
		private readonly DocumentCompatibility compatibility;
		private readonly ExternalActionCollection externalActions;

		#region Property names

		/// <summary>
		/// Document property names.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Property name.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ActivePageReference = CreatePropertyName("ActivePageReference");

			/// <summary>
			/// Property name of the active visual.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ActiveVisualReference = CreatePropertyName("ActiveVisualReference");

			/// <summary>
			/// Property name of the active filtering selection reference.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ActiveFilteringSelectionReference =
				CreatePropertyName("ActiveFilteringSelectionReference");

			/// <summary>
			/// Property name of the active markings selection reference.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ActiveMarkingSelectionReference =
				CreatePropertyName("ActiveMarkingSelectionReference");

			/// <summary>
			/// Property name of the active data table.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ActiveDataTableReference = CreatePropertyName("ActiveDataTableReference");

			/// <summary>
			/// Property name of the <see cref="UseLightTooltips"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName UseLightTooltips = CreatePropertyName("UseLightTooltips");

			/// <summary>
			/// Property name of the <see cref="Document.Styles"/> property.
			/// </summary>
			[ApiVersion("7.5.0")]
			public static readonly PropertyName Styles = CreatePropertyName("Styles");

			/// <summary>
			/// TooltipStyle and Styles only name event relays registered in InitRuntimeNodes. They
			/// carry no stored value of their own.
			/// </summary>
			internal static readonly PropertyName TooltipStyle = CreatePropertyName("TooltipStyle");
			internal static readonly PropertyName AutoHideTableScrollbars = CreatePropertyName("AutoHideTableScrollbars");
			internal static readonly PropertyName WebAuthorModeAllowed = CreatePropertyName("WebAuthorModeAllowed");
#pragma warning disable 0618
			internal static readonly PropertyName MultipleViewsEnabled = CreatePropertyName("MultipleViewsEnabled");
#pragma warning restore 0618
			internal static readonly PropertyName Locale = CreatePropertyName("Locale");
			/// <summary>
			/// Used both as the name of the computed runtime property and, during persistence, as
			/// the key under which the current theme is stored and later reapplied by the
			/// deserialization constructor.
			/// </summary>
			internal static readonly PropertyName KnownTheme = CreatePropertyName("KnownTheme");
			internal static readonly PropertyName StyleSheetHtmlCssJSon = CreatePropertyName("StyleSheetHtmlCssJSon");
			internal static readonly PropertyName CustomStylesJson = CreatePropertyName("CustomStylesJson");
			internal static readonly PropertyName UseCustomStyles = CreatePropertyName("UseCustomStyles");
		}

		/// <summary>
		/// Names of child nodes and properties outside the public API. The constructors and
		/// GetObjectData read and write stream entries under these names, so both sides must use
		/// the same name for a value to be found again.
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName DataManager = CreatePropertyName("DataManager");
			public static readonly PropertyName Pages = CreatePropertyName("Pages");
			public static readonly PropertyName HiddenPages = CreatePropertyName("HiddenPages");
			public static readonly PropertyName LoadInfo = CreatePropertyName("LoadInfo");
			public static readonly PropertyName Properties = CreatePropertyName("Properties");
			public static readonly PropertyName FilteringSchemes = CreatePropertyName("FilteringSchemes");
			public static readonly PropertyName CalculationExecutions = CreatePropertyName("CalculationExecutions");
			public static readonly PropertyName CustomNodes = CreatePropertyName("CustomNodes");
			public static readonly PropertyName DetailsOnDemandPlots = CreatePropertyName("DetailsOnDemandPlots");
			public static readonly PropertyName BookmarkManager = CreatePropertyName("BookmarkManager");
			public static readonly PropertyName WereDocumentNodeIdsPersisted = CreatePropertyName("WereDocumentNodeIdsPersisted");
			public static readonly PropertyName ScriptManager = CreatePropertyName("ScriptManager");
			public static readonly PropertyName ModManager = CreatePropertyName("ModManager");
			public static readonly PropertyName DataPropertyContainer = CreatePropertyName("DataPropertyContainer");
			public static readonly PropertyName ColoringTemplates = CreatePropertyName("ColoringTemplates");
			public static readonly PropertyName StyleManager = CreatePropertyName("StyleManager");
			public static readonly PropertyName PreparedExportReports = CreatePropertyName("PreparedExportReports");
			public static readonly PropertyName DataPanel = CreatePropertyName("DataPanel");
			public static readonly PropertyName DataCanvasDataPanel = CreatePropertyName("DataCanvasDataPanel");
			public static readonly PropertyName Compatibility = CreatePropertyName("Compatibility");
			public static readonly PropertyName ExternalActions = CreatePropertyName("ExternalActions");
		}

		#endregion

		/// <summary>
		/// Creates an empty document. Every child starts as a fresh default instance, the style
		/// sheet starts on the LightSfx theme, the locale is the current thread culture, all active
		/// references are null, and the runtime theme and style sheet properties are registered
		/// last.
		/// </summary>
		internal Document()
			: base()
		{
			CreateReadOnlyProperty(PrivatePropertyNames.DataManager, new DataManager(), out dataManager);
			CreateReadOnlyProperty(PrivatePropertyNames.Pages, new PageManager(), out pages);
			CreateReadOnlyProperty(PrivatePropertyNames.HiddenPages, new PageManager(), out hiddenPages);
			CreateReadOnlyProperty(PrivatePropertyNames.FilteringSchemes, new FilteringSchemeCollection(), out filteringSchemeCollection);
			CreateReadOnlyProperty(PrivatePropertyNames.CalculationExecutions, new CalculationCollection(), out calculationExecutions);
			CreateReadOnlyProperty(PrivatePropertyNames.CustomNodes, new CustomNodes(), out customNodes);
			CreateReadOnlyProperty(PrivatePropertyNames.DetailsOnDemandPlots, new DetailsOnDemandPlotCollection(), out detailsOnDemandPlots);
			CreateReadOnlyProperty(PrivatePropertyNames.BookmarkManager, new Bookmarks.BookmarkManager(), out bookmarkManager);
			CreateReadOnlyProperty(PrivatePropertyNames.ScriptManager, new ScriptManager(), out scriptManager);
			CreateReadOnlyProperty(PrivatePropertyNames.ModManager, new ModManager(), out modManager);
			CreateReadOnlyProperty(PrivatePropertyNames.DataPropertyContainer,
				new SingleInstanceDataPropertyContainer<Document>(this), out dataPropertyContainer);
			CreateReadOnlyProperty(PrivatePropertyNames.Properties, new DocumentProperties(), out properties);
			CreateReadOnlyProperty(PrivatePropertyNames.ColoringTemplates, new ColoringTemplateCollection(), out coloringTemplates);
			// New documents start with LightSfx text, so CurrentKnownTheme reports LightSfx until
			// the style sheet changes.
			CreateReadOnlyProperty(PrivatePropertyNames.StyleManager,
				new StyleManager
				{
					StyleSheetText = Themes.LightSfx.StyleSheetText,
				}, out styleManager);

			CreateReadOnlyProperty(PrivatePropertyNames.LoadInfo, new LoadInfo(), out loadInfo);
			CreateProperty(PropertyNames.AutoHideTableScrollbars, out autoHideTableScrollbars, true);
			CreateProperty(PropertyNames.WebAuthorModeAllowed, out webAuthorModeAllowed, true);
			CreateProperty(PropertyNames.MultipleViewsEnabled, out multipleViewsEnabled, true);
			// All active references start null. They are filled once the page collection gets an
			// active page and the internal event handler copies its references.
			CreateProperty(PropertyNames.ActivePageReference, out activePageReference, (Page?)null);
			CreateProperty(PropertyNames.ActiveVisualReference, out activeVisualReference, (Visual?)null);
			CreateProperty(PropertyNames.ActiveFilteringSelectionReference, out activeFilteringSelectionReference,
				(DataFilteringSelection?)null);
			CreateProperty(PropertyNames.ActiveMarkingSelectionReference, out activeMarkingSelectionReference,
				(DataMarkingSelection?)null);

			CreateProperty(PropertyNames.ActiveDataTableReference, out activeDataTableReference, (DataTable?)null);
			CreateProperty(PropertyNames.Locale, out locale, Thread.CurrentThread.CurrentCulture.Name);
			CreateProperty(PropertyNames.CustomStylesJson, out customStylesJson, string.Empty);
			CreateProperty(PropertyNames.UseCustomStyles, out useCustomStyles, false);
			CreateReadOnlyProperty(PrivatePropertyNames.PreparedExportReports, new PreparedExportReportCollection(), out preparedExportReports);
			CreateReadOnlyProperty(PrivatePropertyNames.DataPanel, new DataPanel(), out dataPanel);
			CreateReadOnlyProperty(PrivatePropertyNames.DataCanvasDataPanel, new DataCanvasDataPanel(), out dataCanvasDataPanel);
			// A new document gets DocumentCompatibility(false). Documents persisted before version
			// 44 are given DocumentCompatibility(true) in the deserialization constructor instead.
			CreateReadOnlyProperty(PrivatePropertyNames.Compatibility, new DocumentCompatibility(false), out compatibility);
			CreateReadOnlyProperty(PrivatePropertyNames.ExternalActions, new ExternalActionCollection(), out externalActions);
			// Registers the tooltip and styles relays and the two computed runtime properties. It
			// is the final call in both constructors.
			InitRuntimeNodes(out currentKnownTheme, out styleSheetHtmlCssJson);
		}

		/// <summary>
		/// Overwrites the stored locale with the current thread culture. The locale property is
		/// what the ILocaleTriggerProvider trigger watches, so a change here reaches listeners on
		/// that trigger.
		/// </summary>
		internal void UpdateLocale()
		{
			locale.Value = Thread.CurrentThread.CurrentCulture.Name;
		}

		#region Styling

		/// <summary>
		/// Static, so a single cache serves every Document instance in the process.
		/// ComputeStyleSheetHtmlCssJSon returns whatever GetCachedValue gives for each freshly
		/// generated JSON string.
		/// </summary>
		private static StyleSheetCache StyleSheetCache = new StyleSheetCache();

		/// <summary>
		/// The tooltip relays follow the style manager's TooltipStyle, the Styles relay follows its
		/// StyleSheet, and the known theme follows its StyleSheetText. The out parameters let both
		/// constructors assign their readonly runtime fields through this one method.
		/// </summary>
		private void InitRuntimeNodes(out RuntimeProperty<KnownTheme> knownTheme, out RuntimeProperty<string> thisStyleSheetHtmlCssJson)
		{
			CreateEventRelay(PropertyNames.TooltipStyle, TooltipStyleTrigger);
			CreateEventRelay(PropertyNames.UseLightTooltips, TooltipStyleTrigger);
			CreateEventRelay(PropertyNames.Styles, StylesTrigger);

			CreateRuntimeProperty(PropertyNames.KnownTheme, out knownTheme, KnownThemeTrigger, KnownThemeComputer);
			CreateRuntimeProperty(PropertyNames.StyleSheetHtmlCssJSon, out thisStyleSheetHtmlCssJson, StyleSheetHtmlCssJSonTrigger,
				StyleSheetHtmlCssJSonCompute);
		}

		/// <summary>
		/// The stateless delegates live in static fields, so one delegate instance is shared by
		/// every document instead of being created per node.
		/// </summary>
		private static readonly StatelessPropertyComputer<string> StyleSheetHtmlCssJSonCompute = ComputeStyleSheetHtmlCssJSon;

		/// <summary>
		/// Generates the document-level HTML CSS from the current StyleSheet, converts it to JSON
		/// and returns the cached string for that JSON. The runtime property reruns this whenever
		/// StyleSheetHtmlCssJSonTrigger fires.
		/// </summary>
		private static string ComputeStyleSheetHtmlCssJSon(DocumentNode node)
		{
			var doc = (Document)node;
			var json = doc.StyleManager.StyleSheet.GenerateHtmlCssForDocument().ToJson();
			return StyleSheetCache.GetCachedValue(json);
		}

		/// <summary>
		/// Reuses the Styles trigger, so the HTML CSS JSON is recomputed whenever the style
		/// manager's StyleSheet property changes.
		/// </summary>
		private static readonly StatelessDependencyDeclarer StyleSheetHtmlCssJSonTrigger = StylesTriggerImplementation;
		private static readonly StatelessPropertyComputer<KnownTheme> KnownThemeComputer = ComputeKnownTheme;

		/// <summary>
		/// Maps the style sheet text to a built-in theme by exact ordinal text comparison, checking
		/// LightSfx, DarkSfx, Light and Dark in that order. Any other text yields None, including a
		/// theme text with the legend rule appended by BeginTransientTransactionUsingStyleSheet.
		/// </summary>
		private static KnownTheme ComputeKnownTheme(DocumentNode node)
		{
			var document = (Document)node;
			if (string.Equals(Themes.LightSfx.StyleSheetText, document.StyleManager.StyleSheetText))
			{
				return KnownTheme.LightSfx;
			}
			if (string.Equals(Themes.DarkSfx.StyleSheetText, document.StyleManager.StyleSheetText))
			{
				return KnownTheme.DarkSfx;
			}
			if (string.Equals(Themes.Light.StyleSheetText, document.StyleManager.StyleSheetText))
			{
				return KnownTheme.Light;
			}
			if (string.Equals(Themes.Dark.StyleSheetText, document.StyleManager.StyleSheetText))
				return KnownTheme.Dark;
			
			return KnownTheme.None;
		}

		private static readonly StatelessDependencyDeclarer KnownThemeTrigger = KnownThemeTriggerImplementation;

		/// <summary>
		/// The known theme depends only on StyleSheetText, so only changes to that property cause
		/// it to be recomputed.
		/// </summary>
		private static Trigger KnownThemeTriggerImplementation(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((Document)node).styleManager, StyleManager.PropertyNames.StyleSheetText);
		}

		private static readonly StatelessDependencyDeclarer StylesTrigger = StylesTriggerImplementation;

		private static Trigger StylesTriggerImplementation(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((Document)node).styleManager, StyleManager.PropertyNames.StyleSheet);
		}

		private static readonly StatelessDependencyDeclarer TooltipStyleTrigger = TooltipStyleTriggerImplementation;

		private static Trigger TooltipStyleTriggerImplementation(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((Document)node).styleManager, StyleManager.PropertyNames.TooltipStyle);
		}
		#endregion

		/// <summary>
		/// Returns false when there is no registry or no factory is registered for the plot type.
		/// Otherwise the factory decides whether it is licensed under the given license manager.
		/// </summary>
		private static bool IsPlotTypeLicensed(PlotType plotType, LicenseManager licenseManager, VisualRegistry? visualRegistry)
		{
			if (visualRegistry is null)
			{
				return false;
			}
			VisualFactory? factory = visualRegistry.LookupFactory(plotType);
			return factory is not null && factory.IsLicensed(licenseManager);
		}

		/// <summary>
		/// The first handler uses a mutable trigger that follows whichever page is the collection's
		/// ActivePage and watches that page's four active references. Switching pages, or changing
		/// a reference on the current page, therefore reruns UpdateActivePageReferences in the
		/// current view.
		/// </summary>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, UpdateActivePageReferences,
				Trigger.CreateMutablePropertyTrigger<Page?>(this.Pages, PageCollection.PropertyNames.ActivePage, page =>
					Trigger.CreatePropertyTrigger(page, Page.PropertyNames.ActiveFilteringSelectionReference,
						Page.PropertyNames.ActiveVisualReference, Page.PropertyNames.ActiveDataTableReference,
						Page.PropertyNames.ActiveMarkingSelectionReference)));
			// The page-change counter handler is registered only if this preference is set at the
			// moment handlers are declared.
			if (Context.GetService<PreferenceManager>().GetPreference<DataOptimizationPreferences>().DropVisualizationMemoryWhenSwitchingPages)
			{
				eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
					UpdatePageNotActiveWhenPageChangedCounter, Trigger.CreatePropertyTrigger(this, PropertyNames.ActivePageReference));
			}
		}

		/// <summary>
		/// Copies the active page and its references onto the document in one internal transaction.
		/// With no active page, all four references are cleared. Otherwise the filtering selection
		/// is copied only when the page has one, so the document keeps its previous filtering
		/// selection, while the other three references are copied even when null.
		/// </summary>
		private void UpdateActivePageReferences(DocumentNode changedNode, PropertyName propertyName)
		{
			this.InternalTransaction(() =>
			{
				Page? activePage = pages.ActivePage;
				activePageReference.Value = activePage;
				if (activePage is null)
				{
					ActiveFilteringSelectionReference = null;
					ActiveVisualReference = null;
					ActiveDataTableReference = null;
					ActiveMarkingSelectionReference = null;
				}
				else
				{
					if (activePage.ActiveFilteringSelectionReference is not null)
					{
						ActiveFilteringSelectionReference = activePage.ActiveFilteringSelectionReference;
					}
					ActiveVisualReference = activePage.ActiveVisualReference;
					ActiveDataTableReference = activePage.ActiveDataTableReference;
					ActiveMarkingSelectionReference = activePage.ActiveMarkingSelectionReference;
				}
			});
		}

		/// <summary>
		/// Increments the counter on every page that is not active in any other view.
		/// DocumentView.ForEach runs the check once per view, and the comparison with thisView
		/// ignores the view that triggered the change. For example, if view 1 switches to page B
		/// while view 2 shows page A, only B is incremented. The counter feeds
		/// GetDropVisualizationMemoryTrigger.
		/// </summary>
		private void UpdatePageNotActiveWhenPageChangedCounter(DocumentNode changedNode, PropertyName propertyName)
		{
			this.InternalTransaction(() =>
			{
				var thisView = DocumentView.Current;
				foreach (var page in PageManager.Pages)
				{
					var pageActiveInAnyOtherView = false;
					DocumentView.ForEach(this, () =>
					{
						if (thisView != DocumentView.Current && ActivePageReference == page)
						{
							pageActiveInAnyOtherView = true;
						}
					});
					if (!pageActiveInAnyOtherView)
					{
						page.PageNotActiveWhenPageChangedCounter++;
					}
				}
			});
		}

		#region Document properties

		/// <summary>
		/// Gets the pages of this instance.
		/// </summary>
		[ApiVersion("2.0")]
		public PageCollection Pages
		{
			// Returns the pages of the visible page manager. Hidden pages are kept separately in
			// HiddenPages.
			[ApiVersion("2.0")]
			get { return PageManager.Pages; }
		}

		/// <summary>
		/// Gets all hidden pages.
		/// </summary>
		internal PageCollection HiddenPages
		{
			get { return hiddenPages.Pages; }
		}

		/// <summary>
		/// Gets or sets the active page.
		/// </summary>
		/// <exception cref="ArgumentNullException">Thrown if value is null.</exception>
		/// <exception cref="ArgumentException">Thrown if value is not attached.</exception>
		public Page ActivePageReference
		{
			// Can return null when no page is active, because UpdateActivePageReferences stores
			// PageCollection.ActivePage as it is.
			[ApiVersion("2.0")]
			get { return activePageReference.Value!; }

			// Validates the page and sets the collection's ActivePage rather than the stored
			// reference; the stored reference then follows through the internal event handler.
			// When called from a running script, the change is also logged as a SetPage action
			// under that script's name.
			[ApiVersion("2.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("ActivePage", value);
				if (!Pages.Contains(value))
					throw new ArgumentException("The page must be part of the collection.", "ActivePage");

				Pages.ActivePage = value;
				ScriptExecutionContext? cx = ScriptExecutionContext.CurrentContext;
				if (cx is not null)
				{
					string scriptName = cx.ScriptName;
					AnalysisApplication.LogAction(AnalysisAction.SetPage, true, value.Title, scriptName, "IronPythonScript");
				}
			}
		}

		/// <summary>
		/// Gets the currently active visual.
		/// </summary>
		public Visual ActiveVisualReference
		{
			[ApiVersion("2.0")]
			get { return activeVisualReference.Value!; }
			// Only UpdateActivePageReferences sets these references, which keeps them in step with
			// the active page.
			private set { activeVisualReference.Value = value; }
		}

		/// <summary>
		/// Gets the currently active filtering selection reference.
		/// </summary>
		public DataFilteringSelection ActiveFilteringSelectionReference
		{
			[ApiVersion("2.0")]
			get { return activeFilteringSelectionReference.Value!; }
			private set { activeFilteringSelectionReference.Value = value; }
		}

		/// <summary>
		/// Gets the currently active markings selection reference.
		/// </summary>
		public DataMarkingSelection ActiveMarkingSelectionReference
		{
			[ApiVersion("2.0")]
			get { return activeMarkingSelectionReference.Value!; }
			private set { activeMarkingSelectionReference.Value = value; }
		}

		/// <summary>
		/// Gets the active table.
		/// </summary>
		public DataTable ActiveDataTableReference
		{
			[ApiVersion("2.0")]
			get { return activeDataTableReference.Value!; }
			private set { activeDataTableReference.Value = value; }
		}

		/// <summary>
		/// Gets the calculations collection
		/// </summary>
		public CalculationCollection Calculations
		{
			[ApiVersion("2.0")]
			get { return calculationExecutions; }
		}

		/// <summary>
		/// Gets the compatibility settings for this document.
		/// </summary>
		public DocumentCompatibility Compatibility
		{
			[ApiVersion("10.8.0")]
			get { return compatibility; }
		}



		/// <summary>
		/// Gets the data manager.
		/// </summary>
		[ApiVersion("2.0")]
		public DataManager Data
		{
			[ApiVersion("2.0")]
			get { return dataManager; }
		}

		/// <summary>
		/// Both data panels are created fresh when the persisted version predates them, version 36
		/// for DataPanel and 58 for the data canvas panel.
		/// </summary>
		internal DataPanel DataPanel => dataPanel;

		internal DataPanel DataCanvasDataPanel => dataCanvasDataPanel;

		internal ExternalActionCollection ExternalActions => externalActions;

		internal DataPropertyContainer DataPropertyContainer
		{
			get { return dataPropertyContainer; }
		}

		/// <summary>
		/// Gets the page manager.
		/// </summary>
		internal PageManager PageManager
		{
			get { return pages; }
		}

		/// <summary>
		/// Gets the filtering schemes.
		/// </summary>
		[ApiVersion("2.0")]
		public FilteringSchemeCollection FilteringSchemes
		{
			[ApiVersion("2.0")]
			get { return filteringSchemeCollection; }
		}

		/// <summary>
		/// Property describing the analysis.
		/// </summary>
		public DocumentProperties Properties
		{
			[ApiVersion("3.1.0")]
			get { return properties; }
		}

		internal DetailsOnDemandPlotCollection DetailsOnDemandPlots
		{
			get { return detailsOnDemandPlots; }
		}

		private readonly Bookmarks.BookmarkManager bookmarkManager;

		internal Bookmarks.BookmarkManager BookmarkManager
		{
			get { return bookmarkManager; }
		}

		internal StyleManager StyleManager
		{
			get { return styleManager; }
		}

		/// <summary>
		/// Gets The collection of saved visualization bookmarks.
		/// </summary>
		[ApiVersion("2.0")]
		public BookmarkCollection Bookmarks
		{
			[ApiVersion("2.0")]
			get { return bookmarkManager.Bookmarks; }
		}

		/// <summary>
		/// Gets the custom nodes tied to this document.
		/// </summary>
		[ApiVersion("2.0")]
		public CustomNodes CustomNodes
		{
			[ApiVersion("2.0")]
			get { return customNodes; }
		}

		/// <summary>
		/// Gets the collection of conditional color templates in this document.
		/// </summary>
		public ColoringTemplateCollection ColoringTemplates
		{
			[ApiVersion("3.1.0")]
			get { return coloringTemplates; }
		}

		internal ModManager ModManager
		{
			get { return modManager; }
		}

		/// <summary>
		/// Gets the script manager. The script manager allow scripts to be registered in the document.
		/// </summary>
		public ScriptManager ScriptManager
		{
			[ApiVersion("3.3.0")]
			get { return scriptManager; }
		}

		/// <summary>
		/// Specifies whether to use light tooltips or not. If this is true, tooltips with dark text on a white background are used.
		/// If this is false, tooltips with light text on a black background are used.
		/// </summary>
		public bool UseLightTooltips
		{
			[ApiVersion("4.0.0")]
			get { return styleManager.TooltipStyle == TooltipStyle.DarkTextOnWhite; }

			[ApiVersion("4.0.0")]
			set { styleManager.TooltipStyle = value ? TooltipStyle.DarkTextOnWhite : TooltipStyle.LightTextOnBlack; }
		}

		internal TooltipStyle TooltipStyle
		{
			get
			{
				return styleManager.TooltipStyle;
			}
			set
			{
				Robustness.ValidateArgumentNotNull("TooltipStyle", value);
				styleManager.TooltipStyle = value;
			}
		}

		internal bool AutoHideTableScrollbars
		{
			get { return autoHideTableScrollbars.Value; }
			set { autoHideTableScrollbars.Value = value; }
		}

		internal bool WebAuthorModeAllowed
		{
			get
			{
				return webAuthorModeAllowed.Value;
			}
		}

		internal bool MultipleViewsEnabled
		{
			get
			{
				return multipleViewsEnabled.Value;
			}
			set
			{
				multipleViewsEnabled.Value = value;
			}
		}

		/// <summary>
		/// Returns null when no visual is active or when the active visual is not a Visualization.
		/// </summary>
		internal Visualization? ActiveVisualization
		{
			get
			{
				Visual? active = ActiveVisualReference;
				return active?.As<Visualization>();
			}
		}

		/// <summary>
		/// Adds a visual of the given type to the active page in one transaction, binds it to the
		/// table and the default marking, and lets it auto-configure. The binding is skipped when
		/// the new visual is not a Visualization.
		/// </summary>
		internal void AddInitialVisualization(TypeIdentifier visualizationTypeIdentifier, DataTable dataTable, string actionLogOrigin)
		{
			Visual? visual = null;
			Transactions.ExecuteTransaction(delegate
			{
				Page? page = ActivePageReference;
				visual = page?.Visuals.AddNew(visualizationTypeIdentifier);

				Visualization? visualization = visual?.As<Visualization>();
				if (visualization is not null)
				{
					visualization.Data.DataTableReference = dataTable;
					visualization.Data.MarkingReference = Data.Markings.DefaultMarkingReference;
					visualization.AutoConfigure();
				}
			});

			// The action is logged after the transaction has completed, outside of it.
			AnalysisApplication.LogAction(AnalysisAction.CreateVisualization, true, visual!.TypeId.Name, visual.Title, actionLogOrigin);
		}

		/// <summary>
		/// Follows the same flow as AddInitialVisualization, but for a mod: the new
		/// ModVisualization references the managed definition. The log entry describes it as "id
		/// version, name", for example "M 2.1, Chart".
		/// </summary>
		internal void AddInitialMod(ManagedModDefinition managedModDefinition, DataTable dataTable, string actionLogOrigin)
		{
			Transactions.ExecuteTransaction(delegate
			{
				ModVisualization modVisualization = ActivePageReference.Visuals.AddNew<ModVisualization>();
				modVisualization.ModReference = managedModDefinition;
				modVisualization.Data.DataTableReference = dataTable;
				modVisualization.Data.MarkingReference = Data.Markings.DefaultMarkingReference;
				modVisualization.AutoConfigure();
			});

			AnalysisApplication.LogAction(AnalysisAction.CreateVisualization, true, VisualTypeIdentifiers.Mod.Name,
				string.Format(CultureInfo.CurrentCulture, "{0} {1}, {2}", managedModDefinition.Id,
					managedModDefinition.ModDefinition.Version, managedModDefinition.ModDefinition.Name), actionLogOrigin);
		}


		internal LoadInfo LoadInfo
		{
			get { return loadInfo; }
		}

		internal KnownTheme CurrentKnownTheme => currentKnownTheme.Value;

		/// <summary>
		/// Returns the current value of the runtime property, which is recomputed from the style
		/// sheet whenever it changes.
		/// </summary>
		internal string StyleSheetHtmlCssJSon => styleSheetHtmlCssJson.Value!;

		#endregion

		/// <summary>
		/// Copies user visualization preferences into the document in one transaction, and does
		/// nothing if no such preference exists. An explicit page navigation mode is mapped onto
		/// the page manager: TitledTabs becomes Tabs and StepByStep becomes Links. Without an
		/// explicit mode, NumberedTabTitles chooses between Tabs and Links. The method also sets
		/// the marking color, tooltip style and scrollbar hiding, and switches to DarkSfx when the
		/// dark theme is preferred, but never switches back to light.
		/// </summary>
		[ApiVersion("2.0")]
		public void ApplyUserPreferences()
		{
			Transactions.ExecuteTransaction(delegate
			{
				PreferenceManager preferenceManager = Context.GetService<PreferenceManager>();
				if (preferenceManager.PreferenceExists<VisualizationPreferences>())
				{
					VisualizationPreferences visualizationPreferences = preferenceManager.GetPreference<VisualizationPreferences>();
					PreferencesPageNavigationMode pageNavigationMode;
					if (visualizationPreferences.TryGetPageNavigationMode(out pageNavigationMode))
					{
						switch (pageNavigationMode)
						{
							case PreferencesPageNavigationMode.TitledTabs:
								PageManager.NavigationMode = PageNavigationMode.Tabs;
								break;
							case PreferencesPageNavigationMode.StepByStep:
								PageManager.NavigationMode = PageNavigationMode.Links;
								break;
							case PreferencesPageNavigationMode.None:
								PageManager.NavigationMode = PageNavigationMode.None;
								break;
							case PreferencesPageNavigationMode.Off:
								PageManager.NavigationMode = PageNavigationMode.Off;
								break;
						}
					}
					else
					{
						PageManager.NavigationMode = visualizationPreferences.NumberedTabTitles
							? PageNavigationMode.Tabs
							: PageNavigationMode.Links;
					}

#pragma warning disable 0612 // 11.4.0
					Data.Markings.DefaultMarkingReference.Color = visualizationPreferences.MarkedColor;
#pragma warning restore 0612 // 11.4.0
					styleManager.TooltipStyle = TooltipStyle.FromName(visualizationPreferences.TooltipStyle);
					AutoHideTableScrollbars = visualizationPreferences.AutoHideTableScrollbars;
					if (visualizationPreferences.UseDarkTheme)
					{
						StyleManager.StyleSheetText = Themes.DarkSfx.StyleSheetText;
					}
				}
			});
		}

		/// <summary>
		/// Applies user preferences first, even when pages already exist. Only an empty document
		/// then gets its filtering schemes configured, an optional cover page and one
		/// auto-configured page.
		/// </summary>
		[ApiVersion("2.0")]
		public void AutoConfigure()
		{
			ApplyUserPreferences();

			//Skip auto configuration if pages already has been added.
			if (Pages.Count > 0)
				return;

			using (Timing.BeginBlock("Document.AutoConfigure"))
			{
				Transactions.ExecuteTransaction(delegate
				{
					VisualizationPreferences preferences =
						 Context.GetService<PreferenceManager>().GetPreference<VisualizationPreferences>();

					FilteringSchemes.AutoConfigure();
					if (preferences.CoverPageVisible)
					{
						// The cover page hides its filter, details-on-demand and data panels. It
						// holds only a text area without a title, filled with the default cover
						// HTML.
						Page coverPage = Pages.AddNew(Resources.PageTitleCoverPage);
						coverPage.AutoConfigure(null);
						coverPage.FilterPanel.Visible = false;
						coverPage.DetailsOnDemandPanel.Visible = false;
						if (coverPage.Panels.TryGetPanel(out DataPanel dataPanel))
						{
							dataPanel.Visible = false;
						}
						Visual tva = coverPage.Visuals.AddNew(VisualTypeIdentifiers.HtmlTextArea);
						tva.ShowTitle = false;
						tva.As<HtmlTextArea>().HtmlContent = Resources.CoverPageDefaultHtml;
					}
					// The regular page comes after the cover page. Clearing the page history
					// afterwards leaves no navigation entries from this setup.
					Pages.AddNew().AutoConfigure(null);
					Pages.ClearPageHistory();
				});
			}
		}

		[ApiVersion("7.5.0")]
		public StyleProperties GetStyle(StyleElement element)
		{
			// Builds the style box path for the element's node within this document and locks it
			// before wrapping it in the returned StyleProperties.
			var box = Visuals.Styles.Box.CreatePath(element.Node, this);
			box.Lock();
			return new StyleProperties(box);
		}

		/// <summary>
		/// Shorthand for BeginTransientTransactionUsingStyleSheet with the LightSfx theme text.
		/// </summary>
		internal IDisposable BeginTransientTransactionUsingLightTheme()
		{
			return this.BeginTransientTransactionUsingStyleSheet(Themes.LightSfx.StyleSheetText);
		}

		/// <summary>
		/// Opens a transient transaction only when none is already open. It returns that
		/// transaction, or null when the caller is already inside one, so disposing the result ends
		/// only a transaction this call began. It then replaces the style sheet with the given text
		/// plus a legend sub-item padding rule and turns custom styles off. Because of the appended
		/// rule, ComputeKnownTheme reports None while this style sheet is in place.
		/// </summary>
		internal IDisposable? BeginTransientTransactionUsingStyleSheet(string styleSheetText)
		{
			IDisposable? transaction = null;
			if (!CommandHistory.IsInsideTransientTransaction())
			{
				transaction = BeginTransientTransaction();
			}
			var styleSheetTextBuilder = new StringBuilder();
			styleSheetTextBuilder.AppendLine(styleSheetText);
			styleSheetTextBuilder
				.AppendLine("legend sub-item { padding-left:3; }");
			StyleManager.StyleSheetText = styleSheetTextBuilder.ToString();
			UseCustomStyles = false;
			return transaction;
		}


		#region IDropVisualizationMemoryTriggerProvider members

		Trigger IDropVisualizationMemoryTriggerProvider.GetDropVisualizationMemoryTrigger()
		{
			// Fires when any Page in the subtree changes its PageNotActiveWhenPageChangedCounter,
			// which UpdatePageNotActiveWhenPageChangedCounter increments.
			return Trigger.CreateSubTreeTrigger(this, typeof(Page), Page.PropertyNames.PageNotActiveWhenPageChangedCounter);
		}

		#endregion

		Trigger ILocaleTriggerProvider.GetLocaleTrigger()
		{
			return Trigger.CreatePropertyTrigger(this, PropertyNames.Locale);
		}

		/// <summary>
		/// Runs the operation as a progress-or-subtask call when already on the application thread,
		/// and with asynchronous progress from any other thread.
		/// </summary>
		private static void ExecuteWithBackgroundProgress(ApplicationThread applicationThread,
			ProgressService progressService, string title, ProgressOperation operation)
		{
			if (applicationThread.IsCurrentThreadApplicationThread)
			{
				progressService.ExecuteWithProgressOrSubtask(title, string.Empty, operation);
			}
			else
			{
				progressService.ExecuteWithAsynchronousProgress(title, string.Empty, null, operation);
			}
		}

		/// <summary>
		/// Reads the containerization preferences on the calling thread. It then scans a snapshot
		/// of the document on a worker thread for untrusted scripts and untrusted signed entities.
		/// A warning notification is added only when at least one item of either kind is found.
		/// </summary>
		internal void NotifyAboutUntrustedContent()
		{
			bool assumeDaldatroIsContainerized;
			bool assumePythonIsContainerized;
			bool assumeRIsContainerized;
			{
				DataFunctionPreferences dataFunctionPreferences = this.RequireService<PreferenceManager>().GetPreference<DataFunctionPreferences>();
				assumeDaldatroIsContainerized = dataFunctionPreferences.AssumeDaldatroIsContainerized;
				assumePythonIsContainerized = dataFunctionPreferences.AssumePythonIsContainerized;
				assumeRIsContainerized = dataFunctionPreferences.AssumeRIsContainerized;
			}
			var applicationThread = this.RequireService<ApplicationThread>();
			var progressService = this.RequireService<ProgressService>();
			var notificationService = this.RequireService<NotificationService>();
			applicationThread.ExecuteOnWorkerThread("Script Trust", () =>
			{
				using (var snapshot = Snapshot<Document>.Create(this))
				{
					// Without a snapshot nothing is checked and no notification is raised.
					if (snapshot is null)
						return;
					snapshot.Read(documentSnapshot =>
					{
						IApprovedScriptTrustIdentity[]? untrustedScripts = null;
						ExecuteWithBackgroundProgress(applicationThread, progressService,
							Resources.UntrustedScriptsProgress, () =>
							{
								// Scripts in a language assumed to be containerized are never
								// reported, and neither are custom queries. Any other script is
								// reported unless it is approved or trusted.
								untrustedScripts = documentSnapshot.GetAllScripts(true, true).
								Where(s =>
								{
									if (((IScriptTrustIdentity)s).IsDaldatroScript && assumeDaldatroIsContainerized)
										return false;
									if (((IScriptTrustIdentity)s).IsPythonScript && assumePythonIsContainerized)
										return false;
									if (((IScriptTrustIdentity)s).IsRScript && assumeRIsContainerized)
										return false;
									if (((IScriptTrustIdentity)s).ScriptType == ScriptTrustService.ScriptType.CustomQuery)
										return false;
									return !s.IsApprovedOrTrusted();

								}).ToArray();
							});
						var untrustedContent = untrustedScripts ?? Array.Empty<IApprovedScriptTrustIdentity>();

						ISignedEntity[] untrustedSignedEntities = Array.Empty<ISignedEntity>();
						// Signed entities are checked only when the snapshot provides a signature
						// trust service; otherwise none are reported.
						SignatureTrustService? signatureTrustService = documentSnapshot.GetService<SignatureTrustService>();
						if (signatureTrustService is not null)
						{
							untrustedSignedEntities = documentSnapshot.GetSignedEntities().Where(se =>
								!se.SignatureInfo.IsTrusted(signatureTrustService)).ToArray();
						}

						if (untrustedContent.Length + untrustedSignedEntities.Length == 0)
							return;

						notificationService.AddNotification(NotificationType.Warning,
							new UntrustedScriptsWarning(untrustedContent, untrustedSignedEntities));
					});
				}
			});
		}

		/// <summary>
		/// Returns the node that the snapshot multiplexor currently exposes for this document, but
		/// only in the attached, frozen or shared states. In any other state, or without a
		/// multiplexor, it returns null.
		/// </summary>
		internal Document? UnsafeGetCurrentNode()
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
				case InternalNodeState.RuntimeAttached:
				case InternalNodeState.Frozen:
				case InternalNodeState.Shared:
				case InternalNodeState.SharedRuntimeAttached:
				case InternalNodeState.SharedFrozen:
					var snapshotMultiplexor = GetSnapshotMultiplexorUnsafe();
					return (Document?)snapshotMultiplexor?.GetNode();
			}
			return null;
		}

		/// <summary>
		/// Lazily yields the registered scripts first, then the custom queries of data connections,
		/// and finally the data function scripts when includeDataFunctions is true. Linked
		/// connections are skipped unless includeLinked is true. Being an iterator, it reads the
		/// document only during enumeration.
		/// </summary>
		internal IEnumerable<IApprovedScriptTrustIdentity> GetAllScripts(bool includeLinked, bool includeDataFunctions)
		{
			foreach (ScriptDefinition scriptDefinition in ScriptManager.GetScripts())
			{
				yield return scriptDefinition.AsScript();
			}

			foreach (ManagedDataConnection dataConnection in Data.ManagedDataAccessPlan.DataConnections!)
			{
				if (includeLinked || !dataConnection.IsLinked)
				{
					foreach (SerializableDataTableSchema? customQuery in dataConnection.ManagedDataConnectionLink.CustomQueries!)
					{
						string script = customQuery.DataTableSchema.CustomQuery;
						string scriptName = customQuery.DataTableSchema.DisplayName;
						// Custom queries carry ScriptType.CustomQuery. NotifyAboutUntrustedContent
						// filters that type out.
						var truster = new DefaultScriptTruster(script, scriptName, ScriptTrustService.ScriptType.CustomQuery, customQuery.DataTableSchema.CustomQueryApprovedStamp);
						yield return truster;
					}
				}
			}

			if (includeDataFunctions)
			{
				foreach (var dataFunctionScript in GetDataFunctionScripts())
				{
					yield return dataFunctionScript.Identity;
				}
			}
		}

		/// <summary>
		/// Gathers expression functions, data function implementations and the data function
		/// transformations found in every operation of each table's source view. Transformations
		/// are added together with their owning operation. Union joins the two lists and drops
		/// items that compare equal.
		/// </summary>
		internal IEnumerable<IManagedScript> GetDataFunctionScripts()
		{
			var expressionFunctions = new List<IManagedScript>();
			Data!.ExpressionFunctions.ForEachNodeInSubTree<DataFunctionExpressionFunctionNode>(ef => expressionFunctions.Add(new LocatedExpressionFunctionWrapper(ef)));
			var dataFunctions = new ApprovableDataFunctionCollection();
			Data.DataFunctions.ForEachNodeInSubTree<DataFunctionImpl>(dfi => dataFunctions.AddScript(dfi));
			foreach (DataTable dataTable in Data.Tables)
			{
				var op = dataTable.GenerateSourceView();
				foreach (var operation in op.GetAllOperations<DataOperation>())
				{
					if (operation is IHasTransformations hasTransformations)
					{
						foreach (var transformation in hasTransformations.GetTransformations().OfType<DataFunctionTransformation>())
						{
							dataFunctions.AddScript(transformation, operation);
						}
					}
				}
			}

			return expressionFunctions.Union(dataFunctions.Items);
		}

		// IDataFunctionFinder members:
		IEnumerable<IApprovedScriptTrustIdentity> IDataFunctionsFinder.GetDefinitionsWithSameHash(DataFunctionDefinition dataFunction)
		{
			// Yields the identity of every data function script whose trust approval hash equals
			// the given definition's hash. The script list is rebuilt from the document on each
			// enumeration.
			foreach (var script in this.GetDataFunctionScripts())
			{
				if (script.TrustApproval.Hash == dataFunction.TrustApproval.Hash)
					yield return script.Identity;
			}
		}

		/// <summary>
		/// Sets the style sheet text to one of the four built-in themes and turns custom styles
		/// off, all in one transaction. KnownTheme.None, or any other value, throws
		/// ArgumentException.
		/// </summary>
		internal void SetTheme(KnownTheme theme)
		{
			Transactions.ExecuteTransaction(delegate
			{
				if (theme == KnownTheme.LightSfx)
				{
					styleManager.StyleSheetText = Themes.LightSfx.StyleSheetText;
					UseCustomStyles = false;
				}
				else if (theme == KnownTheme.Light)
				{
					styleManager.StyleSheetText = Themes.Light.StyleSheetText;
					UseCustomStyles = false;
				}
				else if (theme == KnownTheme.Dark)
				{
					styleManager.StyleSheetText = Themes.Dark.StyleSheetText;
					UseCustomStyles = false;
				}
				else if (theme == KnownTheme.DarkSfx)
				{
					styleManager.StyleSheetText = Themes.DarkSfx.StyleSheetText;
					UseCustomStyles = false;
				}
				else
				{
					throw new ArgumentException("Cannot set theme to unknown type.");
				}
			});
		}

		internal bool IsThemeActive(KnownTheme theme)
		{
			// True only when custom styles are off and the style sheet text matches the theme
			// exactly. For example, asking for None returns true whenever the text is unrecognized
			// and custom styles are off.
			return !UseCustomStyles && theme == CurrentKnownTheme;
		}

		/// <summary>
		/// Answers service lookups from this document's own children and interfaces before
		/// deferring to the base node. The active filtering provider and the document properties
		/// provider are new wrapper objects on each call; all other answers are the same instances
		/// every time.
		/// </summary>
		protected override object? GetService(Type serviceType)
		{
			if (serviceType == typeof(Document))
			{
				return this;
			}
			if (serviceType == typeof(DocumentCompatibility) || serviceType == typeof(IDocumentCompatibility))
			{
				return compatibility;
			}
			if (serviceType == typeof(LoadInfo))
			{
				return loadInfo;
			}
			if (serviceType == typeof(DataManager))
			{
				return dataManager;
			}
			if (serviceType == typeof(DetailsOnDemandPlotCollection))
			{
				return DetailsOnDemandPlots;
			}
			if (serviceType == typeof(Bookmarks.BookmarkManager))
			{
				return BookmarkManager;
			}
			if (serviceType == typeof(FilteringSchemeCollection))
			{
				return FilteringSchemes;
			}
			if (serviceType == typeof(PageManager))
			{
				return this.PageManager;
			}
			if (serviceType == typeof(IActiveFilteringProvider))
			{
				return new DocumentActiveFilteringProvider(this);
			}
			if (serviceType == typeof(IDataPropertyRegistry))
			{
				return Data.Properties;
			}
			if (serviceType == typeof(IDocumentPropertiesProvider))
			{
				return new DocumentPropertiesProvider(this);
			}
			if (serviceType == typeof(ColoringTemplateCollection))
			{
				return ColoringTemplates;
			}
			if (serviceType == typeof(StyleManager))
			{
				return StyleManager;
			}
			if (serviceType == typeof(IDropVisualizationMemoryTriggerProvider))
			{
				return this;
			}
			if (serviceType == typeof(ILocaleTriggerProvider))
			{
				return this;
			}
			if (serviceType == typeof(IStyleSheetProvider))
			{
				return this;
			}

			return base.GetService(serviceType);
		}

		internal override IPropertyMonitor<T> GetAmbientProperty<T>(AmbientPropertyName ambientPropertyName)
		{
			// Descendants resolve the ambient page by monitoring this document's
			// ActivePageReference. Other ambient properties go to the base implementation.
			if (ambientPropertyName == VisualsAmbientPropertyNames.AmbientPage)
				return PropertyMonitor.CreatePropertyMonitor<T>(this, PropertyNames.ActivePageReference);
			return base.GetAmbientProperty<T>(ambientPropertyName);
		}


		#region XML Serialization

		/// <summary>
		/// Restores the document from a stream. Each child is read only if the persisted version
		/// includes it; otherwise it gets the same default as the normal constructor. In-memory
		/// serialization additionally carries the locale and hidden pages. A new child therefore
		/// needs both a version check here and a matching write in GetObjectData.
		/// </summary>
		private Document(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The locale travels only in non-persistence serialization. A document loaded from
			// persisted form takes the current thread culture.
			if (!context.IsPersistenceSerialization())
			{
				DeserializeProperty(info, context, PropertyNames.Locale, out locale);
			}
			else
			{
				CreateProperty(PropertyNames.Locale, out locale, Thread.CurrentThread.CurrentCulture.Name);
			}

			PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(Document));
			// Documents before major version 6 stored none of these five children, so they are
			// created empty. The style manager is read only from version 9 on.
			if (persistedVersion.MajorVersion < 6)
			{
				CreateReadOnlyProperty(PrivatePropertyNames.ScriptManager, new ScriptManager(), out scriptManager);
				CreateReadOnlyProperty(PrivatePropertyNames.DataPropertyContainer,
					new SingleInstanceDataPropertyContainer<Document>(this), out dataPropertyContainer);
				CreateReadOnlyProperty(PrivatePropertyNames.Properties, new DocumentProperties(), out properties);
				CreateReadOnlyProperty(PrivatePropertyNames.ColoringTemplates, new ColoringTemplateCollection(), out coloringTemplates);
				CreateReadOnlyProperty(PrivatePropertyNames.StyleManager, new StyleManager(), out styleManager);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ScriptManager, out scriptManager);
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataPropertyContainer, out dataPropertyContainer);
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Properties, out properties);
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColoringTemplates, out coloringTemplates);
				if (persistedVersion.MajorVersion < 9)
				{
					CreateReadOnlyProperty(PrivatePropertyNames.StyleManager, new StyleManager(), out styleManager);
				}
				else
				{
					DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.StyleManager, out styleManager);
				}
			}

			// Documents persisted before major version 15 are switched to the Light theme once the
			// whole graph is deserialized, which replaces the style sheet text that was read.
			if (persistedVersion.MajorVersion < 15)
			{
				DeserializationContext.AddPostDeserializationCallback(context, () =>
				{
					StyleManager.StyleSheetText = Themes.Light.StyleSheetText;
				});

			}
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataManager, out dataManager);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Pages, out pages);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.FilteringSchemes, out filteringSchemeCollection);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CalculationExecutions,
				out calculationExecutions);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CustomNodes, out customNodes);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DetailsOnDemandPlots,
				out detailsOnDemandPlots);

			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.BookmarkManager, out bookmarkManager);

			DeserializeProperty(info, context, PropertyNames.ActivePageReference, out activePageReference);
			DeserializeProperty(info, context, PropertyNames.ActiveVisualReference, out activeVisualReference);
			DeserializeProperty(info, context, PropertyNames.ActiveFilteringSelectionReference, out activeFilteringSelectionReference);
			DeserializeProperty(info, context, PropertyNames.ActiveMarkingSelectionReference, out activeMarkingSelectionReference);

			DeserializeProperty(info, context, PropertyNames.ActiveDataTableReference, out activeDataTableReference);

			if (persistedVersion.MajorVersion < 10)
			{
				CreateProperty(PropertyNames.AutoHideTableScrollbars, out autoHideTableScrollbars, true);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.AutoHideTableScrollbars, out autoHideTableScrollbars);
			}

			if (persistedVersion.MajorVersion < 13)
			{
				CreateProperty(PropertyNames.WebAuthorModeAllowed, out webAuthorModeAllowed, true);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.WebAuthorModeAllowed, out webAuthorModeAllowed);
			}


			// LoadInfo is read from version 14 on and created fresh before that.
			if (persistedVersion.IsLessThan(14, 0))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.LoadInfo, new LoadInfo(), out loadInfo);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LoadInfo, out loadInfo);
			}

			// Hidden pages are never persisted, so they survive only in-memory serialization.
			if (context.IsPersistenceSerialization())
			{
				CreateReadOnlyProperty(PrivatePropertyNames.HiddenPages, new PageManager(), out hiddenPages);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.HiddenPages, out hiddenPages);
			}

#pragma warning disable 612
			// A persisted theme other than None is reapplied after deserialization unless custom
			// styles are on. Reapplying replaces the stored style sheet text with the built-in
			// theme text.
			if (context.IsPersistenceSerialization() && HasSerializedProperty(info, PropertyNames.KnownTheme))
			{
				DeserializeReadOnlyProperty(info, context, PropertyNames.KnownTheme, out KnownTheme theme);
				if (theme != KnownTheme.None)
				{
					DeserializationContext.AddPostDeserializationCallback(context, () =>
					{
						if (!UseCustomStyles)
						{
							SetTheme(theme);
						}
					});
				}
			}
#pragma warning restore 612

			if (persistedVersion.IsLessThan(18, 0))
			{
				CreateProperty(PropertyNames.CustomStylesJson, out customStylesJson, string.Empty);
				CreateProperty(PropertyNames.UseCustomStyles, out useCustomStyles, false);
			}
			else
			{
				// Persistence stores custom styles as an embedded resource. Its stream is read
				// fully, the base theme is adjusted, and the value is assigned only after
				// deserialization finishes.
				if (context.IsPersistenceSerialization())
				{
					CreateProperty(PropertyNames.CustomStylesJson, out customStylesJson, string.Empty);
					var embeddedStylesResource = (EmbeddedResource)info.GetValue(PropertyNames.CustomStylesJson.Internals.Name, typeof(EmbeddedResource))!;
					var json = string.Empty;
					using (Stream stream = embeddedStylesResource.OpenAndClear())
					{
						using (var reader = new StreamReader(stream))
						{
							json = reader.ReadToEnd();
						}
					}

					// From version 36, GetObjectData writes the Sfx name under baseThemeSfx and a
					// classic name under baseTheme. This call puts the Sfx name back into
					// baseTheme.
					if (persistedVersion.IsGreaterThanOrEqual(36, 0))
					{
						json = TryUpdateBaseThemeWithSfxBaseTheme(json);
					}

					// A general section that still has no base theme gets one: LightSfx for
					// version 36 or later, Light for earlier versions. For example, a version 40
					// file whose general bundle lacks baseTheme is given LightSfx.
					if (JsonBundle.TryDeserialize(json, out JsonBundle? bundle))
					{
						var sfxBaseTheme = bundle.GetBundle(CustomStylesKeys.General);
						if (sfxBaseTheme is not null && string.IsNullOrEmpty(sfxBaseTheme.GetString(CustomStylesKeys.BaseTheme)))
						{
							sfxBaseTheme[CustomStylesKeys.BaseTheme] = persistedVersion.IsGreaterThanOrEqual(36, 0)
								? Themes.LightSfx.Name
								: Themes.Light.Name;
							json = bundle.ToJson();
						}
					}

					// The callback captures the adjusted json and assigns it after
					// deserialization, replacing the empty value the property was just created
					// with.
					DeserializationContext.AddPostDeserializationCallback(context, () =>
					{
						this.customStylesJson.Value = json;
					});
				}
				else
				{
					DeserializeProperty(info, context, PropertyNames.CustomStylesJson, out customStylesJson);
				}
				DeserializeProperty(info, context, PropertyNames.UseCustomStyles, out useCustomStyles);
			}

			// Each later child follows the same pattern: it gets the constructor default when the
			// stored version predates it, and is read otherwise.
			if (persistedVersion.IsLessThan(21, 0))
			{
				CreateProperty(PropertyNames.MultipleViewsEnabled, out multipleViewsEnabled, true);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.MultipleViewsEnabled, out multipleViewsEnabled);
			}

			if (persistedVersion.IsLessThan(33, 0))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.PreparedExportReports, new PreparedExportReportCollection(), out preparedExportReports);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PreparedExportReports, out preparedExportReports);
			}
			if (persistedVersion.IsLessThan(36, 0))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.DataPanel, new DataPanel(), out dataPanel);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataPanel, out dataPanel);
			}

			if (persistedVersion.IsLessThan(44, 0))
			{
				// Documents persisted before version 44 get DocumentCompatibility(true), unlike
				// new documents.
				CreateReadOnlyProperty(PrivatePropertyNames.Compatibility, new DocumentCompatibility(true), out compatibility);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Compatibility, out compatibility);
			}

			if (persistedVersion.IsLessThan(47, 0))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.ModManager, new ModManager(), out modManager);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ModManager, out modManager);
			}

			if (persistedVersion.IsLessThan(56, 0))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.ExternalActions, new ExternalActionCollection(), out externalActions);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ExternalActions, out externalActions);
			}

			if (persistedVersion.IsLessThan(58, 0))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.DataCanvasDataPanel, new DataCanvasDataPanel(), out dataCanvasDataPanel);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataCanvasDataPanel, out dataCanvasDataPanel);
			}

			// As in the default constructor, the runtime properties are registered last.
			InitRuntimeNodes(out currentKnownTheme, out styleSheetHtmlCssJson);
		}


		/// <summary>
		/// Writes the document's children and properties. The locale and hidden pages are written
		/// only outside persistence serialization. Children added at a later version are written
		/// only when the persisting version is at least that version, which matches the checks in
		/// the deserialization constructor.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			if (!context.IsPersistenceSerialization())
			{
				SerializeProperty(info, context, locale);
			}

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataManager, dataManager);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Pages, pages);

			if (!context.IsPersistenceSerialization())
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.HiddenPages, hiddenPages);
			}

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.FilteringSchemes, filteringSchemeCollection);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CalculationExecutions, calculationExecutions);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CustomNodes, customNodes);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DetailsOnDemandPlots, detailsOnDemandPlots);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.BookmarkManager, bookmarkManager);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ScriptManager, scriptManager);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataPropertyContainer, dataPropertyContainer);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Properties, properties);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColoringTemplates, coloringTemplates);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.StyleManager, styleManager);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LoadInfo, loadInfo);

			SerializeProperty(info, context, activePageReference);
			SerializeProperty(info, context, activeVisualReference);
			SerializeProperty(info, context, activeFilteringSelectionReference);
			SerializeProperty(info, context, activeMarkingSelectionReference);
			SerializeProperty(info, context, activeDataTableReference);
			SerializeProperty(info, context, autoHideTableScrollbars);
			SerializeProperty(info, context, webAuthorModeAllowed);
			SerializeProperty(info, context, multipleViewsEnabled);

			PersistenceVersionAttribute persistingVersion = context.GetPersistingVersion();

			// The persisting version is read from the streaming context, so writing for a lower
			// version leaves out children that version cannot hold.
			if (persistingVersion.IsGreaterThanOrEqual(33, 0))
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PreparedExportReports, preparedExportReports);
			}
			if (persistingVersion.IsGreaterThanOrEqual(36,0))
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataPanel, dataPanel);
			}
			if (persistingVersion.IsGreaterThanOrEqual(47, 0))
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ModManager, modManager);
			}
			if (persistingVersion.IsGreaterThanOrEqual(44, 0))
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Compatibility, compatibility);
			}
			if (persistingVersion.IsGreaterThanOrEqual(56, 0))
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ExternalActions, externalActions);
			}
			if (persistingVersion.IsGreaterThanOrEqual(58, 0))
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataCanvasDataPanel, dataCanvasDataPanel);
			}

			SerializeProperty(info, context, useCustomStyles);

			// For persistence, the general section keeps the Sfx name under baseThemeSfx and a
			// classic name under baseTheme, and the text is then written as an embedded resource
			// through a callback. TryUpdateBaseThemeWithSfxBaseTheme undoes this on load. For
			// example, a DarkSfx base theme is saved with Dark's name under baseTheme and
			// DarkSfx's name under baseThemeSfx.
			if (context.IsPersistenceSerialization())
			{
				var customStylesJson = CustomStylesJson;

				// keep the Sfx base theme separately and persist its classic equivalent as the base theme
				if (JsonBundle.TryDeserialize(customStylesJson, out JsonBundle? bundle))
				{
					var sfxBaseTheme = bundle.GetBundle(CustomStylesKeys.General);
					if (sfxBaseTheme is not null)
					{
						var baseSfxTheme = sfxBaseTheme.GetString(CustomStylesKeys.BaseTheme);
						// Whenever the general section exists, baseThemeSfx is set from the
						// current base theme, even when that theme is not an Sfx theme. Only the
						// two Sfx names are mapped to classic counterparts.
						sfxBaseTheme[CustomStylesKeys.BaseThemeSfx] = baseSfxTheme;

						if (Themes.DarkSfx.Name.EqualsOrdinal(baseSfxTheme))
						{
							sfxBaseTheme[CustomStylesKeys.BaseTheme] = Themes.Dark.Name;
						}
						else if (Themes.LightSfx.Name.EqualsOrdinal(baseSfxTheme))
						{
							sfxBaseTheme[CustomStylesKeys.BaseTheme] = Themes.Light.Name;
						}

						customStylesJson = bundle.ToJson();
					}
				}

				// Called later with the resource stream. It flushes the writer without disposing
				// it, so the stream itself is not closed here.
				void SerializeCustomStyles(Stream stream)
				{
					var writer = new StreamWriter(stream);
					writer.Write(customStylesJson);
					writer.Flush();
				}

				var embeddedStylesResource =
					new EmbeddedResource(Document.CustomThemeEmbeddedResourceName, SerializeCustomStyles, this.DocumentNodeId.ToString());
				info.AddValue(PropertyNames.CustomStylesJson.Internals.Name, embeddedStylesResource, typeof(EmbeddedResource));
			}
			else
			{
				SerializeProperty(info, context, customStylesJson);
			}

#pragma warning disable 612
			// Persists the current known theme. When writing a version before 36, LightSfx is
			// mapped to Light and DarkSfx to Dark.
			if (context.IsPersistenceSerialization())
			{
				KnownTheme theme = CurrentKnownTheme;
				if (persistingVersion.IsLessThan(36, 0))
				{
					if (theme == KnownTheme.LightSfx)
					{
						theme = KnownTheme.Light;
					}
					else if (theme == KnownTheme.DarkSfx)
					{
						theme = KnownTheme.Dark;
					}
				}

				SerializeReadOnlyProperty(info, context, PropertyNames.KnownTheme, theme);
			}
#pragma warning restore 612
		}
#endregion

		#region Document formatter

		/// <summary>
		/// Builds a readable location path from the outermost owner down to the node. It recurses
		/// into each owner before appending the node's own label and joins labels with " &gt;&gt;
		/// "; nodes without a label add nothing. For example, a calculated column Profit in table
		/// Sales gives "Table 'Sales' &gt;&gt; Calculated Column 'Profit'" when no other owner on
		/// the way has a label.
		/// </summary>
		internal static string? GetLocationDescription(Node targetNode)
		{
			StringBuilder buf = new StringBuilder();
			bool invalidPath = false;

			void BuildPath(Node? node)
			{
				if (node is null)
				{
					return;
				}

				if (node is PlotDataModel)
				{
					invalidPath = true; // Objects in the old data model are not located in the document
					return;
				}

				BuildPath((((IDocumentNodeOwner)(node.NodeInternals)).Owner) as Node);

				string? s = null;
				// The checks run in order and the first match wins, so the calculated and
				// hierarchy producers are labelled before the general DataColumnProducer case can
				// match them.
				if (node is Axis axis)
				{
					s = "Axis '" + axis.Name + "'";
				}
				else if (node is ExpressionColumn expressionColumn)
				{
					s = "ExpressionColumn '" + expressionColumn.DisplayName + "'";
				}
				else if (node is VisualizationData)
				{
					s = "Visualization Data Where Clause";
				}
				else if (node is CalculatedColumnProducer c)
				{
					string columnName = c.Context.GetAncestor<DataColumn>()?.Name ?? string.Empty;
					s = "Calculated Column '" + columnName + "'";
				}
				else if (node is HierarchyColumnProducer h)
				{
					string columnName = h.Context.GetAncestor<DataColumn>()?.Name ?? string.Empty;
					s = "HierarchyColumnProducer '" + columnName + "'";
				}
				else if (node is ErrorBars)
				{
					s = "Error Bars";
				}
				else if (node is Visual visual)
				{
					s = "Visual '" + visual.Title + "'";
				}
				else if (node is Page page)
				{
					s = "Page '" + page.Title + "'";
				}
				else if (node is FittingModel fittingModel)
				{
					s = node.GetType().Name + " '" + fittingModel.DisplayName + "'";
				}
				else if (node is DataTable dataTable)
				{
					s = "Table '" + dataTable.Name + "'";
				}
				else if (node is DataColumnProducer dataColumnProducer)
				{
					s = dataColumnProducer.GetType().Name;
				}
				else if (node is DataFunctionImpl dfi)
				{
					s = "Data Function '" + dfi.Name + "'";
				}

				if (!string.IsNullOrEmpty(s))
				{
					if (buf.Length > 0)
					{
						buf.Append(" >> ");
					}

					buf.Append(s);
				}
			}

			BuildPath(targetNode);
			// A PlotDataModel anywhere on the owner chain makes the result null, whatever labels
			// were collected.
			return invalidPath ? null : buf.ToString();
		}

		#endregion

		/// <summary>
		/// Identifies this container owner as the document class, with a fixed GUID and no
		/// overrides.
		/// </summary>
		Elteno.Dxp.Data.DataPropertyClass IDataPropertyContainerOwner.DataPropertyClass => Elteno.Dxp.Data.DataPropertyClass.Document;
		Guid IDataPropertyContainerOwner.OwnerIdentifier => propertyContainerId;
		DataPropertyContainerOverrides IDataPropertyContainerOwner.Overrides => DataPropertyContainerOverrides.None;

		/// <summary>
		/// A fixed identifier that every document returns as its OwnerIdentifier.
		/// </summary>
		private static readonly Guid propertyContainerId = new Guid("39034C4A-D908-4362-B738-8F5FF5F28E3A");


		#region Custom styles

		internal string CustomStylesJson
		{
			get { return customStylesJson.Value!; }
			set { customStylesJson.Value = value; }
		}

		/// <summary>
		/// Keys used inside the custom styles JSON. The general section holds the base theme, its
		/// Sfx counterpart and the general style values.
		/// </summary>
		internal static class CustomStylesKeys
		{
			public const string General = "general";
			public const string BaseTheme = "baseTheme";
			public const string BaseThemeSfx = "baseThemeSfx";
		}

		/// <summary>
		/// Any non-empty JSON counts as present, even when it would not parse.
		/// </summary>
		internal bool HasCustomStyles => !string.IsNullOrEmpty(CustomStylesJson);

		/// <summary>
		/// Copies general.baseThemeSfx into general.baseTheme when that value is present and
		/// non-empty, then returns the bundle serialized again. Text that does not parse as a
		/// bundle is returned unchanged. Without a baseThemeSfx value the text is still serialized
		/// again from the bundle.
		/// </summary>
		internal static string TryUpdateBaseThemeWithSfxBaseTheme(string customStylesJson)
		{
			if (JsonBundle.TryDeserialize(customStylesJson, out JsonBundle? bundle))
			{
				JsonBundle? sfxBaseTheme = bundle.GetBundle(CustomStylesKeys.General);
				string? baseSfxTheme = sfxBaseTheme?.GetString(CustomStylesKeys.BaseThemeSfx);
				if (!string.IsNullOrEmpty(baseSfxTheme))
				{
					sfxBaseTheme![CustomStylesKeys.BaseTheme] = baseSfxTheme;
				}
				return bundle.ToJson();
			}

			return customStylesJson;
		}

		/// <summary>
		/// Setting the same value does nothing. Turning the flag off simply clears it. Turning it
		/// on runs in one transaction and, when no JSON exists yet, first seeds a general section
		/// naming the current known theme as base theme, or LightSfx when the theme is None. With
		/// Dark active and empty JSON, for instance, the seed's baseTheme is the enum name Dark.
		/// </summary>
		internal bool UseCustomStyles
		{
			get { return useCustomStyles.Value; }
			set
			{
				if (useCustomStyles.Value == value)
				{
					return;
				}

				if (!value) // turn it off
				{
					useCustomStyles.Value = false;
				}
				else // turn on
				{
					Transactions.ExecuteTransaction(() =>
					{
						if (!HasCustomStyles)
						{
							// provide defaults
							KnownTheme theme = CurrentKnownTheme;
							if (theme == KnownTheme.None)
							{
								theme = KnownTheme.LightSfx;
							}

							JsonBundle bundle = new JsonBundle();

							JsonBundle general = new JsonBundle();
							general[CustomStylesKeys.BaseTheme] = theme.ToString();

							bundle.Add(CustomStylesKeys.General, general);

							CustomStylesJson = bundle.ToJson();
						}

						useCustomStyles.Value = true;
					});
				}
			}
		}

		/// <summary>
		/// Returns an empty string when custom styles are off, when the JSON does not parse, or
		/// when it has no general section. Otherwise it starts from the base theme's full style
		/// sheet text, falling back to LightSfx for an unknown theme name, and appends the
		/// generated variables and rules after it.
		/// </summary>
		internal string GetCustomStyleSheetText()
		{
			var builder = new StringBuilder();
			if (!UseCustomStyles)
			{
				return string.Empty;
			}

			if (!JsonBundle.TryDeserialize(CustomStylesJson, out JsonBundle? customStyles))
			{
				return string.Empty;
			}

			JsonBundle? general = customStyles.GetBundle(CustomStylesKeys.General);
			if (general is null)
			{
				return string.Empty;
			}

			Theme baseTheme = Themes.GetTheme(general.GetString(CustomStylesKeys.BaseTheme)) ?? Themes.LightSfx;
			builder.AppendLine(baseTheme.StyleSheetText);
			GetCustomStylesAsStyleSheet(customStyles, builder);
			return builder.ToString();
		}

		private static string GetClassFromNode(INode? node)
		{
			// Joins node names from the root down to this node with spaces; parent "a" with child
			// "b" gives "a b", and null gives an empty string.
			return node is null ? string.Empty : $"{GetClassFromNode(node.Parent)} {node.Name}".Trim();
		}

		Trigger IStyleSheetProvider.GetStyleSheetTrigger()
		{
			// The generated style sheet depends only on the custom styles JSON and the flag, so
			// this trigger watches just those two properties.
			return Trigger.CreatePropertyTrigger(this, PropertyNames.CustomStylesJson, PropertyNames.UseCustomStyles);
		}

		string? IStyleSheetProvider.GetStyleSheetText()
		{
			return GetCustomStyleSheetText();
		}

		/// <summary>
		/// Provides all distinct fonts in use.
		/// </summary>
		internal IEnumerable<string> GetAllCustomStyleFonts()
		{
			// Yields each distinct font family once, first from the general section and then from
			// each rule's box, in that order. Invalid JSON yields nothing. The HashSet compares
			// names case-sensitively.
			if (!JsonBundle.TryDeserialize(CustomStylesJson, out JsonBundle? customStyles))
				yield break;
			HashSet<string> fonts = new HashSet<string>();
			JsonBundle? general = customStyles.GetBundle(CustomStylesKeys.General);
			if ((general is not null) && general.TryGet("font-family", out string? fontFamily))
			{
				if (!fonts.Contains(fontFamily))
				{
					fonts.Add(fontFamily);
					yield return fontFamily;
				}
			}
			IEnumerable<JsonBundle>? rules = customStyles.GetBundles("rules");
			IEnumerable<JsonBundle> boxes = rules?.Select(b => b.GetBundle("box")) ?? Array.Empty<JsonBundle>();
			foreach (JsonBundle box in boxes)
			{
				if (box.TryGet("font-family", out string? style))
				{
					if (!fonts.Contains(style))
					{
						fonts.Add(style);
						yield return style;
					}
				}
			}
		}

		/// <summary>
		/// Converts the custom styles JSON to style sheet text. Variables from the general section
		/// come first, then one rule block per entry in rules, and finally page navigation colors
		/// derived from the visualization area or visual background.
		/// </summary>
		internal static void GetCustomStylesAsStyleSheet(JsonBundle customStyles, StringBuilder builder)
		{
			JsonBundle? generalBundle = customStyles.GetBundle(CustomStylesKeys.General);
			if (generalBundle is not null)
			{
				string baseColorString = generalBundle.GetString("baseColor");
				if (!string.IsNullOrEmpty(baseColorString))
				{
					// Only the base color's hue and saturation are emitted, as the $h and $s
					// variables; its lightness is discarded.
					ColorInfo.ColorConverter.RgbToHsl(ColorInfo.FromCssColor(baseColorString), out float baseHue, out float baseSaturation, out float _);
					builder.AppendFormat(CultureInfo.InvariantCulture, "$h = {0}\r\n;$s = {1};\r\n", baseHue, baseSaturation);
				}

				string accentColor = generalBundle.GetString("accentColor");
				if (!string.IsNullOrEmpty(accentColor))
				{
					// The accent color is written as $accent3 unchanged. The other five accents
					// are HSL variants of it with scaled saturation and lightness.
					builder.AppendFormat(CultureInfo.InvariantCulture, "$accent3 = {0};", accentColor);

					ColorInfo colorInfo = ColorInfo.FromCssColor(accentColor);
					ColorInfo.ColorConverter.RgbToHsl(colorInfo, out float accentHue, out float accentSaturation, out float accentLightness);

					// At lightness 0.5 or below, accent1 uses 1.7 times the original lightness;
					// above 0.5 it rises linearly from 0.85 to 1. For example, 0.4 gives 0.68. For
					// 0.75 the position is 0.5, so the result is 0.5 + 0.5 × 0.5 × 1.7 = 0.925.
					float accentAdjustedLightness = 1.7f * accentLightness;
					float minLightness = .5f;
					float maxLightness = 1;
					float maxRange = maxLightness - minLightness;
					if (accentLightness > minLightness)
					{
						float position = (accentLightness - minLightness) / maxRange;
						accentAdjustedLightness = (position * maxLightness) + (((1 - position) * minLightness) * 1.7f);
					}

					builder.AppendFormat(CultureInfo.InvariantCulture, "$accent1 = {0};",
						ColorInfo.FromHsl(accentHue, 0.92f * accentSaturation, accentAdjustedLightness).ToCssColor());
					builder.AppendFormat(CultureInfo.InvariantCulture, "$accent2 = {0};",
						ColorInfo.FromHsl(accentHue, 1.043f * accentSaturation, 1.047f * accentLightness).ToCssColor());
					builder.AppendFormat(CultureInfo.InvariantCulture, "$accent4 = {0};",
						ColorInfo.FromHsl(accentHue, 0.86f * accentSaturation, 0.9f * accentLightness).ToCssColor());
					builder.AppendFormat(CultureInfo.InvariantCulture, "$accent5 = {0};",
						ColorInfo.FromHsl(accentHue, 0.87f * accentSaturation, 0.85f * accentLightness).ToCssColor());
					builder.AppendFormat(CultureInfo.InvariantCulture, "$accent6 = {0};",
						ColorInfo.FromHsl(accentHue, 0.91f * accentSaturation, 0.72f * accentLightness).ToCssColor());
					builder.AppendFormat(CultureInfo.InvariantCulture, "$accent7 = {0};",
						ColorInfo.FromHsl(accentHue, 0.86f * accentSaturation, 0.63f * accentLightness).ToCssColor());
				}

				string? activeVisualizationBorderColor = generalBundle.GetString("activeVisualizationBorderColor");
				if (!string.IsNullOrEmpty(activeVisualizationBorderColor))
				{
					builder.AppendFormat(CultureInfo.InvariantCulture, "$visual-active-border-color = {0};", activeVisualizationBorderColor);
				}

				// visualizationMargin is split between the two sides of each visual, so
				// neighbouring visuals are separated by the full value. A missing value reads as
				// -1 and is skipped, while 0 is kept. For 7, top and left get 3 and right and
				// bottom get 4, and the outer edges of the first or last row and column get 0.
				int textSize = generalBundle.GetInt("visualizationMargin", -1);
				if (textSize >= 0)
				{
					int textSizeUpper = textSize / 2;
					int textSizeLower = textSizeUpper + (textSize % 2);
					builder.AppendFormat(CultureInfo.InvariantCulture, "visual {{ margin: {0}, {1}, {1}, {0}; }}", textSizeUpper, textSizeLower);
					builder.AppendFormat(CultureInfo.InvariantCulture, "visual:first-row {{ margin-top: {0}; }}", 0);
					builder.AppendFormat(CultureInfo.InvariantCulture, "visual:first-column {{ margin-left: {0}; }}", 0);
					builder.AppendFormat(CultureInfo.InvariantCulture, "visual:last-row {{ margin-bottom: {0}; }}", 0);
					builder.AppendFormat(CultureInfo.InvariantCulture, "visual:last-column {{ margin-right: {0}; }}", 0);
				}

				string? fontFamily = generalBundle.GetString("font-family");
				if (!string.IsNullOrEmpty(fontFamily))
				{
					builder.AppendFormat(CultureInfo.InvariantCulture, "$customFontFamily = \"{0}\";\n\n", fontFamily);
				}

				string? color = generalBundle.GetString("color");
				if (!string.IsNullOrEmpty(color))
				{
					builder.AppendFormat(CultureInfo.InvariantCulture, "$customFontColor = {0};\n\n", color);
				}

			}

			IEnumerable<JsonBundle>? rules = customStyles.GetBundles("rules");
			if (rules is not null)
			{
				JsonBundle? visualizationAreaBundle = null;
				JsonBundle? visualBundle = null;

				foreach (JsonBundle rule in rules)
				{
					// Each rule is written in order with its containmentNode as the selector. The
					// last visualization-area and visual boxes seen are kept for the navigation
					// colors below.
					string? containmentNode = rule.GetString("containmentNode");
					JsonBundle box = rule.GetBundle("box");
					AppendRule(builder, containmentNode, box);
					switch (containmentNode)
					{
						case "visualization-area":
							visualizationAreaBundle = box;
							break;
						case "visual":
							visualBundle = box;
							break;
					}
				}
				// The visualization area counts as having margins only when its padding or
				// padding-bottom is above zero.
				bool visualAreaHasMargins = visualizationAreaBundle is not null &&
					((visualizationAreaBundle.TryGet("padding", out int padding) && padding > 0)
					|| (visualizationAreaBundle.TryGet("padding-bottom", out padding) && padding > 0));

				string? activePageBackgroundColorOverride = generalBundle?.GetString("activePageTabBackgroundColor");
				// Navigation colors come from the visualization area background when it has
				// margins, and from the visual background otherwise. A missing or transparent
				// background falls back to the fallback variable when there are margins, or else
				// to only the active tab override.
				if (visualAreaHasMargins && visualizationAreaBundle!.TryGet("background-color", out string? backgroundColor)
					&& backgroundColor != "transparent")
				{
					// page navigation background without getting covered by the visual area margin
					AppendPageNavigationStyleToBuilder(backgroundColor, activePageBackgroundColorOverride, builder);
				}
				else if (!visualAreaHasMargins && visualBundle is not null
					&& visualBundle.TryGet("background-color", out backgroundColor)
					&& backgroundColor != "transparent")
				{
					// page navigation background without getting covered by the visual margin
					AppendPageNavigationStyleToBuilder(backgroundColor, activePageBackgroundColorOverride, builder);
				}
				else if (visualAreaHasMargins)
				{
					builder.Append(@"$page-navigation-active-background-color = $page-navigation-fallback-background-color;");

					if (!string.IsNullOrEmpty(activePageBackgroundColorOverride))
					{
						builder.AppendFormat(CultureInfo.InvariantCulture, "$page-tab-active-background-color = {0};", activePageBackgroundColorOverride);
					}
				}
				else if (!string.IsNullOrEmpty(activePageBackgroundColorOverride))
				{
					builder.AppendFormat(CultureInfo.InvariantCulture, "$page-tab-active-background-color = {0};", activePageBackgroundColorOverride);
				}
			}
		}

		/// <summary>
		/// Derives the navigation colors from one background. The active navigation color, and the
		/// active tab unless overridden, use the background as it is. The bar and hover colors
		/// shift lightness by 0.1 and 0.15, darker when lightness is above 0.5 and lighter
		/// otherwise; at lightness 0.8 the bar gets 0.7 and hover 0.65. The bar text is whichever
		/// of white or a dark grey reads better.
		/// </summary>
		private static void AppendPageNavigationStyleToBuilder(string visualColor, string? activePageColorOverride, StringBuilder builder)
		{
			var resultColor = ColorInfo.FromCssColor(visualColor);
			var backgroundFontColor = ColorInfo.GetBestReadabilityColor(resultColor, ColorInfo.White, ColorInfo.FromCssColor("#313336"));
			ColorInfo.ColorConverter.RgbToHsl(ColorInfo.FromCssColor(visualColor), out float teH, out float teS, out float teL);
			var rc = ColorInfo.FromHsl(teH, teS, teL > 0.5 ? teL - 0.1f : teL + 0.1f);
			var rc2 = ColorInfo.FromHsl(teH, teS, teL > 0.5 ? teL - 0.15f : teL + 0.15f);

			builder.AppendFormat(CultureInfo.InvariantCulture, "$page-tab-active-background-color = {0};",
				string.IsNullOrEmpty(activePageColorOverride) ? resultColor : ColorInfo.FromCssColor(activePageColorOverride));
			builder.AppendFormat(CultureInfo.InvariantCulture, "$page-navigation-bar-background-color = {0};", rc);
			builder.AppendFormat(CultureInfo.InvariantCulture, "$page-navigation-active-background-color = {0};",
				resultColor);
			builder.AppendFormat(CultureInfo.InvariantCulture, "$page-tab-hover-background-color = {0};", rc2);
			builder.AppendFormat(CultureInfo.InvariantCulture, "$page-navigation-bar-color = {0};", backgroundFontColor);
		}

		/// <summary>
		/// Writes one block: the selector line, then each known box property that is present, in a
		/// fixed order, each on its own tab-indented line. Integers get a px unit, strings are
		/// copied verbatim, and absent properties are left out. For example, a box with color red
		/// and padding 4 gives "color: red;" before "padding: 4px;".
		/// </summary>
		private static void AppendRule(StringBuilder builder, string? selectorString, JsonBundle boxBundle)
		{
			builder.AppendLine(selectorString);
			builder.AppendLine("{");
			AppendFontFamilyProperty(builder, boxBundle);
			AppendFontSizeProperty(builder, boxBundle);
			AppendStringProperty(builder, boxBundle, "color", string.Empty);
			AppendStringProperty(builder, boxBundle, "font-weight", string.Empty);
			AppendStringProperty(builder, boxBundle, "font-style", string.Empty);
			AppendStringProperty(builder, boxBundle, "text-align", string.Empty);
			AppendStringProperty(builder, boxBundle, "vertical-text-align", string.Empty);
			AppendStringProperty(builder, boxBundle, "table-text-align", string.Empty);
			AppendStringProperty(builder, boxBundle, "text-orientation", string.Empty);
			AppendStringProperty(builder, boxBundle, "background-color", string.Empty);

			AppendIntProperty(builder, boxBundle, "padding", "px");
			AppendIntProperty(builder, boxBundle, "padding-top", "px");
			AppendIntProperty(builder, boxBundle, "padding-right", "px");
			AppendIntProperty(builder, boxBundle, "padding-bottom", "px");
			AppendIntProperty(builder, boxBundle, "padding-left", "px");

			AppendIntProperty(builder, boxBundle, "margin", "px");
			AppendIntProperty(builder, boxBundle, "margin-top", "px");
			AppendIntProperty(builder, boxBundle, "margin-right", "px");
			AppendIntProperty(builder, boxBundle, "margin-bottom", "px");
			AppendIntProperty(builder, boxBundle, "margin-left", "px");

			AppendStringProperty(builder, boxBundle, "border-style", string.Empty);
			AppendIntProperty(builder, boxBundle, "border-width", "px");
			AppendIntProperty(builder, boxBundle, "border-top-width", "px");
			AppendIntProperty(builder, boxBundle, "border-right-width", "px");
			AppendIntProperty(builder, boxBundle, "border-left-width", "px");
			AppendIntProperty(builder, boxBundle, "border-bottom-width", "px");
			AppendIntProperty(builder, boxBundle, "border-radius", "px");
			AppendIntProperty(builder, boxBundle, "border-top-left-radius", "px");
			AppendIntProperty(builder, boxBundle, "border-top-right-radius", "px");
			AppendIntProperty(builder, boxBundle, "border-bottom-left-radius", "px");
			AppendIntProperty(builder, boxBundle, "border-bottom-right-radius", "px");
			AppendStringProperty(builder, boxBundle, "border-color", string.Empty);
			AppendStringProperty(builder, boxBundle, "border-top-color", string.Empty);
			AppendStringProperty(builder, boxBundle, "border-right-color", string.Empty);
			AppendStringProperty(builder, boxBundle, "border-bottom-color", string.Empty);
			AppendStringProperty(builder, boxBundle, "border-left-color", string.Empty);
			AppendStrokeProperty(builder, boxBundle);

			builder.AppendLine("}");
		}

		/// <summary>
		/// Looks at the last selector part with any pseudo class cut off. When that part is the
		/// node name followed by one class, for example "visual.title", it returns ".title". Two or
		/// more classes throw NotImplementedException, and a part that does not match the node
		/// gives an empty string.
		/// </summary>
		private static string GetModifierClass(IEnumerable<string>? selector, INode node)
		{
			var modifierClass = string.Empty;
			selector = selector?.Select(s => s.Split(':').First()).ToList();
			#pragma warning disable CS8602
			var selectorItems = selector!.Last().Split('.');
			#pragma warning restore CS8602
			if (selectorItems.First().Equals(node.Name) && selectorItems.Count() >= 2)
			{
				if (selectorItems.Count() != 2)
				{
					throw new NotImplementedException(
						"Selectors with more than one pseudo class isn't supported, yet.");
				}
				modifierClass = Localization.FormatInvariant("{0}{1}", '.', selectorItems.ElementAt(1));
			}

			return modifierClass;
		}

		/// <summary>
		/// Splits the last selector part at colons. When the part before the first colon equals the
		/// node name plus modifierClass, the single pseudo class is returned with its colon, for
		/// example ":hover" from "visual.title:hover" with ".title". More than one pseudo class
		/// throws.
		/// </summary>
		private static string GetPseudoPart(IEnumerable<string>? selector, INode node, string modifierClass)
		{
			#pragma warning disable CS8602
			string[]? selectorItems = selector!.Last().Split(':');
			#pragma warning restore CS8602
			var pseudoPart = string.Empty;

			if (selectorItems.First()
				.Equals(node.Name + modifierClass) && selectorItems.Count() >= 2)
			{
				if (selectorItems.Count() != 2)
				{
					throw new NotImplementedException(
						"Selectors with more than one pseudo class isn't supported, yet.");
				}
				pseudoPart = Localization.FormatInvariant("{0}{1}", ':', selectorItems.ElementAt(1));
			}
			return pseudoPart;
		}

		private static void AppendStringProperty(StringBuilder builder, JsonBundle boxBundle, string property, string unit)
		{
			// A line "\tname: valueunit;" is written only when the box holds the property and it
			// can be read as a string.
			if (boxBundle.TryGet(property, out string? stringValue))
			{
				builder.AppendFormat(CultureInfo.InvariantCulture, "\t{0}: {1}{2};\n", property, stringValue, unit);
			}
		}

		private static void AppendIntProperty(StringBuilder builder, JsonBundle boxBundle, string property, string unit)
		{
			// Same as the string case, but only when the value can be read as an integer, so a
			// non-integer value is left out.
			if (boxBundle.TryGet(property, out int intValue))
			{
				builder.AppendFormat(CultureInfo.InvariantCulture, "\t{0}: {1}{2};\n", property, intValue, unit);
			}
		}

		private static void AppendFontFamilyProperty(StringBuilder builder, JsonBundle? boxBundle)
		{
			if (boxBundle is null)
				return;
			if (boxBundle.TryGet("font-family", out string? fontFamily))
			{
				// The font family is written inside double quotes.
				builder.AppendFormat(CultureInfo.InvariantCulture, "\t{0}: \"{1}\";\n", "font-family", fontFamily);
			}
		}

		private static void AppendFontSizeProperty(StringBuilder builder, JsonBundle? boxBundle)
		{
			if (boxBundle is null)
				return;
			if (boxBundle.TryGet("font-size", out int size))
			{
				// The stored font size is in points. It is converted with PointsToPixels and
				// written as a rounded whole number of pixels.
				var rounded = Math.Round(Elteno.Dxp.Framework.Styles.FontInfo.PointsToPixels(size));
				builder.AppendFormat(CultureInfo.InvariantCulture, "\t{0}: {1}px;\n", "font-size", rounded);
			}
		}

		private static void AppendStrokeProperty(StringBuilder builder, JsonBundle boxBundle)
		{
			if (boxBundle.TryGet("stroke", out string? stroke))
			{
				// Stroke values other than none and currentColor, compared ignoring case, are
				// parsed as CSS colors and written as rgb(r,g,b), a form that carries no alpha.
				if (!"none".Equals(stroke, StringComparison.OrdinalIgnoreCase) &&
					!"currentColor".Equals(stroke, StringComparison.OrdinalIgnoreCase))
				{
					ColorInfo colorInfo = ColorInfo.FromCssColor(stroke);
					stroke = string.Format(CultureInfo.InvariantCulture, "rgb({0},{1},{2})", colorInfo.R, colorInfo.G, colorInfo.B);
				}
				builder.AppendFormat(CultureInfo.InvariantCulture, "\t stroke: {0};\n", stroke);
			}
		}

		#endregion

		#region Trust

		/// <summary>
		/// Collects the mod definitions of all managed mods and the signed external actions,
		/// skipping nulls. The list is rebuilt on every call; GetSignedEntitiesTrigger watches the
		/// same sources.
		/// </summary>
		internal List<ISignedEntity> GetSignedEntities()
		{
			var signedEntities = new List<ISignedEntity>();

			signedEntities.AddRange(ModManager.ManagedMods.Select(managedMod => managedMod.ModDefinition).Where(signedEntity => signedEntity is not null));
			signedEntities.AddRange(this.ExternalActions.Select(externalAction => externalAction.ManagedSignedExternalAction.SignedExternalAction)
				.Where(signedEntity => signedEntity is not null));

			return signedEntities;
		}

		internal Trigger GetSignedEntitiesTrigger()
		{
			// Fires when the mod list or any ModDefinition changes, or when the external action
			// list or any SignedExternalAction changes. These are exactly the sources that
			// GetSignedEntities reads.
			var modTrigger = Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(ModManager, ModManager.PropertyNames.ManagedMods), Trigger.CreateSubTreeTrigger(ModManager, typeof(ManagedModDefinition), ManagedModDefinition.PropertyNames.ModDefinition));
			var externalActionTrigger = Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(this.ExternalActions, ExternalActionCollection.PropertyNames.Items), Trigger.CreateSubTreeTrigger(this.ExternalActions, typeof(ManagedSignedExternalAction), ManagedSignedExternalAction.PropertyNames.SignedExternalAction));

			return Trigger.CreateCompositeTrigger(modTrigger, externalActionTrigger);
		}

		internal IEnumerable<SignatureInfo> GetSignatureInfos()
		{
			return GetSignedEntities().Select(entity => entity.SignatureInfo);
		}

		internal bool TryGetSignedEntity(TypedHash typedHash, out ISignedEntity? signedEntity)
		{
			// Searches the entities linearly for the first one whose signature typed hash equals
			// the given hash.
			List<ISignedEntity> signedEntities = GetSignedEntities();
			signedEntity = signedEntities.FirstOrDefault(entity => entity.SignatureInfo.TypedHash.Equals(typedHash));
			return signedEntity is not null;
		}

		/// <summary>
		/// Materializes the library updates first, then syncs trust with the current signatures
		/// plus the signatures the updates will bring. Only after that are the updates performed,
		/// each reporting through the notification service.
		/// </summary>
		internal void UpdateAndSyncTrust()
		{
			ModManager.LibraryUpdate[] modUpdates = ModManager.UpdateModsFromLibrary().ToArray();

			SyncTrust(modUpdates.Select(u => u.GetUpdatedModSignatureInfo()));

			NotificationService notificationService = this.RequireService<NotificationService>();
			foreach (ModManager.LibraryUpdate update in modUpdates)
			{
				update.PerformUpdate(notificationService);
			}
		}

		/// <summary>
		/// Returns early when the service requires a valid signature to allow trust. Otherwise it
		/// records trust for every entity of the given author role whose signature verifies as
		/// unsigned. Entries are keyed by typed hash, so duplicates collapse into one, and all of
		/// them go to the service in one call, even when the set is empty.
		/// </summary>
		internal void TrustUnsignedEntities(AuthorRole authorRole, SignatureTrustService? trustService)
		{
			// Don't add trust when the user hasn't explicitly opted in on Signature Trust preference page.
			if (trustService!.RequireValidSignatureToAllowTrust)
				return;

			var signatureInfos = GetSignatureInfos().Where(signatureInfo => signatureInfo.AuthorRole.Equals(authorRole));

			var stampedigestToAdd = new Dictionary<TypedHash, AddEntityTrustInfo>();
			foreach (SignatureInfo? signatureInfo in signatureInfos)
			{
				SignatureVerificationResult verifiedSignature = signatureInfo.VerifySignature(trustService);
				if (verifiedSignature.IsUnsigned)
				{
					stampedigestToAdd[signatureInfo.TypedHash] = new AddEntityTrustInfo(signatureInfo.MetaData, SignatureStatus.Unsigned);
				}
			}

			trustService.AddEntityTrust(stampedigestToAdd);
		}

		internal void SyncTrust(IEnumerable<SignatureInfo>? additionalSignatures = null)
		{
			// Passes all current signature infos plus any extra ones to the trust service; a null
			// argument adds nothing.
			SignatureTrustService? trustService = this.RequireService<SignatureTrustService>();

			IEnumerable<SignatureInfo> existingSignatures = GetSignatureInfos();
			trustService.SyncTrust(existingSignatures.Concat(additionalSignatures ?? Enumerable.Empty<SignatureInfo>()));
		}

		#endregion

		#region Analysis Metadata

		/// <summary>
		/// Builds metadata for saving: library and bookmark permission properties, whether all
		/// source data is embedded, the distinct data source type names, and the counts of tables,
		/// columns and pages.
		/// </summary>
		AnalysisMetadata? IAnalysisMetadataProvider.CreateAnalysisMetadata()
		{
			var metadata = new AnalysisMetadata();
			AnalysisLibraryProperties.OnSave(metadata, this);
			BookmarkPermissions.OnSave(metadata, this);
			metadata.SetProperty("EmbedAllSourceData", new[] { HasEmbeddedDataForAllTables(this).ToString() });
			metadata.SetProperty("Elteno.Connector", GetDataAdapterTypIds(this));
			var (tableCount, columnCount) = CountTablesAndColumns(this);
			metadata.SetProperty("Elteno.TableCount", tableCount);
			metadata.SetProperty("Elteno.ColumnCount", columnCount);
			metadata.SetProperty("Elteno.PageCount", Pages.Count);

			return metadata;

			string[] GetDataAdapterTypIds(Document document)
			{
				// The sorted set keeps each data source type name once, in sorted order.
				var adapterTypes = new SortedSet<string>();
				foreach (var dataConnection in document.Data.ManagedDataAccessPlan.DataConnections!)
				{
					adapterTypes.Add(dataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.TypeId.Name);
				}

				return adapterTypes.ToArray();
			}

			bool HasEmbeddedDataForAllTables(Document document)
			{
				// Whether all tables embed their data is decided from the data manager and its
				// current save settings.
				var settings = new DataSaveSettings(document.Data, document.Data.SaveSettings);
				return settings.HasEmbeddedDataForAllTables;
			}

			(int tableCount, int columnCount) CountTablesAndColumns(Document document)
			{
				// The column count is summed over all tables; tables of 3 and 5 columns give (2,
				// 8).
				var tableCount = 0;
				var columnCount = 0;

				foreach (var dataTable in document.Data.Tables)
				{
					tableCount++;
					columnCount += dataTable.Columns.Count;
				}

				return (tableCount, columnCount);
			}
		}

		#endregion

		#region Export

		/// <summary>
		/// Export this analysis to a PDF document.
		/// </summary>
		/// <param name="settings">The user settings to be applied when export.</param>
		/// <param name="fileName">Full path to the PDF document.</param>
		[ApiVersion("3.2.0")]
		[Obsolete("Use Report.Export() to export a PDF from the analysis. Enumerate reports using the Document.GetReports() method.")]
		public void Export(PdfExportSettings settings, string fileName)
		{
			// Requires non-null settings and a non-empty, rooted path. The path is stored on the
			// given settings object itself before converting to the newer settings type.
			Robustness.ValidateArgumentNotNull("settings", settings);
			Robustness.ValidateArgumentNotNullOrEmptyString("fileName", fileName);
			Robustness.ValidateArgumentSatisfiesCondition(Path.IsPathRooted(fileName), "fileName",
				"The path '{0}' is not rooted.", fileName);
			settings.FileName = fileName;
			Export(new PdfExportSettings2(settings));
		}

		[Obsolete("Use Report.Export() to export a PDF from the analysis. Enumerate reports using the Document.GetReports() method.")]
		internal void Export(PdfExportSettings2 settings)
		{
			// Hands this document and the settings to the PDF export tool.
			PdfSyncfusionExportTool.Export(this, settings);
		}

		private readonly PreparedExportReportCollection preparedExportReports;

		internal PreparedExportReportCollection PreparedExportReports => preparedExportReports;

		/// <summary>
		/// Provides access to all export reports in the analysis.
		/// </summary>
		/// <returns>All export reports that exist in the analysis</returns>
		[ApiVersion("7.12.0")]
		public IEnumerable<Report> GetReports()
			=> PreparedExportReports.Select(pep => new Report(pep));

		/// <summary>
		/// Provides access to a specific export report in the analysis.
		/// </summary>
		/// <param name="reportName">The name of the requested report - case sensitive</param>
		/// <param name="report">The export report if available</param>
		/// <returns>Returns true if the export report exists</returns>
		[ApiVersion("7.12.0")]
		public bool TryGetReport(string reportName, [MaybeNullWhen(false)] out Report report)
		{
			// Returns the first prepared report whose title matches ordinally, so the match is
			// case-sensitive, wrapped in a new Report. With no match, report stays null and the
			// result is false.
			report = null;

			PreparedExportReport? pep = PreparedExportReports.FirstOrDefault(pep => string.Equals(pep.Title, reportName, StringComparison.Ordinal));
			if (pep is not null)
			{
				report = new Report(pep);
			}
			return report is not null;
		}
		#endregion

		/// <summary>
		/// GetService returns this object for IActiveFilteringProvider. It reads the document's
		/// current filtering selection on each access instead of storing it.
		/// </summary>
		private class DocumentActiveFilteringProvider : IActiveFilteringProvider
		{
			private readonly Document document;

			public DocumentActiveFilteringProvider(Document document)
			{
				this.document = document;
			}

			public DataFilteringSelection ActiveFilteringSelectionReference
			{
				get { return document.ActiveFilteringSelectionReference; }
			}

			public Trigger GetActiveFilteringChangedTrigger()
			{
				// Fires when the document's ActiveFilteringSelectionReference changes, which
				// happens through UpdateActivePageReferences.
				return Trigger.CreatePropertyTrigger(document, PropertyNames.ActiveFilteringSelectionReference);
			}
		}

		/// <summary>
		/// GetService returns this wrapper for IDocumentPropertiesProvider; it exposes the
		/// document's data property container.
		/// </summary>
		private class DocumentPropertiesProvider : IDocumentPropertiesProvider
		{
			private readonly Document document;

			public DocumentPropertiesProvider(Document document)
			{
				this.document = document;
			}

			public DataPropertyContainer DataPropertyContainer
			{
				get { return document.DataPropertyContainer; }
			}
		}
	}
}
