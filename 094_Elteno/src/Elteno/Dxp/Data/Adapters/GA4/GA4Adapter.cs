/*
 * Plugs GA4 into the data adapter framework by overriding each Core hook with a GA4-specific
 * piece: capabilities, type identity, connection, credentials prompt and modeling UI. Connecting
 * first builds OAuth settings from the execution context's ClientSettingsService, requesting
 * read-only analytics scope, then passes them with the credentials to a new GA4AdapterConnection.
 * Both constructors set the same capabilities, so adapters behave alike however they are created.
 */
using System.ComponentModel;
using System.Xml;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.GA4
{
    /// <summary>
    /// Represents the GA4 adapter.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class GA4Adapter : DataAdapter
    {
        /// <summary>
        /// Creates a new instance of <see cref="GA4Adapter"/>.
        /// </summary>
        public GA4Adapter()
        {
            this.Capabilities = new GA4Capabilities();
        }

        /// <summary>
        /// Creates a new instance of <see cref="GA4Adapter"/> from an <see cref="XmlElement"/>.
        /// </summary>
        /// <param name="adapterElement">Xml element representing the adapter.</param>
        internal GA4Adapter(XmlElement adapterElement)
        {
            this.Capabilities = new GA4Capabilities();
        }

        protected override DataAdapterTypeIdentifier TypeIdentifierCore
        {
            // Identity comes from one shared factory value, so every GA4Adapter reports the same
            // type identifier.
            get { return GA4Factory.TypeIdSingleton; }
        }

        protected override DataSourceInfo ConnectionInfoCore
        {
            // Each access returns a new, empty DataSourceInfo, so callers get no connection
            // details from the adapter.
            get { return new DataSourceInfo(); }
        }

        public static GoogleOAuthSettings GetOAuthSettings(IDataAdapterExecutionContext executionContext)
        {
            // The settings service is looked up from the execution context on each call, not held
            // by the adapter.
            ClientSettingsService clientSettingsService = executionContext.RequireService<ClientSettingsService>();
            // The scope string limits the OAuth grant to read-only analytics access.
            return clientSettingsService.Create<GA4Preferences>(executionContext, "https://www.googleapis.com/auth/analytics.readonly");
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials) {
            // OAuth settings are rebuilt on every connect, so each connection receives its own
            // settings object.
            return new GA4AdapterConnection(GetOAuthSettings(executionContext), executionContext, credentials);
        }

        protected override bool HasCustomCredentialsPromptModelCore()
        {
            // Paired with CreateCredentialsPromptModelCore, which supplies the GA4-specific prompt
            // model.
            return true;
        }

        protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
        {
            return new GA4CredentialsPromptModel(executionContext, options);
        }

        protected override Access.Adapters.WebUIHandler<Access.AdapterDataModeling> CreateModelingWebUIHandlerCore(Access.IDataSourceLinkExecutionContext executionContext)
        {
            return new GA4ModelingWebUIHandler(executionContext);
        }
    }
}
