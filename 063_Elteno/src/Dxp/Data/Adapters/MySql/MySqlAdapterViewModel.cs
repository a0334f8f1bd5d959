/*
 * Wizard view model for the MySQL adapter that hands its builder to the base class and also
 * exposes it, typed as MySqlAdapterBuilder, through Builder.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.MySql;

internal sealed class MySqlAdapterViewModel : DataAdapterViewModel
{
    public MySqlAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, MySqlAdapterBuilder builder)
        : base(executionContext, dataAdapterCredentialSettings, builder)
    {
        Builder = builder;
    }

    public MySqlAdapterBuilder Builder { get; }
}
