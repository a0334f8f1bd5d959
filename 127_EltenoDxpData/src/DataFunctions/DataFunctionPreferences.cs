using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// Holds preferences for script engine execution mode and locations
	/// </summary>
	[PersistenceVersion(4, 0)]
	internal sealed class DataFunctionPreferences : PreferenceBase
	{
		/// <summary>
		/// Gets whether to use the default server URL.
		/// </summary>
		public bool UseDefaultServerURL
		{
			get => useDefaultServerURL.Value;

			set => useDefaultServerURL.Value = value;
		}

		/// <summary>
		/// Gets the server URL to use with the script engine
		/// </summary>
		public string CustomServerURL
		{
			get => customServerURL.Value;

			set => customServerURL.Value = value;
		}

		/// <summary>
		/// Gets whether to use a locally installed DALDATRO engine.
		/// </summary>
		public bool UseLocalEngine
		{
			get => useLocalEngine.Value;

			set => useLocalEngine.Value = value;
		}

		/// <summary>
		/// Gets whether the debug flag should be passed in DALDATRO execution
		/// </summary>
		public bool EnableDebug
		{
			get => enableDebug.Value;
			set => enableDebug.Value = value;
		}

		/// <summary>
		/// Gets whether a function icon should be shown in visualizations affected by the function.
		/// </summary>
		public bool ShowFxIconInVisualizations
		{
			get => showFxIconInVisualizations.Value;
			set => showFxIconInVisualizations.Value = value;
		}

		public bool GroupOptionalInputParameters
		{
			get => groupOptionalParameters.Value;
			set => groupOptionalParameters.Value = value;
		}

		public bool PythonHotSpares
		{
			get => pythonHotSpares.Value;
			set => pythonHotSpares.Value = value;
		}

		public int PythonNoOfDefaultHotSpares
		{
			get => pythonNoOfDefaultHotSpares.Value;
			set => pythonNoOfDefaultHotSpares.Value = value;
		}

		public int PythonNoOfPackageSpecificHotSpares
		{
			get => pythonNoOfPackageSpecificHotSpares.Value;
			set => pythonNoOfPackageSpecificHotSpares.Value = value;
		}

		public int PythonHotSpareTimeOutInSecond
		{
			get => pythonHotSpareTimeOutInSecond.Value;
			set => pythonHotSpareTimeOutInSecond.Value = value;
		}

		// Should not be used in public API, only in for testing it shoud be ok.
		public bool IgnoreTrustCheck
		{
			get => ignoreTrustCheck.Value;
			set => ignoreTrustCheck.Value = value;
		}

		// Only to be used by server settings in Data Function Editor, not a user setting.
		public bool UseDefaultPythonEngine
		{
			get => useDefaultPythonEngine.Value;
			set => useDefaultPythonEngine.Value = value;
		}

		// Only to be used by server settings in Data Function Editor, not a user setting.
		public bool AllowLocalDefaultPythonIfAvailable
		{
			get => allowLocalDefaultPythonIfAvailable.Value;
			set => allowLocalDefaultPythonIfAvailable.Value = value;
		}

		// Only to be used by the Data Function Editor, not a user setting.
		public string CustomPythonFilename
		{
			get => customPythonFilename.Value;
			set => customPythonFilename.Value = value;
		}


		public string PinnedFunctionDefinitions
		{
			get => pinnedFunctionDefinitions.Value;

			set => pinnedFunctionDefinitions.Value = value;
		}

		public string PythonRepositoryIndexUrl
		{
			get => pythonRepositoryIndexUrl.Value;

			set => pythonRepositoryIndexUrl.Value = value;
		}

		public string PythonToolsProxyUrl
		{
			get => pythonToolsProxyUrl.Value;

			set => pythonToolsProxyUrl.Value = value;
		}

		public bool PythonToolsProxyAutodetect
		{
			get => pythonToolsProxyAutodetect.Value;

			set => pythonToolsProxyAutodetect.Value = value;
		}

		/// <summary>
		/// Gets or sets if Python should encode strings used in SBDF messages using run length encoding.
		/// </summary>
		public bool PythonUseRleSbdf
		{
			get => pythonUseRleSbdf.Value;

			set => pythonUseRleSbdf.Value = value;
		}

		/// <summary>
		/// Gets or sets if R should encode strings used in SBDF messages using run length encoding.
		/// </summary>
		public bool RUseRleSbdf
		{
			get => rUseRleSbdf.Value;

			set => rUseRleSbdf.Value = value;
		}

		/// <summary>
		/// Gets or sets if DALDATRO should encode strings used in SBDF messages using run length encoding.
		/// </summary>
		public bool DaldatroUseRleSbdf
		{
			get => daldatroUseRleSbdf.Value;

			set => daldatroUseRleSbdf.Value = value;
		}

		public void ResetPinnedFunctions()
		{
			// would have been nice to have a ResetToDefaults on the preferences
			// but reset individually.
			Reset(pinnedFunctionDefinitions.Name);
			// Save is needed after Reset so the cleared value persists beyond this session.
			Save();
		}

		#region Preferences code

		// All names should be consistent across local and server preference.
		public const string DefaultNameUseDefaultServerURL = "UseDefaultServerURL";
		/// <summary>
		/// The stored key is "DefaultCustomServerURL", not the property name; renaming it would
		/// orphan values already saved under this key.
		/// </summary>
		public const string DefaultNameCustomServerURL = "DefaultCustomServerURL";
		public const string DefaultNameUseLocalEngine = "UseLocalEngine";
		public const string DefaultNameEnableDebug = "EnableDebug";
		public const string DefaultNameShowFxIconInVisualizations = "ShowFxIconInVisualizations";
		public const string DefaultNameUseDefaultPythonEngine = "UseDefaultPythonEngine";
		public const string DefaultNameCustomPythonFilename = "CustomPythonFilename";
		public const string DefaultNameAllowLocalDefaultPythonIfAvailable = "AllowLocalDefaultPythonIfAvailable";
		/// <summary>
		/// Names here are the keys shared with the server-side preferences, so each must match the
		/// server spelling exactly, including case.
		/// </summary>
		public const string DefaultNamePythonRepositoryIndexUrl = "PythonPackageRepositoryIndexURL";
		public const string DefaultNamePythonToolsProxyUrl = "PythonToolsProxyURL";
		public const string DefaultNamePythonToolsProxyAutodetect = "PythonToolsProxyAutodetect";
		public const string DefaultNameRUseRleSbdf = "RServiceUseRunLengthEncoding";
		public const string DefaultNameDaldatroUseRleSbdf = "DaldatroServiceUseRunLengthEncoding";
		public const string DefaultNamePythonUseRleSbdf = "PythonServiceUseRunLengthEncoding";
		public const string DefaultNameLocalPythonHotSpares = "LocalPythonHotSpares";
		public const string DefaultNameLocalPythonNoOfDefaultHotSpares = "LocalPythonNoOfDefaultHotSpares";
		public const string DefaultNameLocalPythonNoOfPackageSpecificHotSpares = "LocalPythonNoOfPackageSpecificHotSpares";
		public const string DefaultNameLocalPythonHotSpareTimeOutInSecond = "LocalPythonHotSpareTimeOutInSecond";

		// Only has default value, used to initialize the data function editor
		public const bool DefaultUseDefaultServerURL = true;
		/// <summary>
		/// Empty strings, not null, are used as defaults so string preferences always have a value
		/// to persist.
		/// </summary>
		public const string DefaultCustomServerURL = "";
		public const bool DefaultUseLocalDALDATROEngine = true;
		public const bool DefaultEnableDebug = false;
		public const bool DefaultUseDefaultPythonEngine = true;
		public const bool DefaultAllowLocalDefaultPythonIfAvailable = true;
		public const string DefaultCustomPythonFilename = "";
		public const string DefaultPythonRepositoryIndexUrl = "";
		public const string DefaultPythonToolsProxyUrl = "";
		public const bool DefaultPythonToolsProxyAutodetect = true;

		/// <summary>
		/// Default value for whether to use Run Length Encoding in SBDF messages.
		/// </summary>
		public const bool DefaultRUseRleSbdf = true;

		/// <summary>
		/// Default value for whether to use Run Length Encoding in SBDF messages.
		/// </summary>
		public const bool DefaultDaldatroUseRleSbdf = true;

		/// <summary>
		/// Default value for whether to use Run Length Encoding in SBDF messages.
		/// </summary>
		public const bool DefaultPythonUseRleSbdf = true;

		public const bool DefaultLocalPythonHotSpares = true;
		/// <summary>
		/// Default pool of three general hot spares and one per package, each kept for at most 600
		/// seconds.
		/// </summary>
		public const int DefaultLocalPythonNoOfDefaultHotSpares = 3;
		public const int DefaultLocalPythonNoOfPackageSpecificHotSpares = 1;
		public const int DefaultLocalPythonHotSpareTimeOutInSecond = 600;

		private readonly PreferenceProperty<bool> useDefaultServerURL;
		private readonly PreferenceProperty<string> customServerURL;
		private readonly PreferenceProperty<bool> useLocalEngine;
		private readonly PreferenceProperty<bool> enableDebug;
		private readonly PreferenceProperty<bool> showFxIconInVisualizations;
		private readonly PreferenceProperty<bool> ignoreTrustCheck;
		private readonly PreferenceProperty<bool> useDefaultPythonEngine;
		private readonly PreferenceProperty<bool> allowLocalDefaultPythonIfAvailable;
		private readonly PreferenceProperty<string> customPythonFilename;
		private readonly PreferenceProperty<bool> rUseRleSbdf;
		private readonly PreferenceProperty<string> pinnedFunctionDefinitions;
		private readonly PreferenceProperty<string> pythonRepositoryIndexUrl;
		private readonly PreferenceProperty<string> pythonToolsProxyUrl;
		private readonly PreferenceProperty<bool> pythonToolsProxyAutodetect;
		private readonly PreferenceProperty<bool> pythonUseRleSbdf;
		private readonly PreferenceProperty<bool> daldatroUseRleSbdf;
		private readonly PreferenceProperty<bool> groupOptionalParameters;
		private readonly PreferenceProperty<bool> pythonHotSpares;
		private readonly PreferenceProperty<int> pythonNoOfDefaultHotSpares;
		private readonly PreferenceProperty<int> pythonNoOfPackageSpecificHotSpares;
		private readonly PreferenceProperty<int> pythonHotSpareTimeOutInSecond;

		/// <summary>
		/// Creates an instance of DataFunctionPreferences.
		/// </summary>
		public DataFunctionPreferences()
		{
			useDefaultServerURL =
				AddPreference(new PreferenceProperty<bool>(DefaultNameUseDefaultServerURL, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, DefaultUseDefaultServerURL));
			customServerURL =
				AddPreference(new PreferenceProperty<string>(DefaultNameCustomServerURL, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, DefaultCustomServerURL));
			useLocalEngine =
				AddPreference(new PreferenceProperty<bool>(DefaultNameUseLocalEngine, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, DefaultUseLocalDALDATROEngine));
			enableDebug =
				AddPreference(new PreferenceProperty<bool>(DefaultNameEnableDebug, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, DefaultEnableDebug));
			showFxIconInVisualizations =
				AddPreference(new PreferenceProperty<bool>(DefaultNameShowFxIconInVisualizations, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
			// IgnoreUserValue is set so a stored user value does not take effect for this flag.
			ignoreTrustCheck =
				AddPreference(new PreferenceProperty<bool>("IgnoreTrustCheck", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, false)
				{
					IgnoreUserValue = true
				});
			useDefaultPythonEngine =
				AddPreference(new PreferenceProperty<bool>(DefaultNameUseDefaultPythonEngine, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultUseDefaultPythonEngine));
			allowLocalDefaultPythonIfAvailable =
				AddPreference(new PreferenceProperty<bool>(DefaultNameAllowLocalDefaultPythonIfAvailable, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultAllowLocalDefaultPythonIfAvailable));
			customPythonFilename =
				AddPreference(new PreferenceProperty<string>(DefaultNameCustomPythonFilename, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, DefaultCustomPythonFilename));

			// Empty string is the reset state that ResetPinnedFunctions restores.
			pinnedFunctionDefinitions =
				AddPreference<string>(new PreferenceProperty<string>("PinnedFunctionDefinitions", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, string.Empty));
			pythonRepositoryIndexUrl =
				AddPreference(new PreferenceProperty<string>(DefaultNamePythonRepositoryIndexUrl, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultPythonRepositoryIndexUrl));
			pythonToolsProxyUrl =
				AddPreference(new PreferenceProperty<string>(DefaultNamePythonToolsProxyUrl, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultPythonToolsProxyUrl));
			pythonToolsProxyAutodetect =
				AddPreference(new PreferenceProperty<bool>(DefaultNamePythonToolsProxyAutodetect, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultPythonToolsProxyAutodetect));
			rUseRleSbdf =
				AddPreference(new PreferenceProperty<bool>(DefaultNameRUseRleSbdf, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultRUseRleSbdf));
			daldatroUseRleSbdf =
				AddPreference(new PreferenceProperty<bool>(DefaultNameDaldatroUseRleSbdf, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultDaldatroUseRleSbdf));
			pythonUseRleSbdf =
				AddPreference(new PreferenceProperty<bool>(DefaultNamePythonUseRleSbdf, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultPythonUseRleSbdf));

			// Global scope with User usage, unlike the Python settings below which are User scope
			// with Application usage.
			groupOptionalParameters =
				AddPreference(new PreferenceProperty<bool>("GroupOptionalParameters", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));

			// Must not change scopes on the following for backwards compatibility
			pythonHotSpares =
				AddPreference(new PreferenceProperty<bool>(DefaultNameLocalPythonHotSpares, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultLocalPythonHotSpares));
			pythonNoOfDefaultHotSpares =
				AddPreference(new PreferenceProperty<int>(DefaultNameLocalPythonNoOfDefaultHotSpares, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultLocalPythonNoOfDefaultHotSpares));
			pythonNoOfPackageSpecificHotSpares =
				AddPreference(new PreferenceProperty<int>(DefaultNameLocalPythonNoOfPackageSpecificHotSpares, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultLocalPythonNoOfPackageSpecificHotSpares));
			pythonHotSpareTimeOutInSecond =
				AddPreference(new PreferenceProperty<int>(DefaultNameLocalPythonHotSpareTimeOutInSecond, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, DefaultLocalPythonHotSpareTimeOutInSecond));
		}

		/// <summary>
		/// Gets the category of the preferences, it is used to group preferences
		/// </summary>
		public override string Category => "DataFunctions";

		/// <summary>
		/// Gets the subcategory of the preferences, it is used to group preferences
		/// </summary>
		public override string SubCategory => "DataFunctionsPreferences";
		#endregion

		/// <summary>
		/// These flags are plain properties, not preferences, so they are never persisted and reset
		/// to false on each new instance.
		/// </summary>
		public bool AssumeDaldatroIsContainerized { get; set; }
		public bool AssumePythonIsContainerized { get; set; }
		public bool AssumeRIsContainerized { get; set; }

		/// <summary>
		/// Returns null when the default server is in use, so callers treat null as "no custom
		/// server"; an empty custom URL is still returned as an empty string, not null.
		/// </summary>
		public string GetCustomSplusServer()
		{
			if (!UseDefaultServerURL)
				return CustomServerURL;
			return null;
		}
	}
}
