/*
 * Defines the Google Analytics data adapter and the builder that creates it. Connecting goes
 * through ConnectCore, which asks the execution context's ClientSettingsService for OAuth settings
 * limited to the read-only Analytics scope and hands them, with the context and credentials, to a
 * new GoogleAnalyticsAdapterConnection. The adapter also supplies its own Google credentials
 * prompt model and modeling web UI handler, and both constructors give it
 * GoogleAnalyticsCapabilities.
 */
using Google.Apis.Analytics.v3;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

using System.Security;
using System.Xml;
using System.ComponentModel;

using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    /// <summary>
    /// A Elteno Google Analytics adapter implementation.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class GoogleAnalyticsAdapter : DataAdapter
    {
        public GoogleAnalyticsAdapter()
        {
            base.Capabilities = new GoogleAnalyticsCapabilities();
        }

        internal GoogleAnalyticsAdapter(XmlElement adapterElement)
        {
            base.Capabilities = new GoogleAnalyticsCapabilities();
        }

        /// <summary>
        /// Gets the type identifier of this data adapter.
        /// </summary>
        protected override DataAdapterTypeIdentifier TypeIdentifierCore
        {
            // The identifier is shared from the factory, so every instance reports the same type.
            get { return GoogleAnalyticsFactory.TypeIdSingleton; }
        }

        /// <summary>
        /// Gets the connection configuration string
        /// </summary>
        protected override DataSourceInfo ConnectionInfoCore
        {
            get
            {
                // Each read builds a fresh DataSourceInfo with no values filled in.
                var connectionString = new DataSourceInfo();

                return connectionString;
            }
        }

        public static GoogleOAuthSettings GetOAuthSettings(IDataAdapterExecutionContext executionContext)
        {
            // RequireService takes the ClientSettingsService from the execution context, and
            // Create builds GoogleAnalyticsPreferences for the read-only Analytics scope.
            var clientSetting = executionContext.RequireService<ClientSettingsService>()
                .Create<GoogleAnalyticsPreferences>(executionContext, AnalyticsService.Scope.AnalyticsReadonly);
            return clientSetting;
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext,
            AdapterCredentialsValue credentials)
        {
            // Settings are fetched again on every connect, so changes made in the context between
            // connects are picked up.
            var OAuthSettings = GetOAuthSettings(executionContext);
            return new GoogleAnalyticsAdapterConnection(OAuthSettings, executionContext, credentials);
        }

        protected override bool HasCustomCredentialsPromptModelCore()
        {
            // Reports that a custom prompt model exists, which CreateCredentialsPromptModelCore
            // then provides as a GoogleCredentialsPromptModel.
            return true;
        }

        protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(
            IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
        {
            return new GoogleCredentialsPromptModel(executionContext, options);
        }

        protected override WebUIHandler<AdapterDataModeling> CreateModelingWebUIHandlerCore(
            IDataSourceLinkExecutionContext executionContext)
        {
            return new GoogleAnalyticsModelingWebUIHandler(executionContext);
        }
    }

    /// <summary>
    /// A class that builds a GoogleAnalyticsAdapter.
    /// </summary>
    internal class GoogleAnalyticsAdapterBuilder : DataAdapterBuilder
    {
        /// <summary>
        /// Builds the GoogleAnalytics data adapter.
        /// </summary>
        /// <returns>The new data object.</returns>
        protected override DataAdapter BuildCore()
        {
            // Uses the parameterless constructor, and LoadCore below adds nothing, so built
            // adapters carry only the default capabilities.
            return new GoogleAnalyticsAdapter();
        }

        /// <summary>
        /// Load settings into the current GoogleAnalyticsAdapter.
        /// </summary>
        protected override void LoadCore(DataAdapter adapter)
        {
            // Currently, no additional settings need to be loaded.
        }
    }
}
