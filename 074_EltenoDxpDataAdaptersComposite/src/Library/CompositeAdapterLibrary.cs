/*
 * Exposes a Composite server as a browsable data library. Browsing, searching and detail lookups
 * each build a fresh loader from the stored connection information plus the caller's credentials.
 * Opening an item turns a database folder or data table into a new connection added to the engine.
 * A nested authentication class decides whether credentials are embedded or requested from the
 * user, supplies OAuth2 token settings and tests credentials by opening a connection. The
 * connection information and search mode are fixed at construction and shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.Adapters.Composite.Properties;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Composite.Library
{
    internal sealed class CompositeAdapterLibrary : AdapterLibrary
    {
        /// <summary>
        /// Attribute keys read back from data table items in OpenItemCore to find the database and
        /// table to open.
        /// </summary>
        public const string DatabaseAttribute = "Database";
        public const string TableNameAttribute = "TableName";
        private readonly SearchMode searchMode;
        private readonly CompositeConnectionInformation connectionInfo;

        /// <summary>
        /// A null or whitespace display name falls back to the localized default. The
        /// authentication object copies its settings from the same connection information.
        /// </summary>
        public CompositeAdapterLibrary(CompositeConnectionInformation connectionInformation, SearchMode searchMode, string displayName)
        {
            connectionInfo = connectionInformation;
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? Resources.CompositeAdapterLibrary_DisplayName : displayName;
            Authentication = new CompositeLibraryAdapterAuthentication(connectionInfo);
            this.searchMode = searchMode;
        }
        
        public override string DisplayName { get; }
        public override AdapterLibraryAuthentication Authentication { get; }
        /// <summary>
        /// Built anew on each access, and carries only the sign-in-required description.
        /// </summary>
        public override AdapterLibraryResources LibraryResources => new AdapterLibraryResources.Builder { [AdapterLibraryResources.SignInRequiredDescription] = Resources.AdapterLibrarySignInRequiredDescription };
        /// <summary>
        /// Type sorting is switched off for this library.
        /// </summary>
        public override AdapterLibraryCapabilities Capabilities { get; } = AdapterLibraryCapabilities.Create().SupportsTypeSorting(false);
        /// <summary>
        /// Each call builds its own loader with the context's credentials, so nothing loaded is
        /// kept between browses. A null parent means the top level: the roots with an empty
        /// ancestor list. Otherwise the parent's ancestors and children are both read from the
        /// loader.
        /// </summary>
        protected override AdapterLibraryFolder BrowseFolderCore(AdapterLibraryExecutionContext context, AdapterLibraryItemInfo parentItem)
        {
            AdoNetAdapterLibraryLoader loader = new AdoNetAdapterLibraryLoader(connectionInfo.WithCredentials(context.Credentials), searchMode);

            if (parentItem == null)
            {
                return CreateFolder(Array.Empty<AdapterLibraryItem>(), loader.GetRoots());
            }

            IEnumerable<AdapterLibraryItem> ancestorItems = loader.GetAncestorsOf(parentItem);
            return CreateFolder(ancestorItems, loader.GetChildrenOf(parentItem));
        }

        /// <summary>
        /// Only database folders and data tables can be opened. For a database folder the item's
        /// title is the database name. For a data table the database and table come from the item
        /// attributes, and the table goes to AutoAddViews so it is added with the connection.
        /// Catalog and schema folders, like any other type, throw NotSupportedException.
        /// </summary>
        protected override void OpenItemCore(AdapterLibraryExecutionContext context, IAddDataContext engine, AdapterLibraryItemInfo item)
        {
            NewConnectionOptions.Builder builder = NewConnectionOptions.Create().TransientCredentials(context.Credentials);

            string database;
            if (item.TypeName == CompositeAdapterLibraryItemTypes.DatabaseFolder.Name)
            {
                database = item.Title;
            }
            else if (item.TypeName == CompositeAdapterLibraryItemTypes.DataTable.Name)
            {
                database = item.Attributes[DatabaseAttribute];
                string tableName = item.Attributes[TableNameAttribute];
                builder.AutoAddViews(new[] { tableName });
            }
            else
            {
                throw new NotSupportedException("Unsupported item type: '" + item.TypeName + "'.");
            }
            // Copies the stored server settings but replaces the database with the chosen one.
            // Credentials are not part of the builder and travel only as transient credentials on
            // the options.
            CompositeAdapterBuilder adapterBuilder = new()
            {
                Database = database,
                DataSource = connectionInfo.DataSource,
                Domain = connectionInfo.Domain,
                AuthenticationMethod = connectionInfo.AuthenticationMethod,
                Encrypt = connectionInfo.Encrypt,
                Spn = connectionInfo.Spn,
                Issuer = connectionInfo.Issuer,
                Scope = connectionInfo.Scope,
            };

            engine.AddNewConnection(adapterBuilder.BuildTyped(), builder);
        }

        /// <summary>
        /// Like browsing, search and details use a fresh loader bound to the context credentials
        /// and the configured search mode.
        /// </summary>
        protected override IEnumerable<AdapterLibraryItem> SearchCore(AdapterLibraryExecutionContext context, AdapterLibrarySearchExpression expression)
        {
            AdoNetAdapterLibraryLoader loader = new AdoNetAdapterLibraryLoader(connectionInfo.WithCredentials(context.Credentials), searchMode);            
            return loader.Search(expression);
        }

        protected override IEnumerable<Access.Adapters.LocalizedKeyValuePair> GetDetailsCore(AdapterLibraryExecutionContext context, AdapterLibraryItemInfo item)
        {
            AdoNetAdapterLibraryLoader loader = new AdoNetAdapterLibraryLoader(connectionInfo.WithCredentials(context.Credentials), searchMode);            
            return loader.GetDetails(item);
        }

        protected override IEnumerable<AdapterLibraryItemType> GetCustomItemTypesCore()
        {
            return CompositeAdapterLibraryItemTypes.AllItemTypes();
        }

        /// <summary>
        /// Keeps copies of the connection settings taken in the constructor, and uses the full
        /// connection information for display data and credential tests.
        /// </summary>
        private class CompositeLibraryAdapterAuthentication : AdapterLibraryAuthentication
        {
            private readonly Uri? issuer;
            private readonly Access.Adapters.DataAdapterAuthenticationMethod? authenticationMethod;
            private readonly Access.Adapters.AdapterCredentialsValue? credentials;
            private readonly CompositeConnectionInformation connectionInfo;
            private readonly Access.Adapters.OAuth2Scope? scope;
            private readonly string? dataSource;

            public CompositeLibraryAdapterAuthentication(CompositeConnectionInformation connectionInfo)
            {
                issuer = connectionInfo.Issuer;
                authenticationMethod = connectionInfo.AuthenticationMethod;
                credentials = connectionInfo.Credentials;
                this.connectionInfo = connectionInfo;
                this.scope = connectionInfo.Scope;
                this.dataSource = connectionInfo.DataSource;
            }
            /// <summary>
            /// With no stored credentials, the user must authenticate with the configured method
            /// for this adapter type. Stored credentials are embedded instead.
            /// </summary>
            protected override Access.Adapters.AdapterCredentialSource CredentialSourceCore
            {
                get
                {
                    if (credentials == null)
                    {
                        return Access.Adapters.AdapterCredentialSources.AuthenticateUser(authenticationMethod, CompositeAdapterFactory.TypeIdSingleton);
                    }
                    else
                    {
                        return Access.Adapters.AdapterCredentialSources.Embedded(authenticationMethod, credentials);
                    }
                }
            }

            /// <summary>
            /// The adapter type entry always comes first, followed by the connection's own display
            /// pairs.
            /// </summary>
            protected override IEnumerable<Access.Adapters.LocalizedKeyValuePair> DisplayInfoCore =>
                 new Access.Adapters.LocalizedKeyValuePair[] { new Access.Adapters.LocalizedKeyValuePair(Resources.DataAdapterType, Resources.AdapterName) }.Concat(connectionInfo.DisplayInfo);

            /// <summary>
            /// Issuer and scope are marked as coming from preferences and the data source as user
            /// input. With no scope, a null setting is passed in its place.
            /// </summary>
            protected override Access.Adapters.TokenSettingsProvider GetTokenSettingsProviderCore(
                Access.Adapters.IDataAdapterExecutionContext executionContext)
            {
                return executionContext.GetService<Access.IOAuth2IdentityProviders>().CreateSettingsProvider(
                    Access.Adapters.TokenSetting.Issuer(issuer, Access.Adapters.TokenSettingOrigin.Preferences),
                    (scope != null) ? Access.Adapters.TokenSetting.Scope(scope, Access.Adapters.TokenSettingOrigin.Preferences) : null,
                    Access.Adapters.TokenSetting.DataSource(dataSource, Access.Adapters.TokenSettingOrigin.UserInput));
            }

            /// <summary>
            /// Success means the connection could be opened: it is disposed at once and null is
            /// returned. A DataAdapterMethodException becomes the returned error. Other exceptions
            /// aren't caught and pass to the caller.
            /// </summary>
            protected override Access.Adapters.DataAdapterError TestCredentialsCore(
                Access.Adapters.IDataAdapterExecutionContext executionContext,
                Access.Adapters.AdapterCredentialsValue? credentials,
                System.Threading.CancellationToken cancellationToken)
            {
                CompositeConnectionHandler CompositeConnectionHandler = new(this.connectionInfo.WithCredentials(credentials).ConnectionString);
                try
                {
                    using (CompositeConnectionHandler.OpenConnection())
                    {
                        return null;
                    }
                }
                catch (Access.Adapters.DataAdapterMethodException e)
                {
                    return e.Error;
                }
            }
        }
    }
}
