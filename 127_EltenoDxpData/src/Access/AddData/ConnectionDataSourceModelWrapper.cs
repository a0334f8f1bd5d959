/*
 * Holds an adapter view model for a data source being connected, together with the adapter type
 * identifier, alias name, title and execution context given with it.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Access.AddData
{
    internal class ConnectionDataSourceModelWrapper
    {
        /// <summary>
        /// The only settable member, so the view model can be replaced after construction while the
        /// other values stay fixed.
        /// </summary>
        public DataAdapterViewModel AdapterModel { get; set; }
        public DataAdapterTypeIdentifier TypeId { get; }
        public DataAdapterAliasName AliasName { get; }
        public string Title { get; }
        public DataAdapterExecutionContext ExecutionContext { get; }

        public ConnectionDataSourceModelWrapper(DataAdapterViewModel adapterModel, DataAdapterTypeIdentifier typeId, DataAdapterAliasName aliasName, string title, DataAdapterExecutionContext executionContext)
        {
            AdapterModel = adapterModel;
            TypeId = typeId;
            AliasName = aliasName;
            Title = title;
            ExecutionContext = executionContext;
        }
    }
}
