/*
 * Gives the SSAS setup view model typed access to its SsasAdapterBuilder, which the base class
 * also receives.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Ssas
{
    internal class SsasAdapterViewModel : DataAdapterViewModel
    {
        public SsasAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, SsasAdapterBuilder builder)
            : base(executionContext, dataAdapterCredentialSettings, builder)
        {
            this.Builder = builder;
        }

        /// <summary>
        /// The same instance that was passed to the base constructor.
        /// </summary>
        public SsasAdapterBuilder Builder { get; }
    }
}
