/*
 * Describes a BigQuery data source as a billing project, optional external project ids and two
 * listing flags, and turns that description into connections. Settings come either from
 * constructor arguments or from XML that uses the same element names WriteToXmlCore writes. Each
 * connect call builds a new BigQueryAdapterConnection from OAuth settings taken from the execution
 * context plus the stored values. The helper methods open one connection, use it for a single
 * request and dispose it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Google.Apis.Bigquery.v2;
using Google.Apis.Services;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.BigQuery {
    /// <summary>
    /// Every property is get-only and is set only in a constructor, and the external ids are held
    /// in a list built here, so the settings do not change after construction.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class BigQueryAdapter: DataAdapter {
        /// <summary>
        /// These element names are shared by the XML constructor and WriteToXmlCore, so renaming
        /// one stops XML written under the old name from being read.
        /// </summary>
        private const string BillingProjectIdXmlLocalName = "BillingProjectId";
        private const string ListPublicDataXmlLocalName = "ListPublicData";
        private const string ShowRepeatedColumnsXmlLocalName = "ShowRepeatedColumns";
        private const string AddExternalProjectsXmlLocalName = "AddExternalProjects";
        private const string ExternalProjectIdsXmlLocalName = "ExternalProjectIds";

        /// <summary>
        /// A null externalProjectIds becomes an empty list, and ToList copies any other sequence,
        /// so later changes by the caller do not reach this adapter.
        /// </summary>
        public BigQueryAdapter(string billingProjectId, bool addExternalProjects = false, IEnumerable<string> externalProjectIds = null, bool showRepeatedColumns = false, bool listPublicData = false) {
            this.BillingProjectId = billingProjectId;
            this.AddExternalProjects = addExternalProjects;
            this.ExternalProjectIds = externalProjectIds?.ToList() ?? new List<string>();
            this.ListPublicData = listPublicData;
            this.ShowRepeatedColumns = showRepeatedColumns;
            this.Capabilities = new BigQueryCapabilities();
        }

        public BigQueryAdapter(XmlElement adapterElement) {
            // Missing elements fall back to the defaults passed here, an empty billing id and
            // "False" for each flag, which match the other constructor's defaults.
            this.BillingProjectId = adapterElement.ReadElementString(BillingProjectIdXmlLocalName, string.Empty);
            this.Capabilities = new BigQueryCapabilities();
            // bool.Parse accepts "true" or "false" in any letter case and throws FormatException
            // on any other text.
            this.ListPublicData = bool.Parse(adapterElement.ReadElementString(ListPublicDataXmlLocalName, false.ToString()));
            this.ShowRepeatedColumns = bool.Parse(adapterElement.ReadElementString(ShowRepeatedColumnsXmlLocalName, false.ToString()));
            this.AddExternalProjects = bool.Parse(adapterElement.ReadElementString(AddExternalProjectsXmlLocalName, false.ToString()));
            // The converter accepts each item's text unchanged as a project id and always reports
            // success, so it drops no entry.
            this.ExternalProjectIds = adapterElement.ReadArrayElement(ExternalProjectIdsXmlLocalName, (string projectId, out object result) => { result = projectId; return true; }).Cast<string>().ToList();
        }

        public string BillingProjectId { get; }

        public bool AddExternalProjects { get; }

        public IReadOnlyList<string> ExternalProjectIds { get; }

        public bool ListPublicData { get; }

        public bool ShowRepeatedColumns { get; }

        protected override DataAdapterTypeIdentifier TypeIdentifierCore {
            get { return BigQueryAdapterFactory.TypeIdSingleton; }
        }

        protected override DataSourceInfo ConnectionInfoCore {
            // Each read returns a new, empty DataSourceInfo.
            get { return new DataSourceInfo(); }
        }
        
        /// <summary>
        /// Static, so it can be called without an adapter instance: it asks the context's
        /// ClientSettingsService for settings based on BigQueryPreferences with the BigQuery scope.
        /// </summary>
        public static GoogleOAuthSettings GetOAuthSettings(IDataAdapterExecutionContext executionContext) {
            return executionContext.RequireService<ClientSettingsService>().Create<BigQueryPreferences>(executionContext, BigqueryService.Scope.Bigquery);
        }

        /// <summary>
        /// Each call opens a new connection that the caller owns and must dispose, as the helpers
        /// below do with using.
        /// </summary>
        public BigQueryAdapterConnection Connect(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials) {            
            return new BigQueryAdapterConnection(GetOAuthSettings(executionContext), executionContext, this.BillingProjectId, this.AddExternalProjects, this.ExternalProjectIds, this.ShowRepeatedColumns, this.ListPublicData, credentials);
        }

        /// <summary>
        /// Only DataAdapterMethodException is turned into a returned error, with billingProjects
        /// set to null, and other exceptions propagate. The connection is disposed before the
        /// result returns.
        /// </summary>
        public DataAdapterMethodError TryGetBillingProjects(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, out IReadOnlyList<BigQueryProject> billingProjects) {
            try {
                using(var connection = this.Connect(executionContext, credentials)) {
                    return connection.TryGetBillingProjects(out billingProjects);
                }
            } catch(DataAdapterMethodException ex) {
                billingProjects = null;
                return ex.Error;
            }
        }

        /// <summary>
        /// Unlike TryGetBillingProjects, this method catches no exception, so failures from
        /// connecting or validating reach the caller.
        /// </summary>
        public DataAdapterMethodError ValidateProjects(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, IReadOnlyList<string> projectIds, CancellationToken cancellationToken) {
            using(var connection = this.Connect(executionContext, credentials)) {
                return connection.ValidateProjects(projectIds, cancellationToken);
            }
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials) {
            return this.Connect(executionContext, credentials);
        }

        protected override bool HasCustomCredentialsPromptModelCore() {
            // Returning true makes the base class use the prompt model built by
            // CreateCredentialsPromptModelCore.
            return true;
        }

        protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options) {
            return new BigQueryCredentialsPromptModel(executionContext, options);
        }

        protected override void WriteToXmlCore(XmlWriter writer) {
            writer.WriteElementString(BillingProjectIdXmlLocalName, this.BillingProjectId);
            // The invariant culture writes "True" or "False", which bool.Parse in the XML
            // constructor reads back.
            writer.WriteElementString(ShowRepeatedColumnsXmlLocalName, this.ShowRepeatedColumns.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(ListPublicDataXmlLocalName, this.ListPublicData.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(AddExternalProjectsXmlLocalName, this.AddExternalProjects.ToString(CultureInfo.InvariantCulture));
            writer.WriteArrayElement(ExternalProjectIdsXmlLocalName, this.ExternalProjectIds, projectId => (string)projectId);
        }
    }
}
