using System.Configuration;

namespace Elteno.Dxp.Internal.Properties
{
	/// <summary>
	/// The application settings of Elteno.Dxp.Internal, read from the program's .config file
	/// (section Elteno.Dxp.Internal.Properties.Settings); each default applies when the file
	/// sets nothing.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		/// <summary>
		/// Dispose tracker hits of one type after which allocation stack traces are recorded; 0 turns it off.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("0")]
		public int EnableDisposeTrackerStackTracesAfterHits
		{
			get { return (int)this[nameof(EnableDisposeTrackerStackTracesAfterHits)]; }
		}

		/// <summary>
		/// Hours after which a dispose tracker hit is forgotten.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("24")]
		public int ClearDisposeTrackerHitsAfterHours
		{
			get { return (int)this[nameof(ClearDisposeTrackerHitsAfterHours)]; }
		}

		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool DisablePerformanceCounters
		{
			get { return (bool)this[nameof(DisablePerformanceCounters)]; }
		}

		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool UseProfileOptimization
		{
			get { return (bool)this[nameof(UseProfileOptimization)]; }
		}

		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool CrashIfLoadingCrashwpnowanalysis
		{
			get { return (bool)this[nameof(CrashIfLoadingCrashwpnowanalysis)]; }
		}

		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool FinalizerLoggingEnabled
		{
			get { return (bool)this[nameof(FinalizerLoggingEnabled)]; }
		}

		/// <summary>
		/// Overrides the name of the settings folder; empty keeps the product's own.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("")]
		public string SettingsFolderName
		{
			get { return (string)this[nameof(SettingsFolderName)]; }
		}

		/// <summary>
		/// Overrides the folder the settings folder is placed in; empty keeps the user's
		/// application data folder.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("")]
		public string SettingsRootFolder
		{
			get { return (string)this[nameof(SettingsRootFolder)]; }
		}

		/// <summary>
		/// Overrides the temporary folder; empty keeps the system's.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("")]
		public string TempFolder
		{
			get { return (string)this[nameof(TempFolder)]; }
		}

		/// <summary>
		/// Whether the client spreads its requests over the servers of a load-balanced cluster.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("True")]
		public bool ClientLoadBalancing_Enabled
		{
			get { return (bool)this[nameof(ClientLoadBalancing_Enabled)]; }
		}

		/// <summary>
		/// Whether hosts in the machine's own domain get Windows credentials without asking.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("True")]
		public bool TrustLocalDomainForSecuritySensitiveData
		{
			get { return (bool)this[nameof(TrustLocalDomainForSecuritySensitiveData)]; }
		}

		/// <summary>
		/// Comma separated TLS versions (SecurityProtocolType names) allowed besides the system
		/// default; empty keeps the system default.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("")]
		public string AllowedTlsVersions
		{
			get { return (string)this[nameof(AllowedTlsVersions)]; }
		}

		/// <summary>
		/// Milliseconds to wait before a failed web service request is tried again.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("1000")]
		public int WebService_RetryAttemptDelayMilliseconds
		{
			get { return (int)this[nameof(WebService_RetryAttemptDelayMilliseconds)]; }
		}

		/// <summary>
		/// Upper bound of the random milliseconds added to the retry delay.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("500")]
		public int WebService_RetryAttemptJitterMilliseconds
		{
			get { return (int)this[nameof(WebService_RetryAttemptJitterMilliseconds)]; }
		}

		/// <summary>
		/// Number of times a web service request is tried before the client gives up.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("3")]
		public int WebService_RetryAttemptCount
		{
			get { return (int)this[nameof(WebService_RetryAttemptCount)]; }
		}

		/// <summary>
		/// Milliseconds the download of a server's manifest may take.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("30000")]
		public int ManifestDownloadTimeoutMilliseconds
		{
			get { return (int)this[nameof(ManifestDownloadTimeoutMilliseconds)]; }
		}
	}
}
