using Elteno.Ixtevio.Data.Access.Adapters;
using Elteno.Ixtevio.Data.Adapters.Internals;
using Elteno.Ixtevio.Data.Adapters.Vertica.Properties;

namespace Elteno.Ixtevio.Data.Adapters.Vertica
{
    /// <summary>
    /// VerticaAdapterViewModel class.
    /// </summary>
    internal sealed class VerticaAdapterViewModel : GenericDataAdapterViewModel<VerticaAdapter, VerticaAdapterBuilder>
    {

        public VerticaAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, VerticaAdapterBuilder builder)
            : base(executionContext, dataAdapterCredentialSettings, builder)
        {
        }
    }
}
