using System;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Elteno.Dxp.Application.Insights;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Class representing preferences that can be set by the user
	/// </summary>
	[PersistenceVersion(13, 0)]
	internal sealed class ApplicationPreferences : PreferenceBase, IAutoCreateFiltersPreference
	{
		private readonly PreferenceProperty<CultureInfo> language;
		private readonly PreferenceProperty<ValueRendererPreferenceCollection> defaultValueRenderers;
		private readonly PreferenceProperty<string> pageFooterForExports;
		private readonly PreferenceProperty<uint> maxNumberOfWindowHandles;
		private readonly PreferenceProperty<bool> autoCreateFilters;
		private readonly PreferenceProperty<bool> saveCompatibilityVersion;
		private readonly PreferenceProperty<bool> showDevelopmentMenu;
		private readonly PreferenceProperty<bool> enableCompatibilityPptExport;
		private readonly PreferenceProperty<bool> enableHtmlExport;
		private readonly PreferenceProperty<bool> enablePrint;
		private readonly PreferenceProperty<bool> showCommunity;
		private readonly PreferenceProperty<InsightServiceExecutionMode> insightServiceExecutionMode;
		private readonly PreferenceProperty<bool> insightsForMarkedDataEnabled;
		private readonly PreferenceProperty<string[]> preferredFonts;
		private readonly PreferenceProperty<string> graphicsBackend;
		private readonly PreferenceProperty<bool> saveResourceMetadataInLibrary;

		private readonly PreferenceProperty<bool> useWhitelistForSecuritySensitiveUris;
		private readonly PreferenceProperty<string[]> whitelistForSecuritySensitiveUris;
		private readonly PreferenceProperty<bool> useAdditionalSystemTypesNotAllowedToBePersisted;
		private readonly PreferenceProperty<string[]> additionalSystemTypesNotAllowedToBePersisted;
		private readonly PreferenceProperty<bool> allowAdditionalUriSchemes;
		private readonly PreferenceProperty<string[]> additionalUriSchemes;
		private readonly PreferenceProperty<bool> allowAdditionalFileExtensions;
		private readonly PreferenceProperty<string[]> additionalFileExtensions;
		private readonly PreferenceProperty<string> sandboxAttributeForIframes;

		private readonly PreferenceProperty<string[]> fixedVisusalizationAreaSizes;

		private readonly PreferenceProperty<bool> showStatusInTaskBar;
		private readonly PreferenceProperty<string[]> toolbarShortcuts;
		private readonly PreferenceProperty<bool> popupNotificationsByDefault;

		/// <summary>
		/// The default maximum number of window handles for a session.
		/// This value is based on a 1k1 setup and on Windows XP and should be configured on a customer basis for larger or
		/// smaller deployments. Each visualization allocates a handle, so this setting can influence how many visualizations can
		/// be open simultaneously. This number is also used when deciding when to possibly raise a warning about too many opened items.
		/// </summary>
		public const uint DefaultMaxNumberOfWindowHandles = 8000;

		/// <summary>
		/// The name of the preference containing the 'use whitelist' preference.
		/// </summary>
		public const string PropertyNameUseWhitelistForAllowedUris = "Use Whitelist for Allowed URIs";

		/// <summary>
		/// The name of the preference containing the 'whitelist for uris' preference.
		/// </summary>
		public const string PropertyNameWhitelistForAllowedUris = "Whitelist for Allowed URIs";

		/// <summary>
		/// The name of the preference containing the 'use additional system types not allowed to be persisted' preference.
		/// </summary>
		public const string PropertyNameUseBlockedSystemTypes = "Use Blocked System Types";

		/// <summary>
		/// The name of the preference containing the 'additional system types not allowed to be persisted' preference.
		/// </summary>
		public const string PropertyNameBlockedSystemTypes = "Blocked System Types";

		/// <summary>
		/// The name of the preference containing the 'sandbox attribute for iframe components' preference.
		/// </summary>
		public const string PropertyNameSandboxAttributeForIframes = "Sandbox Attribute for iframe Components";

		/// <summary>
		/// The name of the preference containing the 'enable insights' preference.
		/// </summary>
		public const string PropertyNameInsightsForMarkedDataEnabled = "Analyze current marking";

		/// <summary>
		/// The name of the preference containing the 'Insight Service Execution Mode' preference.
		/// </summary>
		public const string PropertyNameInsightServiceExecutionMode = "Allow background calculations for recommendations";

		/// <summary>
		/// The name of the preference containing the 'toolbar shortcuts' preference.
		/// </summary>
		public const string PropertyNameToolbarShortcuts = "ToolbarShortcuts";

		/// <summary>
		/// The name of the preference containing the 'preferred fonts' preference.
		/// </summary>
		public const string PropertyNamePreferredFonts = "PreferredFonts";

		/// <summary>
		/// Initializes a new instance of the <see cref="ApplicationPreferences"/> class.
		/// </summary>
		public ApplicationPreferences()
		{
			this.saveResourceMetadataInLibrary = AddPreference(new PreferenceProperty<bool>("SaveResourceMetadataInLibrary", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

			// The default shortcuts mix menu item identifiers, panel type names and one literal
			// id. All of them must be valid public id strings, because the getter parses each one.
			this.toolbarShortcuts = AddPreference(new PreferenceProperty<string[]>(ApplicationPreferences.PropertyNameToolbarShortcuts, "2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser,
				new[] {
					MenuItemIdentifiers.ToolsFind.Identifier,
					MenuItemIdentifiers.ToggleCommentMode.Identifier,
					PanelTypeIdentifiers.BookmarkPanel2.Name,
					PanelTypeIdentifiers.FilterPanel.Name,
					MenuItemIdentifiers.EditVisualizationProperties.Identifier,
					"Elteno.VerticalLine",
				}, true));
			this.language = AddPreference(new PreferenceProperty<CultureInfo>("Language", "1.1", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, Localization.CurrentUICulture));
			this.defaultValueRenderers = AddPreference(new PreferenceProperty<ValueRendererPreferenceCollection>("DefaultValueRenderers", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new ValueRendererPreferenceCollection()));
			pageFooterForExports = AddPreference(new PreferenceProperty<string>("PageFooterForExports", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, ""));
			// The last two arguments bound the value to 0 through DefaultMaxNumberOfWindowHandles,
			// and the setter enforces the same range.
			this.maxNumberOfWindowHandles = AddPreference(new PreferenceProperty<uint>("MaxNumberOfWindowHandles", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, DefaultMaxNumberOfWindowHandles, default(uint), DefaultMaxNumberOfWindowHandles));

			// The URI, file-extension, whitelist, blocked-type and sandbox preferences all set
			// IgnoreUserValue. Their effective value therefore does not come from a user-level
			// setting.
			this.allowAdditionalUriSchemes = AddPreference(
				new PreferenceProperty<bool>("Allow Additional Uri Schemes", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false)
				{
					IgnoreUserValue = true
				});

			this.additionalUriSchemes = AddPreference(
				new PreferenceProperty<string[]>("Additional Uri Schemes", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new string[0])
				{
					IgnoreUserValue = true
				});

			this.allowAdditionalFileExtensions = AddPreference(
				new PreferenceProperty<bool>("Allow Additional File Extensions", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false)
				{
					IgnoreUserValue = true
				});

			this.additionalFileExtensions = AddPreference(
				new PreferenceProperty<string[]>("Additional File Extensions", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new string[0])
				{
					IgnoreUserValue = true
				});

			this.useWhitelistForSecuritySensitiveUris = AddPreference(
				new PreferenceProperty<bool>(ApplicationPreferences.PropertyNameUseWhitelistForAllowedUris, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true)
				{
					IgnoreUserValue = true
				});

			this.whitelistForSecuritySensitiveUris = AddPreference(
				new PreferenceProperty<string[]>(ApplicationPreferences.PropertyNameWhitelistForAllowedUris, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new string[0])
				{
					IgnoreUserValue = true
				});

			this.useAdditionalSystemTypesNotAllowedToBePersisted = AddPreference(
				new PreferenceProperty<bool>(ApplicationPreferences.PropertyNameUseBlockedSystemTypes, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true)
				{
					IgnoreUserValue = true
				});

			this.additionalSystemTypesNotAllowedToBePersisted = AddPreference(
				new PreferenceProperty<string[]>(ApplicationPreferences.PropertyNameBlockedSystemTypes, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new string[0])
				{
					IgnoreUserValue = true
				});

			// This default is a space-separated list of iframe sandbox tokens and is used as given
			// for embedded web content.
			this.sandboxAttributeForIframes = AddPreference(
				new PreferenceProperty<string>(ApplicationPreferences.PropertyNameSandboxAttributeForIframes, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser,
					"allow-forms allow-popups allow-same-origin allow-scripts")
				{
					IgnoreUserValue = true
				});

			this.insightServiceExecutionMode = AddPreference(new PreferenceProperty<InsightServiceExecutionMode>(ApplicationPreferences.PropertyNameInsightServiceExecutionMode, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, InsightServiceExecutionMode.OnDemandForWideData));
			this.insightsForMarkedDataEnabled = AddPreference(new PreferenceProperty<bool>(ApplicationPreferences.PropertyNameInsightsForMarkedDataEnabled, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

			// The default sizes are built with localized labels in the same "label (WxH)" form
			// that GetVisualizationAreaSizes parses. Changing the format here must keep them
			// parseable.
			string[] defaultSizes = new[] { Localization.Format("{0} (762x880)", Resources.iPadPortrait), Localization.Format("{0} (1018x624)", Resources.iPadLandscape) };
			this.fixedVisusalizationAreaSizes = AddPreference(
				new PreferenceProperty<string[]>("Fixed Visualization Area Sizes", "4.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, defaultSizes));

			this.autoCreateFilters = AddPreference(new PreferenceProperty<bool>("AutoCreateFilters", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			this.saveCompatibilityVersion = AddPreference(new PreferenceProperty<bool>("SaveCompatibilityVersion", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			this.showCommunity = AddPreference(new PreferenceProperty<bool>("ShowCommunity", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			// No default is passed, so this takes whatever default that constructor supplies.
			this.showDevelopmentMenu = AddPreference(new PreferenceProperty<bool>("ShowDevelopmentMenu", "1.0", PreferencePersistenceScope.Server));
			this.enableCompatibilityPptExport = AddPreference(new PreferenceProperty<bool>("EnableCompatibilityPptExport", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			this.enableHtmlExport = AddPreference(new PreferenceProperty<bool>("EnableHtmlExport", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			this.enablePrint = AddPreference(new PreferenceProperty<bool>("EnablePrint", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			this.showStatusInTaskBar = AddPreference(new PreferenceProperty<bool>("ShowStatusInTaskBar", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			this.popupNotificationsByDefault = AddPreference(new PreferenceProperty<bool>("PopupNotificationsByDefault", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

			this.preferredFonts = AddPreference(new PreferenceProperty<string[]>(ApplicationPreferences.PropertyNamePreferredFonts, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser,
				new[]
				{
					"Arial",
					"Times New Roman",
					"Roboto",
					"Roboto Light"
				}));

			// An empty string means no override, because it will not parse as a GraphicsBackend.
			this.graphicsBackend = AddPreference(new PreferenceProperty<string>("GraphicsBackend", "1.0", PreferencePersistenceScope.Server,
				PreferenceUsage.SingleUser, string.Empty));

			// This is subscribed in the constructor so that AutoCreateFiltersChanged is raised for
			// every change after construction.
			this.PropertyChanged += this.OnAutoCreateFiltersPropertyChanged;
		}

		/// <summary>
		/// Gets or sets the preferred fonts.
		/// </summary>
		/// <value>The preferred fonts.</value>
		public string[] PreferredFonts
		{
			get { return this.preferredFonts.Value; }
			set { this.preferredFonts.Value = value; }
		}

		/// <summary>
		/// Gets or sets the footer for pages that are exported
		/// </summary>
		public string PageFooterForExports
		{
			get { return this.pageFooterForExports.Value; }
			set { this.pageFooterForExports.Value = value; }
		}

		/// <summary>
		/// Gets a value indicating what to do when saving TAP documents to a library server.
		/// True means that when you save a TAP document to a library (server), metadata will be saved for
		/// each contained resource on both library and instance: each update of a resource on library will also
		/// update it on the instance, and vice versa.
		/// False means that resources saved through the document to library end up as resources only on
		/// the library, and no new resources are allowed on instance from a document saved from library
		/// (because updates from library cannot be applied). No metadata will be saved on instance.
		/// </summary>
		public bool SaveResourceMetadataInLibrary
		{
			get { return this.saveResourceMetadataInLibrary.Value; }
		}

		/// <summary>
		/// Gets or sets the maximum number of window handles for a session.
		/// Each visualization allocates a handle, so this setting can influence how many visualizations can
		/// be open simultaneously. This number is also used when deciding when to possibly raise a warning about too many opened items.
		/// </summary>
		/// <remarks>The standard value in a 1k1 setup in XP is 10000 window handles. With smaller values (&lt; 5k), the visualizations
		/// will still work but performance will be slower and users might experience UI slow down.</remarks>
		public uint MaxNumberOfWindowHandles
		{
			get { return this.maxNumberOfWindowHandles.Value; }
			set
			{
				// Any uint is already at least 0, so in practice this only rejects values above
				// DefaultMaxNumberOfWindowHandles (8000). That matches the range given to the
				// preference at registration.
				Robustness.ValidateArgumentRange("value", 0, DefaultMaxNumberOfWindowHandles, value);
				this.maxNumberOfWindowHandles.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the language for the user interface.
		/// </summary>
		/// <value>The language.</value>
		public CultureInfo Language
		{
			get { return this.language.Value; }
			set { this.language.Value = value; }
		}

		/// <summary>
		/// Gets the public ids of the menu items that should be shown in the toolbar.
		/// </summary>
		/// <param name="ignoreUserValue"></param>
		/// <value>The toolbar shortcuts.</value>
		public IEnumerable<PreferenceIds.InternalId> GetToolbarShortcuts(bool ignoreUserValue)
		{
			// This sets the flag on the shared preference and leaves it set, so it also affects
			// later reads of the shortcuts, not just this call.
			this.toolbarShortcuts.IgnoreUserValue = ignoreUserValue;
			return this.ToolbarShortcuts;
		}

		/// <summary>
		/// Gets or sets the public ids of the menu items that should be shown in the toolbar.
		/// </summary>
		/// <value>The toolbar shortcuts.</value>
		public IEnumerable<PreferenceIds.InternalId> ToolbarShortcuts
		{
			// Each stored string is a public id converted to an internal id. A null stored array
			// yields an empty sequence instead of throwing.
			private get { return this.toolbarShortcuts.Value != null ? this.toolbarShortcuts.Value.Select(s => PreferenceIds.PublicId.FromPublicString(s).ToInternal()) : Enumerable.Empty<PreferenceIds.InternalId>(); }
			set
			{
				if (value != null)
				{
					// Ids are stored as their public string form, the same form the getter parses
					// back.
					this.toolbarShortcuts.Value = value.Select(id => id.ToPublic().Id).ToArray();
				}
				else
				{
					// Null restores the default shortcut list rather than storing an empty list.
					this.toolbarShortcuts.Reset();
				}
				// The shortcut preference is saved immediately on every assignment, unlike the
				// other setters in this class.
				this.toolbarShortcuts.Save();
			}
		}

		/// <summary>
		/// Gets or sets the raw string list of visualization area sizes. The entries are parsed
		/// by GetVisualizationAreaSizes.
		/// </summary>
		/// <value>The raw string array.</value>
		public string[] VisualizationAreaSizes
		{
			get { return this.fixedVisusalizationAreaSizes.Value; }
			set { this.fixedVisusalizationAreaSizes.Value = value; }
		}

		/// <summary>
		/// Gets the named visualization area sizes parsed from the raw string list.
		/// </summary>
		public ReadOnlyCollection<Tuple<string, Size>> GetVisualizationAreaSizes
		{
			get
			{
				// The capacity of 10 is only a starting size; the list still grows past ten
				// entries.
				var sizes = new List<Tuple<string, Size>>(10);
				// This enumerates the stored array directly, so a null preference value would
				// throw here rather than yield an empty collection.
				foreach (string sizeString in this.fixedVisusalizationAreaSizes.Value)
				{
					// Each entry must be a label, at least one space, then two digit runs split by
					// one of '-', '/', 'x', 'X' or ','. Brackets around the numbers are optional.
					// For example "Tablet (762x880)" yields label "Tablet" and size 762 by 880.
					// Entries that do not match, or whose numbers overflow Int32, are skipped
					// without an error.
					var match = Regex.Match(sizeString, " *(.+) +[(]?([0-9]+) *[-/xX,] *([0-9]+)[)]?");
					int w, h;
					// Groups.Count is fixed by the pattern, so this check always passes. A failed
					// match leaves every group value empty, and TryParse of an empty string fails,
					// so the entry is dropped there instead.
					if (match.Groups.Count >= 4 && Int32.TryParse(match.Groups[2].Value, out w) && Int32.TryParse(match.Groups[3].Value, out h))
					{
						sizes.Add(new Tuple<string, Size>(match.Groups[1].Value, new Size(w, h)));
					}
				}
				return sizes.AsReadOnly();
			}
		}

		/// <summary>
		/// Gets or sets the default value renderers.
		/// </summary>
		public ReadOnlyCollection<ValueRendererPreference> DefaultValueRenderers
		{
			get
			{
				return new ReadOnlyCollection<ValueRendererPreference>(this.defaultValueRenderers.Value);
			}

			set
			{
				var list = new ValueRendererPreferenceCollection(value);
				// An empty collection is stored as null instead of as an empty list. The getter
				// wraps this value directly, so a read after clearing depends on how the property
				// treats null.
				if (list.Count == 0)
				{
					this.defaultValueRenderers.Value = null;
				}
				else
				{
					this.defaultValueRenderers.Value = list;
				}
				// The change notification is raised explicitly after the assignment, so listeners
				// hear of it whether the value became null or a new list.
				this.defaultValueRenderers.OnValueChanged();
			}
		}
		/// <summary>
		/// When set to true, the check of the scheme of the URI in EltenoUri is bypassed allowing anything to be used.
		/// </summary>
		public bool AllowAdditionalUriSchemes
		{
			get { return this.allowAdditionalUriSchemes.Value; }
			set { this.allowAdditionalUriSchemes.Value = value; }
		}

		/// <summary>
		/// Gets or sets which additional uri schemes that will be allowed in EltenoUri.
		/// </summary>
		public string[] AdditionalUriSchemes
		{
			get { return this.additionalUriSchemes.Value; }
			set { this.additionalUriSchemes.Value = value; }
		}

		/// <summary>
		/// When set to true, the check of the file extension in UnknownType files in the PythonUriNodeContainer is bypassed allowing anything to be used.
		/// </summary>
		public bool AllowAdditionalFileExtensions
		{
			get { return this.allowAdditionalFileExtensions.Value; }
			set { this.allowAdditionalFileExtensions.Value = value; }
		}

		/// <summary>
		/// Gets or sets which additional file extensions that will be allowed in the PythonUriNodeContainer for UnknownType files.
		/// </summary>
		public string[] AdditionalFileExtensions
		{
			get { return this.additionalFileExtensions.Value; }
			set { this.additionalFileExtensions.Value = value; }
		}

		/// <summary>
		/// Gets the value whether we should use the whitelist for security sensistive uris or not.
		/// </summary>
		public bool UseWhitelistForSecuritySensitiveUris
		{
			get { return this.useWhitelistForSecuritySensitiveUris.Value; }
		}

		/// <summary>
		/// Gets the whitelist for security sensistive uris.
		/// </summary>
		public string[] WhitelistForSecuritySensitiveUris
		{
			get { return this.whitelistForSecuritySensitiveUris.Value; }
		}

		/// <summary>
		/// Gets the value whether we should use the additional system types not allowed to be persisted or not.
		/// </summary>
		public bool UseAdditionalSystemTypesNotAllowedToBePersisted
		{
			get { return this.useAdditionalSystemTypesNotAllowedToBePersisted.Value; }
		}

		/// <summary>
		/// Gets the additional system types not allowed to be persisted.
		/// </summary>
		public string[] AdditionalSystemTypesNotAllowedToBePersisted
		{
			get { return this.additionalSystemTypesNotAllowedToBePersisted.Value; }
		}

		/// <summary>
		/// Gets the value of the sandbox attribute to use when embedding web content using the Iframe component.
		/// </summary>
		public string SandboxAttributeForIframes
		{
			get { return this.sandboxAttributeForIframes.Value; }
		}

		/// <summary>
		/// Gets or sets the executions mode for the insights service.
		/// </summary>
		public InsightServiceExecutionMode InsightServiceExecutionMode
		{
			get { return this.insightServiceExecutionMode.Value; }
			set { this.insightServiceExecutionMode.Value = value; }
		}

		/// <summary>
		/// Gets or Sets the value indicating that we want to calculate insights for currently marked data or not.
		/// </summary>
		public bool InsightsForMarkedDataEnabled
		{
			get { return this.insightsForMarkedDataEnabled.Value; }
			set { this.insightsForMarkedDataEnabled.Value = value; }
		}

		/// <summary>
		/// Gets the category for the preferences.
		/// </summary>
		public override string Category { get { return "Application"; } }

		/// <summary>
		/// Gets the sub category for the preferences.
		/// </summary>
		public override string SubCategory { get { return "ApplicationPreferences"; } }

		/// <summary>
		/// Gets or sets a value indicating if filters should be created automatically or not.
		/// </summary>
		/// <value>True if filters should be created automatically, otherwise false.</value>
		public bool AutoCreateFilters
		{
			get { return this.autoCreateFilters.Value; }
			set { this.autoCreateFilters.Value = value; }
		}

		/// <summary>
		/// Gets a value indicating whether to show the status in the taskbar.
		/// </summary>
		public bool ShowStatusInTaskBar
		{
			get { return this.showStatusInTaskBar.Value; }
		}

		private event EventHandler AutoCreateFiltersChangedHandler;
		/// <summary>
		/// Event that is raised when the AutoCreateFilters property is changed.
		/// </summary>
		public event EventHandler AutoCreateFiltersChanged
		{
			add { AutoCreateFiltersChangedHandler += value; }
			remove { AutoCreateFiltersChangedHandler -= value; }
		}

		/// <summary>
		/// This filters the general PropertyChanged stream down to changes of the AutoCreateFilters
		/// preference. It forwards the original sender and arguments.
		/// </summary>
		private void OnAutoCreateFiltersPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == this.autoCreateFilters.Name)
			{
				// The null-conditional call means a change with no subscribers is simply ignored.
				AutoCreateFiltersChangedHandler?.Invoke(sender, e);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether if saved files should compatible with DALDATRO or not
		/// </summary>
		public bool SaveCompatibilityVersion
		{
			get { return this.saveCompatibilityVersion.Value; }
			set { this.saveCompatibilityVersion.Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the development menu should be shown or not
		/// </summary>
		public bool ShowDevelopmentMenu
		{
			get { return this.showDevelopmentMenu.Value; }
			set { this.showDevelopmentMenu.Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the community menu should be shown or not
		/// </summary>
		public bool ShowCommunity
		{
			get { return this.showCommunity.Value; }
			set { this.showCommunity.Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the parts of the export of legacy Elteno Action Analysis to powerpoint are enabled
		/// </summary>
		public bool EnableCompatibilityPptExport
		{
			get { return this.enableCompatibilityPptExport.Value; }
			set { this.enableCompatibilityPptExport.Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the parts of the html export are enabled
		/// </summary>
		public bool EnableHtmlExport
		{
			get { return this.enableHtmlExport.Value; }
			set { this.enableHtmlExport.Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether printing is enabled
		/// </summary>
		public bool EnablePrint
		{
			get { return this.enablePrint.Value; }
			set { this.enablePrint.Value = value; }
		}

		/// <summary>
		/// Gets a value indicating whether to show the popup notifications or not
		/// </summary>
		public bool PopupNotificationsByDefault
		{
			get { return popupNotificationsByDefault.Value; }
		}

		/// <summary>
		/// Gets the graphics backend override
		/// </summary>
		public GraphicsBackend? GraphicsBackendOverride
		{
			get
			{
				// Enum.TryParse also accepts numeric strings and is case-sensitive here. Any value
				// that fails to parse reads as no override.
				if(Enum.TryParse(graphicsBackend.Value, out GraphicsBackend backend))
				{
					return backend;
				}

				return null;
			}
			set
			{
				// Null clears the override by storing an empty string, which the getter reads back
				// as null.
				graphicsBackend.Value = value.HasValue ? value.ToString() : string.Empty;
			}
		}
	}
}
