/*
 * Describes a Live Apps data source by region, sandbox id and account name, and turns those three
 * strings into service URLs, connection info, display info and XML. The values come either from
 * the first constructor or from child elements of a saved XML element. WriteToXmlCore writes them
 * back under the same element names. Every URL starts from GetBaseUrl, which picks a region prefix
 * for a configured host. Connecting, testing credentials and prompting for them are handed to
 * separate connection and prompt-model types, which receive this adapter or its region.
 */
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    [System.ComponentModel.ImmutableObject(true)]
    internal sealed class LiveAppsAdapter : DataAdapter
    {
        private const string RegionXmlLocalName = "Region";
        private const string SandboxIdXmlLocalName = "SandboxId";
        private const string AccountNameXmlLocalName = "AccountName";

        public LiveAppsAdapter(string region, string sandboxId, string accountName)
        {
            Region = region;
            SandboxId = sandboxId;
            AccountName = accountName;
            this.Capabilities = new LiveAppsCapabilities();
        }

        public LiveAppsAdapter(XmlElement adapterElement)
        {
            // Missing elements fall back to an empty string, so an adapter loaded from incomplete
            // XML still builds, and the empty values go into the URLs unchanged.
            var region = adapterElement.ReadElementString(RegionXmlLocalName, string.Empty);
            var sandboxId = adapterElement.ReadElementString(SandboxIdXmlLocalName, string.Empty);
            var accountName = adapterElement.ReadElementString(AccountNameXmlLocalName, string.Empty);

            SandboxId = sandboxId;
            Region = region;
            AccountName = accountName;
            this.Capabilities = new LiveAppsCapabilities();
        }

        public string Region { get; }

        public string SandboxId { get; }

        public string AccountName { get; }

        public string BaseUrl
        {
            get
            {
                // Recomputed on every read from Region and the configured host; nothing is cached.
                return GetBaseUrl(Region);
            }
        }

        public string TypesUrl
        {
            get
            {
                // Only the types URL carries the sandbox as a query parameter, e.g. sandbox 31
                // gives .../case/v1/types?$sandbox=31; CasesUrl does not include it.
                return $"{BaseUrl}/case/v1/types?$sandbox={SandboxId}";
            }
        }

        public string CasesUrl
        {
            get
            {
                return $"{BaseUrl}/case/v1/cases";
            }
        }

        protected override bool UsesCredentialsCore => true;

        protected override DataAdapterTypeIdentifier TypeIdentifierCore => LiveAppsAdapterFactory.TypeIdSingleton;

        protected override DataSourceInfo ConnectionInfoCore
        {
            get
            {
                var dict = new System.Collections.Generic.Dictionary<string, string>
                {
                    ["Server"] = this.BaseUrl,
                    ["Organization"] = this.AccountName
                };
                // Adds Organization to the default origin identity keys, so the account name is
                // counted together with the server when the source's origin is identified.
                return new DataSourceInfo(dict, DataSourceInfo.DefaultOriginIdentityKeys.Concat(new[] { "Organization" }));
            }
        }

        protected override AdapterDisplayInfo AdapterDisplayInfoCore
        {
            get
            {
                var list = new System.Collections.Generic.List<LocalizedKeyValuePair>();
                // The raw region string is wrapped in LiveAppsRegion only for display; the stored
                // Region value is not changed.
                list.Add(new LocalizedKeyValuePair(LiveApps.Properties.Resources.Region, new LiveAppsRegion(this.Region).ToString()));
                list.Add(new LocalizedKeyValuePair(LiveApps.Properties.Resources.AccountName, this.AccountName));
                return new AdapterDisplayInfo(list);
            }
        }

        /// <summary>
        /// Returns the Live Apps base URL appropriate for the supplied data center (United States, Australia, or Europe).
        /// </summary>
        /// <param name="region">Data Owner's Region</param>
        /// <returns>Url appropriate for the current Region (Default is United States).</returns>
        public static string GetBaseUrl(string region)
        {
            var domainUs = LiveApps.Properties.Settings.Default.BaseUrl;
            var prefix = string.Empty;
            if (Strings.ContainsOrdinal(region, "eu"))
            {
                prefix = "eu.";
            }
            if (Strings.ContainsOrdinal(region, "au"))
            {
                prefix = "au.";
            }

            return $"https://{prefix}{domainUs}";
        }

        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
        {
            // Only the region is passed, so the credential test does not depend on the sandbox or
            // the account name.
            return LiveAppsAdapterConnection.TestConnection(credentials, this.Region);
        }


        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // Element names match those read by the XML constructor, so a written adapter can be
            // loaded back.
            writer.WriteElementString(RegionXmlLocalName, Region);
            writer.WriteElementString(SandboxIdXmlLocalName, SandboxId);
            writer.WriteElementString(AccountNameXmlLocalName, AccountName);
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            return new LiveAppsAdapterConnection(this, executionContext, credentials);
        }

        protected override bool HasCustomCredentialsPromptModelCore()
        {
            return true;
        }

        protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
        {
            return new LiveAppsCredentialsPromptModel(executionContext, this, options);
        }
    }
}
