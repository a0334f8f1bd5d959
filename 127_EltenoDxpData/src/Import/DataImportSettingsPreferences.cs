/*
 * Declares the data-import preference set, filed under category "Application" and subcategory
 * "DataImportPreferences". Each field is a PreferenceProperty that the constructor registers
 * through AddPreference with a name, version "1.0", a persistence scope, usage NotEditable and a
 * default value, plus bounds for the integer limits. The public properties read, and mostly also
 * write, that property's Value. All of them are server scoped except
 * showCompactDataLoadingSettings, which is Local. The two Has…Value properties let
 * DataImportSettings.LoadSettings tell whether a user or group supplied a connector row limit, so
 * that it can fall back to the application config when neither did.
 */
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// The compatibility entry records a bool field added at version 34.0, and its name text
	/// matches AllowExportRefreshTokenName; the two strings have to stay identical.
	/// </summary>
	[PersistenceVersion(34, 0)]
	[PersistenceCompatibilityFieldAdded(34, 0, "Allow copying refresh token for credentials profile", typeof(bool))]
	internal sealed class DataImportSettingsPreferences : PreferenceBase
	{
		private readonly PreferenceProperty<bool> enableAllowSavingDatabaseCredentials;
		private readonly PreferenceProperty<bool> allowSavingCredentialsForWmsLayers;
		private readonly PreferenceProperty<bool> allowSharingOfCachedDataBetweenUsers;
		private readonly PreferenceProperty<int> connectorImportRowLimit;
		private readonly PreferenceProperty<int> connectorExternalRowLimit;
		private readonly PreferenceProperty<int> tableVisualizationExternalRowLimit;
		private readonly PreferenceProperty<int> tableVisualizationStreamingDataRowLimit;
		/// <summary>
		/// This field is registered under the name "AllowedServerSideConnectors" and exposed as
		/// AllowedServerSideAdapters.
		/// </summary>
		private readonly PreferenceProperty<string[]> serverSideAdapters;
		/// <summary>
		/// The field names and stored names say "Save", but the public properties that read these
		/// two fields are named CachingBehavior.
		/// </summary>
		private readonly PreferenceProperty<DataCachingBehavior> defaultFileDataSourceSaveBehavior;
		private readonly PreferenceProperty<DataCachingBehavior> defaultPasswordProtectedFileDataSourceSaveBehavior;
		private readonly PreferenceProperty<bool> showCompactDataLoadingSettings;
		private readonly PreferenceProperty<bool> loadDataFromCustomDataSourcesOnApplicationThread;
		private readonly PreferenceProperty<bool> allowAddDataRecommendations;
		private readonly PreferenceProperty<bool> showColumnMatchPrompts;
		private readonly PreferenceProperty<bool> allowExportRefreshToken;
		private readonly PreferenceProperty<bool> loadDocumentDataInParallel;
		private readonly PreferenceProperty<bool> forceSerialDocumentDataLoading;

		/// <summary>
		/// The name strings are exposed as properties, so the same text that registers each
		/// preference can also be referred to by name.
		/// </summary>
		public static string AllowAddDataRecommendationsPreferenceName => "AllowAddDataRecommendations";

		public static string ShowColumnMatchPromptsPreferenceName => "ShowColumnMatchPrompts";

		public static string LoadDocumentDataInParallelPreferenceName => "LoadDocumentDataInParallel";

		/// <summary>
		/// This name and AllowExportRefreshTokenName are private and are used only in this class.
		/// </summary>
		private static string ForceSerialDocumentDataLoadingPreferenceName => "ForceSerialDocumentDataLoading";

		/// <summary>
		/// This must equal the field name given in the PersistenceCompatibilityFieldAdded attribute
		/// on the class.
		/// </summary>
		private static string AllowExportRefreshTokenName => "Allow copying refresh token for credentials profile";

		public DataImportSettingsPreferences()
		{
			// This preference, allowSharingOfCachedDataBetweenUsers and serverSideAdapters set
			// IgnoreUserValue to true; the other preferences do not set it.
			enableAllowSavingDatabaseCredentials = AddPreference(new PreferenceProperty<bool>("EnableAllowSavingDatabaseCredentials", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, true) { IgnoreUserValue = true });
			allowSavingCredentialsForWmsLayers = AddPreference(new PreferenceProperty<bool>("AllowSavingCredentialsForWmsLayers", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, true));
			allowSharingOfCachedDataBetweenUsers = AddPreference(new PreferenceProperty<bool>("AllowSharingOfCachedDataBetweenUsers", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, false) { IgnoreUserValue = true });
			// The import limit defaults to 0 and must lie between 0 and int.MaxValue.
			// DataImportSettings copies it only when HasConnectorImportRowLimitValue is true.
			connectorImportRowLimit = AddPreference(new PreferenceProperty<int>("ConnectorImportRowLimit", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, 0, 0, int.MaxValue));
			connectorExternalRowLimit = AddPreference(new PreferenceProperty<int>("ConnectorExternalRowLimit", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, 0, 1000, int.MaxValue));
			// Both table-visualization defaults come from the constants in DataImportSettings,
			// which DataImportSettings also uses as its starting values before LoadSettings runs,
			// so the two classes start with the same numbers (10000 and 100).
			tableVisualizationExternalRowLimit = AddPreference(new PreferenceProperty<int>("TableVisualizationExternalRowLimit", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, DataImportSettings.DefaultTablePlotExternalRowLimit, 1, int.MaxValue));
			tableVisualizationStreamingDataRowLimit = AddPreference(new PreferenceProperty<int>("TableVisualizationStreamingDataRowLimit", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, DataImportSettings.DefaultTablePlotStreamingDataRowLimit, 1, int.MaxValue));
			// The default is an empty array, so with no server value the list of allowed adapters
			// is empty rather than null.
			serverSideAdapters = AddPreference(new PreferenceProperty<string[]>("AllowedServerSideConnectors", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, new string[] { }) { IgnoreUserValue = true });
			defaultFileDataSourceSaveBehavior = AddPreference(new PreferenceProperty<DataCachingBehavior>("DefaultFileDataSourceSaveBehavior", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, DataCachingBehavior.Linked));
			defaultPasswordProtectedFileDataSourceSaveBehavior = AddPreference(new PreferenceProperty<DataCachingBehavior>("DefaultPasswordProtectedFileDataSourceSaveBehavior", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, DataCachingBehavior.Linked));
			// This is the only preference stored with Local scope; every other preference here is
			// Server scoped.
			showCompactDataLoadingSettings = AddPreference(new PreferenceProperty<bool>("showCompactDataLoadingSettings", "1.0", PreferencePersistenceScope.Local, PreferenceUsage.NotEditable, true));

			loadDataFromCustomDataSourcesOnApplicationThread = AddPreference(new PreferenceProperty<bool>("LoadDataFromCustomDataSourcesOnApplicationThread", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, false));
			allowAddDataRecommendations = AddPreference(new PreferenceProperty<bool>(AllowAddDataRecommendationsPreferenceName, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, true));
			showColumnMatchPrompts = AddPreference(new PreferenceProperty<bool>(ShowColumnMatchPromptsPreferenceName, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, true));
			loadDocumentDataInParallel = AddPreference(new PreferenceProperty<bool>(LoadDocumentDataInParallelPreferenceName, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, true));
			forceSerialDocumentDataLoading = AddPreference(new PreferenceProperty<bool>(ForceSerialDocumentDataLoadingPreferenceName, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, false));
			allowExportRefreshToken = AddPreference(new PreferenceProperty<bool>(AllowExportRefreshTokenName, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, false));
		}

		/// <summary>
		/// These two caching-behavior properties have getters only, so code using this class can
		/// read the defaults but not assign them.
		/// </summary>
		public DataCachingBehavior DefaultFileDataSourceCachingBehavior { get { return defaultFileDataSourceSaveBehavior.Value; } }

		public DataCachingBehavior DefaultPasswordProtectedFileDataSourceCachingBehavior { get { return defaultPasswordProtectedFileDataSourceSaveBehavior.Value; } }

		public bool EnableAllowSavingDatabaseCredentials
		{
			get { return enableAllowSavingDatabaseCredentials.Value; }
			set { enableAllowSavingDatabaseCredentials.Value = value; }
		}

		public bool AllowSavingCredentialsForWmsLayers
		{
			get { return allowSavingCredentialsForWmsLayers.Value; }
			set { allowSavingCredentialsForWmsLayers.Value = value; }
		}

		public bool AllowSharingOfCachedDataBetweenUsers
		{
			get { return allowSharingOfCachedDataBetweenUsers.Value; }
			set { allowSharingOfCachedDataBetweenUsers.Value = value; }
		}

		public int ConnectorImportRowLimit
		{
			get { return connectorImportRowLimit.Value; }
			set { connectorImportRowLimit.Value = value; }
		}

		public int ConnectorExternalRowLimit
		{
			get { return connectorExternalRowLimit.Value; }
			set { connectorExternalRowLimit.Value = value; }
		}

		public int TableVisualizationExternalRowLimit
		{
			get { return tableVisualizationExternalRowLimit.Value; }
			set { tableVisualizationExternalRowLimit.Value = value; }
		}

		public int TableVisualizationStreamingDataRowLimit
		{
			get { return tableVisualizationStreamingDataRowLimit.Value; }
			set { tableVisualizationStreamingDataRowLimit.Value = value; }
		}

		public string[] AllowedServerSideAdapters
		{
			get { return serverSideAdapters.Value; }
			set { serverSideAdapters.Value = value; }
		}

		public bool ShowCompactDataLoadingSettings
		{
			get { return showCompactDataLoadingSettings.Value; }
			set { showCompactDataLoadingSettings.Value = value; }
		}

		public bool AllowExportRefreshToken
		{
			get { return allowExportRefreshToken.Value; }
			set { allowExportRefreshToken.Value = value; }
		}

		/// <summary>
		/// This is true when either a user value or a group value exists for the import limit. For
		/// example, if only a group value is set, LoadSettings takes ConnectorImportRowLimit; if
		/// neither is set, it reads DataImport_ConnectorImportRowLimit from the application
		/// settings instead.
		/// </summary>
		public bool HasConnectorImportRowLimitValue
		{
			get { return connectorImportRowLimit.HasUserValue == true || connectorImportRowLimit.HasGroupValue == true; }
		}

		/// <summary>
		/// This follows the same rule for the external limit; when it is false, DataImportSettings
		/// uses DataImport_ConnectorExternalRowLimit from the application settings.
		/// </summary>
		public bool HasConnectorExternalRowLimitValue
		{
			get { return connectorExternalRowLimit.HasUserValue == true || connectorExternalRowLimit.HasGroupValue == true; }
		}

		/// <summary>
		/// Category and SubCategory return fixed strings that place this preference set as
		/// Application / DataImportPreferences.
		/// </summary>
		public override string Category
		{
			get { return "Application"; }
		}

		public override string SubCategory
		{
			get { return "DataImportPreferences"; }
		}

		/// <summary>
		/// This property is read-only, and DataImportSettings.LoadSettings caches its value.
		/// </summary>
		public bool LoadDataFromCustomDataSourcesOnApplicationThread => loadDataFromCustomDataSourcesOnApplicationThread.Value;

		public bool AllowAddDataRecommendations
		{
			get { return allowAddDataRecommendations.Value; }
			set { allowAddDataRecommendations.Value = value; }
		}

		public bool ShowColumnMatchPrompts
		{
			get { return showColumnMatchPrompts.Value; }
			set { showColumnMatchPrompts.Value = value; }
		}

		/// <summary>
		/// LoadDocumentDataInParallel and ForceSerialDocumentDataLoading are separate preferences;
		/// nothing in this class ties one value to the other.
		/// </summary>
		public bool LoadDocumentDataInParallel
		{
			get { return loadDocumentDataInParallel.Value; }
			set { loadDocumentDataInParallel.Value = value; }
		}

		/// <summary>
		/// This property has no setter, unlike LoadDocumentDataInParallel, so it can only be read
		/// here.
		/// </summary>
		public bool ForceSerialDocumentDataLoading => forceSerialDocumentDataLoading.Value;
	}
}
