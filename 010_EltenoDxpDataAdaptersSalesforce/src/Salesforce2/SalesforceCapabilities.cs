/*
 * Reports fixed capability answers: no in-database processing, while iterative schema loading,
 * direct query execution and a custom query tracker are supported, each as a constant.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    /// <summary>
    /// Obtains the capabilities of the adapter.
    /// </summary>
    internal sealed class SalesforceCapabilities : DataAdapterCapabilities
    {
        protected override bool? GetSupportsInDbCore()
        {
            return false;
        }

        protected override bool? GetSupportsIterativeSchemaLoadingCore()
        {
            return true;
        }

        protected override bool? GetSupportsDirectQueryExecutionCore()
        {
            return true;
        }

        protected override bool? HasCustomQueryTrackerCore()
        {
            return true;
        }
    }
}
