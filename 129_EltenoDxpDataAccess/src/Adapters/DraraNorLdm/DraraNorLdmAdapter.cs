/*
 * Describes one LiveView data source from fixed settings, built either from explicit values or
 * from an XML node, and writes the same settings back to XML. Whenever it connects, tests
 * credentials, asks for token settings or builds an alert-rules link, it first turns the server
 * string into a LiveViewURI. CreateConnection checks that URI, captures the current thread
 * settings and bundles them with the credentials into a connection config. Credential tests open a
 * short-lived connection, call TestConnection on it and dispose it. The adapter's own fields are
 * readonly and its own properties get-only, so its settings are fixed once constructed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using DraraNor.LiveView.API;
using DraraNor.SB.Client;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	/// <summary>
	/// Provides a DraraNor data source.
	/// </summary>
	[ImmutableObject(true)]
	internal sealed class DraraNorLdmAdapter : DataAdapter
	{
		private readonly DataAdapterAuthenticationMethod authenticationMethod;
		private readonly DraraNorLdmTlsMode tlsMode;
		/// <summary>
		/// Holds either "host:port" text or a full LiveView URI string; it is re-parsed by
		/// TryGetLiveViewUri each time a URI is needed.
		/// </summary>
		private readonly string server;

		/// <summary>
		/// These element names are shared by the XML constructor and WriteToXmlCore, so saved
		/// settings load back under the same names.
		/// </summary>
		private const string AuthenticationModeXmlLocalName = "AuthenticationMode";
		private const string TlsModeXmlLocalName = "TlsMode";
		private const string UseCompressionXmlLocalName = "UseCompression";
		private const string ServerXmlLocalName = "Server";
		private const string IncludeSysTablesXmlLocalName = "IncludeSysTables";

		private const string ShowAlertingLinkXmlLocalName = "ShowAlertingLink";

		public DraraNorLdmAdapter(DataAdapterAuthenticationMethod authenticationMethod, DraraNorLdmTlsMode tlsMode, bool useCompression, string server, bool includeSysTables, bool showAlertingLink)
		{
			this.authenticationMethod = authenticationMethod;
			this.tlsMode = tlsMode;
			this.server = server;
			UseCompression = useCompression;
			IncludeSysTables = includeSysTables;
			ShowAlertingLink = showAlertingLink;
			Capabilities = new DraraNorLdmCapabilities();
		}

		public DraraNorLdmAdapter(XmlNode xml)
		{
			string authenticationModeXml = xml.SelectRequiredElement(AuthenticationModeXmlLocalName).InnerText;
			// An authentication name that Get does not recognise yields null and falls back to
			// NoAuthentication.
			authenticationMethod = new DraraNorLdmAuthenticationMethods().Get(authenticationModeXml) ?? DraraNorLdmAuthenticationMethods.NoAuthentication;
			// A missing TlsMode element reads as "Disable", and text that Enum.TryParse cannot
			// parse also ends as Disable.
			if (!Enum.TryParse(xml.ReadElementString(TlsModeXmlLocalName, DraraNorLdmTlsMode.Disable.ToString()), out tlsMode))
			{
				tlsMode = DraraNorLdmTlsMode.Disable;
			}
			UseCompression = xml.ReadElementBoolean(UseCompressionXmlLocalName, false);
			IncludeSysTables = xml.ReadElementBoolean(IncludeSysTablesXmlLocalName, true);
			ShowAlertingLink = xml.ReadElementBoolean(ShowAlertingLinkXmlLocalName, true);
			// With a Host element, the server becomes "host:port" and Port is then required, e.g.
			// Host "lv1" and Port "10080" give "lv1:10080"; otherwise Server is required.
			// WriteToXmlCore always writes Server, so saved XML takes the Server form.
			XmlNode hostNode = xml.SelectSingleNode("Host");
			if (hostNode != null)
			{
				server = hostNode.InnerText + ":" + xml.SelectRequiredElement("Port").InnerText;
			}
			else
			{
				server = xml.SelectRequiredElement(ServerXmlLocalName).InnerText;
			}

			Capabilities = new DraraNorLdmCapabilities();
		}

		/// <summary>
		/// Passed with the server URI when GetTokenSettingsProviderCore creates the token settings
		/// provider.
		/// </summary>
		public static readonly OAuth2Scope Scope = OAuth2Scopes.TCDS;

		/// <summary>Gets a readonly collection of key-value pairs containing information about the data source.</summary>
		protected override DataSourceInfo ConnectionInfoCore
		{
			get { return new DataSourceInfo(new Dictionary<string, string> { { ServerXmlLocalName, Server } }); }
		}

		/// <summary>Gets the authentication method to be used when connecting to this data source.</summary>
		protected override DataAdapterAuthenticationMethod AuthenticationMethodCore
		{
			get { return authenticationMethod; }
		}

		/// <summary>Gets adapter display information describing the data source in a user-readable way.</summary>
		protected override AdapterDisplayInfo AdapterDisplayInfoCore
		{
			get
			{
				return new AdapterDisplayInfo(new[]
				{
					new LocalizedKeyValuePair(Resources.Server, Server),
					new LocalizedKeyValuePair(Resources.AuthenticationMode, AuthenticationMethod.DisplayName),
					new LocalizedKeyValuePair(Resources.UsesTls, TlsMode == DraraNorLdmTlsMode.Enable ? Resources.DisplayInfoYes : Resources.DisplayInfoNo),
					new LocalizedKeyValuePair(Resources.UsesCompression, UseCompression ? Resources.DisplayInfoYes : Resources.DisplayInfoNo)
				});
			}
		}

		/// <summary>Gets a data adapter type identifier that uniquely identifies the type of this data adapter.</summary>
		protected override DataAdapterTypeIdentifier TypeIdentifierCore
		{
			get { return DraraNorLdmAdapterFactory.TypeIdentifier; }
		}

		public DraraNorLdmTlsMode TlsMode
		{
			get { return tlsMode; }
		}

		public string Server
		{
			get { return server; }
		}

		public bool UseCompression
		{
			get;
		}

		public bool IncludeSysTables
		{
			get;
		}

		public bool ShowAlertingLink
		{
			get;
		}

		/// <summary>
		/// Creates a connection object for this adapter.
		/// </summary>
		public DraraNorLdmAdapterConnection CreateConnection(IDataAdapterExecutionContext executionContext, StreamingQueryRegistry streamingQueries, AdapterCredentials credentials)
		{
			LiveViewURI uri;
			// Passes the parse result to Robustness.Validate with this message, before any service
			// is read or any config is built.
			Robustness.Validate(TryGetLiveViewUri(executionContext, server, tlsMode, out uri), "Invalid LiveView URI.");
			IThreadSettings threadSettings = executionContext.GetService<IThreadSettingsProvider>().GetCurrentThreadSettings();
			var connectionConfig = new DraraNorLdmConnectionConfig(uri, UseCompression, AuthenticationMethod, threadSettings, credentials);
			return new DraraNorLdmAdapterConnection(executionContext, connectionConfig, IncludeSysTables, streamingQueries);
		}

		public static bool TryGetLiveViewUri(IDataAdapterExecutionContext executionContext, string server, DraraNorLdmTlsMode tlsMode, out LiveViewURI liveViewUri)
		{
			if (!TryGetLiveViewUri(server, tlsMode, out liveViewUri))
			{
				return false;
			}

			var clientInformation = executionContext.GetService<IClientInformationService>();
			if (clientInformation != null)
			{
				// Adds the product caption and version, space separated, so "App" and "2.0" give
				// "App 2.0"; nothing is added when the service is absent.
				liveViewUri.Parameters["client-info"] = "{0} {1}".FormatInvariant(clientInformation.ProductCaption, clientInformation.ProductVersion);
			}
			return true;
		}

		/// <summary>
		/// Returns false for null or whitespace input and for text whose part after the first colon
		/// is not an integer.
		/// </summary>
		public static bool TryGetLiveViewUri(string server, DraraNorLdmTlsMode tlsMode, out LiveViewURI liveViewUri)
		{
			liveViewUri = null;
			if (string.IsNullOrWhiteSpace(server))
			{
				return false;
			}

			// A string that LiveViewURI.FromString accepts is used as is; a LiveViewURIException
			// leaves liveViewUri null and falls through to the host:port parse below.
			try
			{
				// See if this is a valid URI, just to support more configurable schemes (such as liveviews://...).
				liveViewUri = LiveViewURI.FromString(server);
			}
			catch (LiveViewURIException)
			{
			}

			if (liveViewUri is null)
			{
				// Splitting at the first colon only means "lv1:9000" gives host "lv1" and port
				// 9000, "lv1" keeps DEFAULT_PORT, and "lv1:9000:x" fails because "9000:x" is not
				// an integer.
				string[] serverSplit = server.Split(new[] { ':' }, 2);
				string hostName = serverSplit[0];
				int port = LiveViewURI.DEFAULT_PORT;
				if (serverSplit.Length == 2)
				{
					if (int.TryParse(serverSplit[1], out int parsedPort))
					{
						port = parsedPort;
					}
					else
					{
						// String contains a colon, but the portion following doesn't appear to be a port.
						return false;
					}
				}

				// tlsMode sets UseSSL only in this host:port path; a URI accepted by FromString
				// keeps whatever UseSSL it was parsed with.
				liveViewUri = new LiveViewURI(hostName, port)
				{
					UseSSL = (tlsMode == DraraNorLdmTlsMode.Enable)
				};
			}

			return true;
		}

		internal override bool TryGetAlertUriCore(string tableName, out Uri uri)
		{
			if (!ShowAlertingLink || !TryGetLiveViewUri(Server, TlsMode, out LiveViewURI liveViewUri))
			{
				uri = null;
				return false;
			}

			string scheme = liveViewUri.UseSSL ? "https" : "http";
			// Escaping keeps spaces, ampersands and similar characters in the table name from
			// breaking the fragment's query text.
			string encodedTableName = Uri.EscapeDataString(tableName);
			var builder = new UriBuilder(scheme, liveViewUri.HostName, liveViewUri.Port, "lvweb/embedded", "#/components/alertrules/list?tableName=" + encodedTableName);
			uri = builder.Uri;
			return true;
		}

		protected override TokenSettingsProvider GetTokenSettingsProviderCore(IDataAdapterExecutionContext executionContext)
		{
			// The parsed URI only gates this call; the provider is created from Server parsed by
			// Uri together with Scope.
			Robustness.Validate(TryGetLiveViewUri(Server, TlsMode, out LiveViewURI liveViewUri), "Invalid LiveView URI.");
			return executionContext.GetService<ITibcoCloudTokenSettings>().CreateProvider(new Uri(Server), Scope);
		}

		protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials, IDataAdapterExecutionContext executionContext)
		{
			return TestCredentials(credentials, executionContext);
		}

		protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore(IDataAdapterExecutionContext executionContext)
		{
			return TestCredentials(null, executionContext);
		}

		/// <summary>
		/// A null credentials value stands for integrated security; the using block disposes the
		/// test connection whether TestConnection returns or throws.
		/// </summary>
		private DataAdapterMethodError TestCredentials(AdapterCredentialsValue credentials, IDataAdapterExecutionContext executionContext)
		{
			// A null streaming-query registry is passed, so test connections are made without one.
			using (DraraNorLdmAdapterConnection connection = CreateConnection(executionContext, null, credentials?.Value))
			{
				return connection.TestConnection();
			}
		}

		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			// Real connections receive the registry from the execution context, unlike credential
			// tests.
			StreamingQueryRegistry streamingQueries = executionContext.GetService<StreamingQueryRegistry>();
			return CreateConnection(executionContext, streamingQueries, credentials?.Value);
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteElementString(AuthenticationModeXmlLocalName, AuthenticationMethod.Name);
			writer.WriteElementString(TlsModeXmlLocalName, tlsMode.ToString());
			writer.WriteElementBool(UseCompressionXmlLocalName, UseCompression);
			writer.WriteElementBool(IncludeSysTablesXmlLocalName, IncludeSysTables);
			writer.WriteElementBool(ShowAlertingLinkXmlLocalName, ShowAlertingLink);
			writer.WriteElementString(ServerXmlLocalName, server);
		}

		protected override bool HasCustomCredentialsPromptModelCore()
		{
			// Only the cloud authentication method uses the custom prompt model built by
			// CreateCredentialsPromptModelCore.
			return authenticationMethod == DraraNorLdmAuthenticationMethods.TibcoCloudAuthentication;
		}

		protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
		{
			var tokenAuthenticationService = executionContext.GetService<ITokenAuthenticationService>();
			var settingsService = executionContext.GetService<ITokenAuthenticationSettingsService>();
			return new TibcoCloudTokenCredentialsPromptModel(
				tokenAuthenticationService,
				new TokenAuthenticationSettingsComputer(ct => settingsService.ComputeSettings(this, executionContext, ct)),
				options,
				new TokenValidator((AdapterToken token, CancellationToken cancellationToken) =>
				{
					// Each token is checked by opening a test connection with it through
					// TestDatabaseCredentials; the cancellation token is not passed on.
					return TestDatabaseCredentials(new AdapterCredentialsValue(token), executionContext);
				}),
				Resources.TibcoCloudAuthenticationPromptTitle,
				new Uri(Server));
		}
	}
}
