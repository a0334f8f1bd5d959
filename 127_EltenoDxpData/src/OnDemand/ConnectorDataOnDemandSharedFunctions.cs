/*
 * Supplies the editing, editability and library-dependency logic that connector-based
 * data-on-demand implementations delegate to, plus a loader that fetches distinct column values
 * for filter parameters. EditCore builds a table schema from the connection and virtual join view,
 * converts the current settings to metadata derived from that schema, and shows an edit prompt
 * whose Execute callback either swaps the table onto a full-load producer or applies the new
 * settings inside an internal transaction. ConnectorDistinctValuesLoader resolves the schema's
 * required named parameters from the settings before it queries distinct values through
 * ConnectorValuesLoader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.OnDemand {
    [DoNotUseOutsideAssembly]
    internal sealed class ConnectorDataOnDemandSharedFunctions {
        /// <summary>
        /// Yields an empty set for a null connection or an empty dependency guid, otherwise a
        /// one-element set; a new set is created on every call, so callers may modify it.
        /// </summary>
        public static HashSet<Guid> GetLibraryDependenciesCore(ManagedDataConnection dataConnection) {
            if (null == dataConnection) return new HashSet<Guid>();

            var libraryDependency = dataConnection.GetLibraryDependency();
            if (!libraryDependency.Equals(Guid.Empty)) return new HashSet<Guid>() { libraryDependency };

            return new HashSet<Guid>();
        }

        /// <summary>
        /// The checks run in order and the first failing one returns false. Producers that are not
        /// ExternalColumnProducer skip the CanBeUpdated check. Linked connections also need the
        /// connectivity service to report online. When every check passes, the result is whether
        /// the LoadDataOnDemand license feature is enabled.
        /// </summary>
        public static bool IsEditable(Guid virtualJoinViewId, ManagedDataConnection dataConnection,
            DataColumnProducer resultProducer) {
            if (IsInvalidVirtualJoinView(virtualJoinViewId)) {
                return false;
            }

            if (null == resultProducer) {
                return false;
            }

            if (null == dataConnection) return false;

            var externalColumnProducer = resultProducer as ExternalColumnProducer;
            if (externalColumnProducer is not null && !externalColumnProducer.CanBeUpdated()) return false;

            if (dataConnection.IsLinked) {
                var connectivityService = dataConnection.Context.GetService<ConnectivityService>();
                if (!connectivityService.IsOnline) return false;
            }
            var licenseManager = dataConnection.Context.GetService<LicenseManager>();
            return licenseManager.IsEnabled(LicensedFeatures.LoadDataOnDemand);
        }

        /// <summary>
        /// An empty guid is treated as a broken reference to the virtual join view.
        /// </summary>
        public static bool IsInvalidVirtualJoinView(Guid virtualJoinViewId) {
            return virtualJoinViewId.Equals(Guid.Empty);
        }

        /// <summary>
        /// Returns true only when the edit prompt returns Ok. The title joins the connection name
        /// and the schema display name, so "Sales" and "Orders" give "Sales/Orders". If converting
        /// the settings to the new metadata yields null, false is returned and no prompt is shown.
        /// </summary>
        public static bool EditCore(PromptService promptService, BaseDataOnDemandImpl dataOnDemandImpl, ManagedDataConnection dataConnection,
            Guid virtualJoinViewId, DataFunctionDefinition functionDefinition, DataTable table, DataColumnProducer currentProducer,
            Func<DataTable, DataTableSchema, DataColumnProducer> tableProducerGetter) {
            // Precondition: callers should already have checked editability, and IsEditable
            // returns false for an empty view id.
            Robustness.Validate(!IsInvalidVirtualJoinView(virtualJoinViewId), "Should not be able to edit settings for broken data on demand.");

            var schema = dataConnection.CreateDataTableSchema(virtualJoinViewId);

            var currentMetadata = DataOnDemandMetadata.CreateFromConnector(schema);
            var settings = dataOnDemandImpl.ConvertSettingsForNewMetadata(currentMetadata, true, true);
            var title = dataConnection.Name + "/" + schema.DisplayName;

            if (null == settings) return false;

            var facade = dataOnDemandImpl.Context.GetAncestor<DataOnDemand>();
            var promptModel = EditDataOnDemandPromptModel.CreateFromDataOnDemand(facade, currentMetadata, settings, new ConnectorDistinctValuesLoader(dataConnection, schema), functionDefinition.AllowCaching, title);
            promptModel.Execute = () => {
                // The full-load branch drops on-demand loading and puts the producer built by
                // tableProducerGetter in place of the table's current source.
                if (promptModel.LoadAllDataAtOnce) {
                    var producer = tableProducerGetter(table, schema);
                    if (promptService.IsPromptingAllowed) {
                        // Unlike the on-demand branch, this branch passes an empty set of
                        // connections with cached data.
                        var producerLoadSettings = new DataLoadSettings(true, true, table, true, new HashSet<Guid>());
                        foreach (var producerPromptRequest in producer.GetAllDataConnectionPromptRequests(table.Name, null, producerLoadSettings)) {
                            producerPromptRequest.PromptResult = promptService.Prompt(producerPromptRequest.PromptModel);
                            // Throws when a prompt result is not valid, which stops the loop
                            // before the table's producer is replaced.
                            producerPromptRequest.ValidateAndThrowExceptionIfNecessary();
                        }
                    }
                    // In-database connector producers replace the table with an external source;
                    // every other producer only swaps out currentProducer.
                    if (producer is IConnectorInDbColumnProducer) {
                        table.ReplaceWithExternal(producer);
                    } else {
                        table.ReplaceSourceProducer(currentProducer, producer, false);
                    }
                } else {
                    // This is the normal way
                    using (var handle = dataOnDemandImpl.BeginInternalTransaction()) {
                        // Metadata must be assigned before SetSettings, because SetSettings builds
                        // the function definition from the current Metadata.
                        dataOnDemandImpl.Metadata = currentMetadata;
                        dataOnDemandImpl.SetSettings(promptModel.Settings, promptModel.AllowCaching);
                        var loadSettings = new DataLoadSettings(true, true, table, true,
                            table.Producer.GetConnectionsWithCachedDataForAllProducers());
                        var allPromptRequests =
                            dataOnDemandImpl.GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings);
                        // Each prompt is shown and validated in turn; a validation exception ends
                        // the lambda before FlagForCommit, so the transaction is not flagged for
                        // commit.
                        foreach (var promptRequest in allPromptRequests) {
                            var result = promptService.Prompt(promptRequest.PromptModel);
                            promptRequest.PromptResult = result;
                            promptRequest.ValidateAndThrowExceptionIfNecessary();
                        }

                        facade.RefreshMode = promptModel.RefreshMode;
                        // Only Automatic executes right away; other refresh modes keep the new
                        // settings and wait for a later refresh.
                        if (promptModel.RefreshMode == DataTableRefreshMode.Automatic) {
                            dataOnDemandImpl.Execute();
                        }
                        handle.FlagForCommit();
                    }
                }
            };
            var result = promptService.Prompt(promptModel);
            return result == PromptResult.Ok;
        }
    }
    /// <summary>
    /// Uses the connection and schema captured at construction to answer distinct-value requests
    /// from the edit prompt.
    /// </summary>
    internal class ConnectorDistinctValuesLoader : IDataOnDemandDistinctValuesLoader {
        private readonly ManagedDataConnection dataConnection;
        private readonly DataTableSchema schema;
        private readonly ConnectorValuesLoader valuesLoader;

        public ConnectorDistinctValuesLoader(ManagedDataConnection dataConnection, DataTableSchema tableSchema) {
            this.dataConnection = dataConnection;
            schema = tableSchema;
            valuesLoader = new ConnectorValuesLoader(dataConnection, tableSchema);
        }

        /// <summary>
        /// True only for filter parameters, when every required named parameter has a value and the
        /// connection supports SELECT DISTINCT.
        /// </summary>
        public bool CanLoadDistinctValues(DataOnDemandParameter parameter, DataOnDemandSettings onDemandSettings) {
            if (!(parameter is DataOnDemandFilterParameter)) {
                return false;
            }

            return TryGetParameterValues(onDemandSettings, out _)
                && dataConnection.ConsolidatedCapabilities.SqlQueryCapabilities.SupportsSelectDistinct;
        }

        /// <summary>
        /// Returns null for non-filter parameters or missing required parameter values. A loader
        /// error is rethrown as an ImportException that carries the detailed error text.
        /// </summary>
        public IList LoadDistinctValues(IServiceProvider serviceProvider, DataOnDemandParameter parameter, DataOnDemandSettings onDemandSettings) {
            if (!(parameter is DataOnDemandFilterParameter filter)) {
                return null;
            }

            // Get parameter values
            if (!TryGetParameterValues(onDemandSettings, out var knownParameterValues)) {
                return null;
            }

            var parameters = new SqlParameterCollection(knownParameterValues);
            var error = valuesLoader.TryLoadDistinctValues(filter.ColumnId, null, parameters, null, out var values);
            if (null != error) {
                throw new ImportException(error.GetDetailedError());
            }
            return values;
        }

        /// <summary>
        /// Tries to fetch values for all named parameters that are required in the data connection.
        /// </summary>
        /// <param name="onDemandSettings"></param>
        /// <param name="result"></param>
        /// <returns>True for success, false otherwise.</returns>
        private bool TryGetParameterValues(DataOnDemandSettings onDemandSettings, out IDictionary<string, SqlParameterValue> result) {
            // Only required named parameters are requested; the query is lazy and is enumerated
            // inside TryGetNamedParameterValues.
            var parameterNames = schema.NamedParameters
                .Where(np => np.IsRequired)
                .Select(n => n.Name);
            var dataManager = dataConnection.Context.GetService<DataManager>();
            if (!onDemandSettings.TryGetNamedParameterValues(dataManager, parameterNames, out var knownValues)) {
                result = null;
                return false;
            }

            result = new Dictionary<string, SqlParameterValue>();
            foreach (var known in knownValues) {
                // Each resolved value is converted with the schema parameter's value type and
                // external type, and is keyed by the schema parameter's own name.
                var parameter = (schema.NamedParameters)[known.Key];
                var value = SqlQueryFactory.CreateParameterValue(parameter.ValueType, parameter.ExternalType, known.Value);
                result.Add(parameter.Name, value);
            }

            return true;
        }
    }
}
