/*
 * Adds nothing to DataAdapterViewModel; it only requires a GA4AdapterBuilder and passes all three
 * arguments to the base.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.GA4
{
    internal sealed class GA4ViewModel : DataAdapterViewModel
    {
        public GA4ViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, GA4AdapterBuilder builder)
            : base(executionContext, dataAdapterCredentialSettings, builder)
        {
        }
    }
}
