using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    /// <summary>
    /// The model of the connection dialog of a Data Virtualization (Composite) connection.
    /// </summary>
    internal sealed class CompositeAdapterViewModel : DataAdapterViewModel
    {
        public CompositeAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, CompositeAdapterBuilder builder)
            : base(executionContext, credentialSettings, builder)
        {
        }

        /// <summary>
        /// Gets the settings that the dialog edits.
        /// </summary>
        public CompositeAdapterBuilder Builder => (CompositeAdapterBuilder)this.DataAdapterBuilder;
    }
}
