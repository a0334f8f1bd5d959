/*
 * Offers the information-model element operations as plain methods on top of the
 * ElementManagerService WCF client. Each method wraps its arguments in the generated request type,
 * sends it over the channel inside InvokeServiceWithRetry and returns the response's @return
 * value, with error mapping left to CreateCustomException. The base class receives the principal,
 * the service name and a factory that builds the generated client from a binding and an address.
 */
namespace Elteno.Dxp.Services.Data.InformationModel
{
    using System;

    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Services.WCF;
    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// The client of the InformationModel server's ElementManagerService: loads, adds, updates and
    /// validates the elements of the information model and browses the data sources.
    /// </summary>
    internal sealed class ElementManager : EltenoWcfClient<ElementManagerServiceClient, ElementManagerService>, IElementManager
    {
        /// <summary>
        /// The lambda lets the base class build the generated client for the binding and endpoint
        /// address it chooses.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal ElementManager(Elteno.Dxp.Services.EltenoPrincipal principal) : base(principal, "ElementManagerService", (binding, address) => new ElementManagerServiceClient(binding, address))
        {
        }

        /// <summary>Turns the service's faults into <see cref="InformationModelServiceException"/>s.</summary>
        protected override Exception CreateCustomException(Exception exception)
        {
            // The mapping is delegated to InformationModelServiceException, so QueryManager shares
            // the same translation.
            return InformationModelServiceException.CreateCustomException(exception);
        }

        /// <summary>
        /// Shorthand for the base class's Service channel, used by every call below.
        /// </summary>
        private ElementManagerService Channel => this.Service;

        /// <inheritdoc />
        public IMElement AddElement(IMElement element, bool ignoreWarnings)
        {
            return InvokeServiceWithRetry(() => Channel.addElement(new addElement(element, ignoreWarnings)).@return);
        }

        /// <inheritdoc />
        public IMElement LoadElement(string elementId)
        {
            return InvokeServiceWithRetry(() => Channel.loadElement(new loadElement(elementId)).@return);
        }

        /// <inheritdoc />
        public IMElement[] LoadElements(string[] elementIds)
        {
            // All ids travel in one request, so the elements come back from a single call.
            return InvokeServiceWithRetry(() => Channel.loadElements(new loadElements(elementIds)).@return);
        }

        /// <inheritdoc />
        public IMElement UpdateElement(IMElement element, bool ignoreWarnings)
        {
            return InvokeServiceWithRetry(() => Channel.updateElement(new updateElement(element, ignoreWarnings)).@return);
        }

        /// <inheritdoc />
        public ValidationResult[] ValidateElements(string[] elementIds)
        {
            return InvokeServiceWithRetry(() => Channel.validateElements(new validateElements(elementIds)).@return);
        }

        /// <inheritdoc />
        public Join[] FindJoins(InformationLink informationLink)
        {
            return InvokeServiceWithRetry(() => Channel.findJoins(new findJoins(informationLink)).@return);
        }

        /// <inheritdoc />
        public EditableSql[] GetSql(InformationLink informationLink)
        {
            return InvokeServiceWithRetry(() => Channel.getSQL(new getSQL(informationLink)).@return);
        }

        /// <inheritdoc />
        public DataSourceElement AddTableAlias(string name, DataSourceElementPath tablePath)
        {
            // The request takes the table path first and the alias name second, the reverse of
            // this method's parameters.
            return InvokeServiceWithRetry(() => Channel.addTableAlias(new addTableAlias(tablePath, name)).@return);
        }

        /// <inheritdoc />
        public DataSourceType[] ListDataSourceTypes()
        {
            return InvokeServiceWithRetry(() => Channel.listDataSourceTypes(new listDataSourceTypes()).@return);
        }

        /// <inheritdoc />
        public DataSourceElement[] ListDataSourceElements(DataSourceElementPath path)
        {
            return InvokeServiceWithRetry(() => Channel.listDataSourceElements(new listDataSourceElements(path)).@return);
        }

        /// <inheritdoc />
        public DataSourceElement LoadDataSourceElement(DataSourceElementPath path)
        {
            return InvokeServiceWithRetry(() => Channel.loadDataSourceElement(new loadDataSourceElement(path)).@return);
        }

        /// <inheritdoc />
        public void RemoveTableAliases(DataSourceElementPath[] tableAliasPaths)
        {
            // The operation returns nothing, so a statement lambda is used and no @return is read.
            InvokeServiceWithRetry(() => { Channel.removeTableAliases(new removeTableAliases(tableAliasPaths)); });
        }

        /// <inheritdoc />
        public TableAliasDependencies[] GetDependentElementsForAliases(DataSourceElementPath[] tableAliasPaths)
        {
            return InvokeServiceWithRetry(() => Channel.getDependentElementsForAliases(new getDependentElementsForAliases(tableAliasPaths)).@return);
        }

        /// <inheritdoc />
        public long UpdateDataSource(Guid id, string fromCatalog, string toCatalog, string fromSchema, string toSchema)
        {
            // The Guid goes through GuidConverter.Convert before it goes into the request.
            // TestUpdateDataSource below takes the same arguments but returns a string array
            // instead of a long.
            return InvokeServiceWithRetry(() => Channel.updateDataSource(new updateDataSource(GuidConverter.Convert(id), fromCatalog, toCatalog, fromSchema, toSchema)).@return);
        }

        /// <inheritdoc />
        public string[] TestUpdateDataSource(Guid id, string fromCatalog, string toCatalog, string fromSchema, string toSchema)
        {
            return InvokeServiceWithRetry(() => Channel.testUpdateDataSource(new testUpdateDataSource(GuidConverter.Convert(id), fromCatalog, toCatalog, fromSchema, toSchema)).@return);
        }
    }
}
