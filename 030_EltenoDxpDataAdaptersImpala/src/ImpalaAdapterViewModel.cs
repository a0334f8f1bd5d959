/*
 * Gives callers the Impala builder as its concrete type, holding the same instance that is passed
 * to the base view model.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Impala
{
    internal sealed class ImpalaAdapterViewModel : DataAdapterViewModel
    {
        public ImpalaAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, ImpalaAdapterBuilder builder) : base(executionContext, dataAdapterCredentialSettings, builder)
        {
            this.Builder = builder;
        }

        public ImpalaAdapterBuilder Builder { get; }
    }
}
