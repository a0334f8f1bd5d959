using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Hortonworks
{
    /// <summary>
    /// Hortonworks adapter configuration view model.
    /// </summary>
    internal sealed class HortonworksAdapterViewModel : DataAdapterViewModel
    {
        /// <summary>
        /// Initializes a new instance of the HortonworksAdapterViewModel class.
        /// </summary>
        public HortonworksAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, HortonworksAdapterBuilder builder) : base(executionContext, dataAdapterCredentialSettings, builder)
        {
            // Keeps the builder typed as HortonworksAdapterBuilder so callers can reach its
            // specific settings without casting.
            Builder = builder;
        }

        public HortonworksAdapterBuilder Builder { get; private set; }
    }
}
