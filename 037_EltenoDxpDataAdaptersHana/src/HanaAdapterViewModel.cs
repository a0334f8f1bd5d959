/*
 * Wraps a HanaAdapterBuilder in a view model, handing it along with the execution context and
 * credentials to the base constructor and keeping the same instance for typed access through
 * Builder.
 */
namespace Elteno.Dxp.Data.Adapters.Hana
{
    using System.Data.Common;

    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Adapters.Internals.Common;

    internal sealed class HanaAdapterViewModel : DataAdapterViewModel
    {
        /// <summary>
        /// Held as HanaAdapterBuilder so Builder returns it without a cast by callers.
        /// </summary>
        private readonly HanaAdapterBuilder builder;

        public HanaAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, HanaAdapterBuilder builder)
            : base(executionContext, dataAdapterCredentialSettings, builder)
        {
            this.builder = builder;
        }

        public HanaAdapterBuilder Builder
        {
            get
            {
                return this.builder;
            }
        }
    }
}
