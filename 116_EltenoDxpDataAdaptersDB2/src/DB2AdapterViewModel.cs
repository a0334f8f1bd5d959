using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.DB2
{
    // The view model class (MVVM).
    // This class contains the specifics for the definition of how to view schema data and get the UI for specifying a query.
    internal sealed class DB2AdapterViewModel : DataAdapterViewModel
    {
        public DB2AdapterViewModel(IDataAdapterExecutionContext executionContext,
            CredentialsViewModel dataAdapterCredentialSettings, DB2AdapterBuilder builder) :
                base(executionContext, dataAdapterCredentialSettings, builder)
        {
            // The same builder is kept here with its DB2-specific type, so callers can reach its
            // members without casting the base builder.
            Builder = builder;
        }

        public DB2AdapterBuilder Builder { get; private set; }
    }
}
