using System;
using System.Configuration;
using System.Linq;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// How the client talks to the server over HTTP and SOAP: time-outs, connections, pings,
	/// logging of the traffic and who gets Windows credentials. Read from the section
	/// <c>Elteno.Dxp.Services</c> of the program's .config file; every value the file leaves out
	/// keeps its default.
	/// </summary>
	internal sealed class ServicesSettings : ConfigurationSection
	{
		/// <summary>
		/// The name of the section in the program's .config file.
		/// </summary>
		internal const string SectionName = "Elteno.Dxp.Services";

		private static readonly Lazy<ServicesSettings> instance = new Lazy<ServicesSettings>(Load);

		/// <summary>
		/// Gets the settings of this program.
		/// </summary>
		internal static ServicesSettings Instance
		{
			get { return instance.Value; }
		}

		/// <summary>Milliseconds a web request may take.</summary>
		internal Setting<int> Timeout
		{
			get { return new Setting<int>(TimeoutMilliseconds); }
		}

		/// <summary>Whether connections are kept open between requests.</summary>
		internal Setting<bool> KeepAlive
		{
			get { return new Setting<bool>(KeepAliveEnabled); }
		}

		/// <summary>Milliseconds a ping of the server may take.</summary>
		internal Setting<int> PingTimeout
		{
			get { return new Setting<int>(PingTimeoutMilliseconds); }
		}

		/// <summary>Milliseconds between two pings of the server.</summary>
		internal Setting<int> PingInterval
		{
			get { return new Setting<int>(PingIntervalMilliseconds); }
		}

		[ConfigurationProperty("timeout", DefaultValue = 100000)]
		private int TimeoutMilliseconds
		{
			get { return (int)this["timeout"]; }
		}

		[ConfigurationProperty("keepAlive", DefaultValue = true)]
		private bool KeepAliveEnabled
		{
			get { return (bool)this["keepAlive"]; }
		}

		[ConfigurationProperty("pingTimeout", DefaultValue = 10000)]
		private int PingTimeoutMilliseconds
		{
			get { return (int)this["pingTimeout"]; }
		}

		[ConfigurationProperty("pingInterval", DefaultValue = 60000)]
		private int PingIntervalMilliseconds
		{
			get { return (int)this["pingInterval"]; }
		}

		/// <summary>Which hosts get the user's Windows credentials.</summary>
		[ConfigurationProperty("authentication")]
		internal AuthenticationElement Authentication
		{
			get { return (AuthenticationElement)this["authentication"]; }
		}

		/// <summary>Whether compressed (gzip, deflate) responses are accepted and decoded.</summary>
		[ConfigurationProperty("httpDecodingEnabled", DefaultValue = true)]
		internal bool HttpDecodingEnabled
		{
			get { return (bool)this["httpDecodingEnabled"]; }
		}

		/// <summary>Whether credential prompts are owned by the application's window.</summary>
		[ConfigurationProperty("useParentWindowWhenPrompting", DefaultValue = true)]
		internal bool UseParentWindowWhenPrompting
		{
			get { return (bool)this["useParentWindowWhenPrompting"]; }
		}

		/// <summary>Whether the HTTP traffic is written to the log.</summary>
		[ConfigurationProperty("httpLoggingEnabled", DefaultValue = false)]
		internal bool HttpLoggingEnabled
		{
			get { return (bool)this["httpLoggingEnabled"]; }
		}

		/// <summary>Whether the logged traffic is written as whole requests rather than packets.</summary>
		[ConfigurationProperty("httpLoggingJoinEnabled", DefaultValue = false)]
		internal bool HttpLoggingJoinEnabled
		{
			get { return (bool)this["httpLoggingJoinEnabled"]; }
		}

		/// <summary>Bytes of each body that are logged; 0 leaves it to the log level.</summary>
		[ConfigurationProperty("httpLoggingMaxDataSize", DefaultValue = 0)]
		internal int HttpLoggingMaxDataSize
		{
			get { return (int)this["httpLoggingMaxDataSize"]; }
		}

		/// <summary>Whether the logged traffic is filtered to the client's own requests.</summary>
		[ConfigurationProperty("httpLoggingFilterEnabled", DefaultValue = false)]
		internal bool HttpLoggingFilterEnabled
		{
			get { return (bool)this["httpLoggingFilterEnabled"]; }
		}

		/// <summary>Whether small packets are held back to be sent together.</summary>
		[ConfigurationProperty("useNagleAlgorithm", DefaultValue = false)]
		internal bool UseNagleAlgorithm
		{
			get { return (bool)this["useNagleAlgorithm"]; }
		}

		/// <summary>Connections to one server allowed per processor core.</summary>
		[ConfigurationProperty("maxHttpConnectionsPerCore", DefaultValue = 4)]
		internal int MaxHttpConnectionsPerCore
		{
			get { return (int)this["maxHttpConnectionsPerCore"]; }
		}

		/// <summary>Seconds an unused connection stays open.</summary>
		[ConfigurationProperty("connectionIdleTimeoutSeconds", DefaultValue = 100)]
		internal int ConnectionIdleTimeoutSeconds
		{
			get { return (int)this["connectionIdleTimeoutSeconds"]; }
		}

		/// <summary>Seconds a pooled connection is used before it is replaced.</summary>
		[ConfigurationProperty("pooledConnectionLifetimeSeconds", DefaultValue = 600)]
		internal int PooledConnectionLifetimeSeconds
		{
			get { return (int)this["pooledConnectionLifetimeSeconds"]; }
		}

		/// <summary>Whether the older HTTP client is used on .NET Core.</summary>
		[ConfigurationProperty("useLegacyHttpClientForCore", DefaultValue = false)]
		internal bool UseLegacyHttpClientForCore
		{
			get { return (bool)this["useLegacyHttpClientForCore"]; }
		}

		/// <summary>Whether the native client may use HTTP/2.</summary>
		[ConfigurationProperty("http2Enabled", DefaultValue = false)]
		internal bool Http2Enabled
		{
			get { return (bool)this["http2Enabled"]; }
		}

		/// <summary>Whether the native client honours HTTP Strict Transport Security.</summary>
		[ConfigurationProperty("hstsEnabled", DefaultValue = false)]
		internal bool HstsEnabled
		{
			get { return (bool)this["hstsEnabled"]; }
		}

		/// <summary>Kilobytes a SOAP answer may hold.</summary>
		[ConfigurationProperty("soapReceivedMessageSizeKb", DefaultValue = 65536)]
		internal int SoapReceivedMessageSizeKb
		{
			get { return (int)this["soapReceivedMessageSizeKb"]; }
		}

		/// <summary>How deep the elements of a SOAP answer may nest.</summary>
		[ConfigurationProperty("soapMessageMaxDepth", DefaultValue = 32)]
		internal int SoapMessageMaxDepth
		{
			get { return (int)this["soapMessageMaxDepth"]; }
		}

		private static ServicesSettings Load()
		{
			return ConfigurationManager.GetSection(SectionName) as ServicesSettings ?? new ServicesSettings();
		}

		/// <summary>
		/// One setting's value.
		/// </summary>
		/// <typeparam name="T">The type of the value.</typeparam>
		internal struct Setting<T>
		{
			internal Setting(T value)
			{
				Value = value;
			}

			internal T Value { get; }
		}

		/// <summary>
		/// Which hosts the client sends the user's Windows credentials to without asking.
		/// </summary>
		internal sealed class AuthenticationElement : ConfigurationElement
		{
			/// <summary>Whether every host gets them.</summary>
			[ConfigurationProperty("allowAutomaticLogonPolicyForWindowsCredentialsOnAllDomains", DefaultValue = false)]
			internal bool AllowAutomaticLogonPolicyForWindowsCredentialsOnAllDomains
			{
				get { return (bool)this["allowAutomaticLogonPolicyForWindowsCredentialsOnAllDomains"]; }
			}

			/// <summary>The hosts (a leading "*." for a whole domain) that get them, comma separated in the file.</summary>
			internal string[] HostsToAuthenticate
			{
				get
				{
					return (HostsToAuthenticateText ?? string.Empty)
						.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(host => host.Trim())
						.Where(host => host.Length > 0)
						.ToArray();
				}
			}

			[ConfigurationProperty("hostsToAuthenticate", DefaultValue = "")]
			private string HostsToAuthenticateText
			{
				get { return (string)this["hostsToAuthenticate"]; }
			}
		}
	}
}
