/*
 * A data adapter that forwards its work through the DataAccessClient service taken from the
 * execution context. It keeps two XML strings: the whole data source link, which is sent with
 * every remote call, and its inner DataAdapter element, which is written back when the adapter is
 * saved. Display, connection, capability, authentication and token information all come from the
 * DataAdapterInfo given at construction. Connecting returns a ProxyAdapterConnection that carries
 * the link XML and the credentials.
 */
using System.ComponentModel;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Adapters.Proxy
{
	/// <summary>
	/// Represents a data adapter that proxies its operations through the <see cref="DataAccessClient"/>.
	/// </summary>
	[ImmutableObject(true)]
	[DoNotUseOutsideAssembly]
	internal sealed class ProxyAdapter : DataAdapter, IXmlStandIn
	{
		private static readonly DataAdapterTypeIdentifier TypeIdentifierSingleton = new DataAdapterTypeIdentifier("Elteno.ProxyAdapter");

		private readonly string dataSourceLinkXml;
		private readonly string originalOuterXml;
		private readonly DataAdapterInfo info;

		public ProxyAdapter(XmlElement dataSourceLinkElement, DataAdapterInfo info)
		{
			dataSourceLinkXml = dataSourceLinkElement.OuterXml;
			// The inner DataAdapter child of the link element is the part that WriteStandInXml
			// writes back later.
			XmlElement originalAdapterElement = dataSourceLinkElement.SelectRequiredElement("DataAdapter");
			originalOuterXml = originalAdapterElement.OuterXml;
			this.info = info;
			// Capabilities are fixed from info at construction and are not reloaded.
			this.Capabilities = info.Capabilities;
		}

		public DataAdapterInfo AdapterInfo
		{
			get { return info; }
		}

		/// <inheritdoc />
		protected override AdapterDisplayInfo AdapterDisplayInfoCore
		{
			get { return info.DisplayInfo; }
		}

		/// <inheritdoc />
		protected override DataSourceInfo ConnectionInfoCore
		{
			get { return info.ConnectionInfo; }
		}

		/// <inheritdoc />
		protected override DataAdapterAuthenticationMethod AuthenticationMethodCore
		{
			get
			{
				DataAdapterAuthenticationMethod authenticationMethod = info.AuthenticationMethod;
				// Only the third case of Handle is replaced, by a Basic method named
				// "ProxyAdapter.Windows" whose display name is read lazily from the original. The
				// other three cases return the method unchanged.
				return authenticationMethod.Handle(
					() => authenticationMethod,
					() => authenticationMethod,
					() => DataAdapterAuthenticationMethod.Basic("ProxyAdapter.Windows", () => authenticationMethod.DisplayName),
					() => authenticationMethod);
			}
		}

		/// <inheritdoc />
		protected override DataAdapterTypeIdentifier TypeIdentifierCore
		{
			get
			{
				return TypeIdentifierSingleton;
			}
		}

		/// <inheritdoc />
		public void WriteStandInXml(XmlWriter writer)
		{
			// Writes the inner adapter XML, not the full link, so saved output holds the original
			// adapter element.
			writer.WriteRaw(originalOuterXml);
		}

		/// <inheritdoc />
		protected override TokenSettingsProvider GetTokenSettingsProviderCore(IDataAdapterExecutionContext executionContext)
		{
			return new ProxyAdapterTokenSettingProvider(info.TokenSettings, info.TokenSettingsCacheKey);
		}

		/// <inheritdoc />
		protected override bool HasCustomCredentialsPromptModelCore()
		{
			return info.HasCustomCredentialsPrompt;
		}

		/// <inheritdoc />
		protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
		{
			return executionContext.GetService<DataAccessClient>().CreateCustomCredentialsPromptModel(AuthenticationMethod, dataSourceLinkXml, options);
		}

		/// <inheritdoc />
		protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials, IDataAdapterExecutionContext executionContext)
		{
			try
			{
				// A false result maps to a login error, and a DataAdapterMethodException maps to
				// its own error. A null return means the credentials passed.
				if (!executionContext.GetService<DataAccessClient>().TestCredentials(credentials.Value, dataSourceLinkXml))
				{
					return DataAdapterMethodError.CreateConnectionLoginError(Properties.Resources.DataAdapterConnectionLoginError);
				}
			}
			catch (DataAdapterMethodException ex)
			{
				return ex.Error;
			}
			return null;
		}

		protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore()
		{
			// This proxy always reports integrated security as unsupported.
			return DataAdapterMethodError.CreateInternalError("Integrated security credentials are not supported by the ProxyAdapter.");
		}

		/// <inheritdoc />
		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			DataAccessClient dataAccessClient = executionContext.GetService<DataAccessClient>();
			// If no credentials are given, the connection receives null.
			return new ProxyAdapterConnection(dataSourceLinkXml, dataAccessClient, executionContext, credentials?.Value);
		}
	}
}
