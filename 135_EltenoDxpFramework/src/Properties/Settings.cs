using System;
using System.Configuration;

namespace Elteno.Dxp.Framework.Properties
{
	/// <summary>
	/// The application settings of Elteno.Dxp.Framework, read from the program's .config file
	/// (section Elteno.Dxp.Framework.Properties.Settings); each default applies when the file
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
		/// TLS versions the HTTP client allows, comma separated names of SecurityProtocolType.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("Tls12")]
		public string AllowedTlsVersions
		{
			get { return (string)this[nameof(AllowedTlsVersions)]; }
		}

		/// <summary>
		/// Whether objects reached by the finalizer without being disposed are logged.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool FinalizerLoggingEnabled
		{
			get { return (bool)this[nameof(FinalizerLoggingEnabled)]; }
		}

		/// <summary>
		/// Whether work items that are still alive are logged.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool LogLiveWorkItems
		{
			get { return (bool)this[nameof(LogLiveWorkItems)]; }
		}

		/// <summary>
		/// Whether the live work item log includes terminated work items.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool LogLiveWorkItemsAlsoTerminated
		{
			get { return (bool)this[nameof(LogLiveWorkItemsAlsoTerminated)]; }
		}

		/// <summary>
		/// Percentage of the live work items that are logged.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("100")]
		public int LogLiveWorkItemsPercentage
		{
			get { return (int)this[nameof(LogLiveWorkItemsPercentage)]; }
		}

		/// <summary>
		/// Seconds to wait for the user to answer an OAuth2 login prompt.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("300")]
		public int OAuth2_PromptTimeoutSeconds
		{
			get { return (int)this[nameof(OAuth2_PromptTimeoutSeconds)]; }
		}

		/// <summary>
		/// The logon type (as the Windows LogonUser function takes it; 2 is an interactive logon)
		/// with which data sources log on the Windows user they impersonate.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("2")]
		public int WindowIdentityImpersonationLogonType
		{
			get { return (int)this[nameof(WindowIdentityImpersonationLogonType)]; }
		}

		/// <summary>
		/// Seconds the service registry waits for references to be released on shut down.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("30")]
		public int ServiceRegistryMaxShutDownTimeSec
		{
			get { return (int)this[nameof(ServiceRegistryMaxShutDownTimeSec)]; }
		}

		/// <summary>
		/// Whether session cookies are set in the browser control after a federated login.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool SetCookiesFederated
		{
			get { return (bool)this[nameof(SetCookiesFederated)]; }
		}

		/// <summary>
		/// Whether a cached transient error expires at its maximum age even when it is read meanwhile.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool ThreadingCache_TransientErrorHasAbsoluteMaxAge
		{
			get { return (bool)this[nameof(ThreadingCache_TransientErrorHasAbsoluteMaxAge)]; }
		}

		/// <summary>
		/// How long a transient error stays in the threading caches.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("00:01:00")]
		public TimeSpan ThreadingCache_TransientErrorMaxAge
		{
			get { return (TimeSpan)this[nameof(ThreadingCache_TransientErrorMaxAge)]; }
		}

		/// <summary>
		/// Worker threads allowed per processor core.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("2")]
		public int ThreadingModel_MaxNumberOfThreadsPerCore
		{
			get { return (int)this[nameof(ThreadingModel_MaxNumberOfThreadsPerCore)]; }
		}

		/// <summary>
		/// Whether certificates are verified as the process identity rather than the user.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool VerifyCertificateUsingProcessIdentity
		{
			get { return (bool)this[nameof(VerifyCertificateUsingProcessIdentity)]; }
		}

		/// <summary>
		/// Whether the product's own certificates are verified without a revocation check.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool VerifyEltenoCertificateWithoutRevocationCheck
		{
			get { return (bool)this[nameof(VerifyEltenoCertificateWithoutRevocationCheck)]; }
		}

		/// <summary>
		/// Whether third-party certificates are verified without a revocation check.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("False")]
		public bool VerifyThirdPartyCertificateWithoutRevocationCheck
		{
			get { return (bool)this[nameof(VerifyThirdPartyCertificateWithoutRevocationCheck)]; }
		}

		/// <summary>
		/// Whether WinHTTP decodes compressed responses.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("True")]
		public bool WinHttp_HttpDecodingEnabled
		{
			get { return (bool)this[nameof(WinHttp_HttpDecodingEnabled)]; }
		}
	}
}
