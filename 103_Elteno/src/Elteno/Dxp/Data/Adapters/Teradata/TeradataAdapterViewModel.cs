/*
 * Wraps the Teradata builder in the framework's adapter view model and keeps the same builder
 * instance, typed as TeradataAdapterBuilder, for callers that need Teradata-specific settings.
 */
#pragma warning disable
namespace Elteno.Dxp.Data.Adapters.Teradata 
{
    internal sealed class TeradataAdapterViewModel : Elteno.Dxp.Data.Access.Adapters.DataAdapterViewModel
   {
        public TeradataAdapterViewModel(Elteno.Dxp.Data.Access.Adapters.IDataAdapterExecutionContext executionContext, Elteno.Dxp.Data.Access.Adapters.CredentialsViewModel dataAdapterCredentialSettings, TeradataAdapterBuilder builder) : base(executionContext, dataAdapterCredentialSettings, builder)
        {
            Builder = builder;
        }

        public TeradataAdapterBuilder Builder { get; }
    }
}
