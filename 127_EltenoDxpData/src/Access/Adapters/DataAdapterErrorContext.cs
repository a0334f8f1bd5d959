/*
 * Wraps another DataAdapterError and adds the data connection it occurred on. The message, hint
 * and details are forwarded unchanged. The context lists the connection name and the adapter's
 * display pairs first, then the wrapped error's own context.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    [DoNotUseOutsideAssembly]
    internal class DataAdapterErrorContext : DataAdapterError
    {
        private readonly DataAdapterError error;
        private readonly string connectionName;
        private readonly IEnumerable<LocalizedKeyValuePair> displayInfo;

        public DataAdapterErrorContext(DataAdapterError error, ManagedDataConnection managedDataConnection)
        {
            this.error = error;
            connectionName = managedDataConnection.Name;

            var link = managedDataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink;
            // The display pairs are copied into a list at construction, so the connection chain is
            // walked once and later changes to the adapter's display info do not reach this error.
            displayInfo = link.DataAdapter.AdapterDisplayInfo.LocalizedKeyValuePairs.ToList();
        }

        protected override string GetShortDisplayMessageCore()
        {
            return error.GetShortDisplayMessage();
        }

        protected override string GetHintCore()
        {
            return error.GetHint();
        }

        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            error.AddErrorDetails(errorDetails);
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
            errorContext.Add(new LocalizedKeyValuePair(Resources.DataAdapterErrorContext_DataConnectionLabel, connectionName));
            foreach (var localizedKeyValuePair in this.displayInfo)
            {
                errorContext.Add(localizedKeyValuePair);
            }
            // The wrapped error's context comes after this one's, so when errors are nested the
            // outer connection entries appear first.
            error.AddErrorContext(errorContext);
        }
    }
}
