/*
 * Wraps the base adapter view model and keeps the builder typed, so callers can reach its specific
 * settings without casting.
 */
namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	internal sealed class DraraNorLdmAdapterViewModel : DataAdapterViewModel
	{
		public DraraNorLdmAdapterViewModel(IDataAdapterExecutionContext executionContext,
			CredentialsViewModel credentialSettings, DraraNorLdmAdapterBuilder builder)
			: base(executionContext, credentialSettings, builder)
		{
			Builder = builder;
		}

		public DraraNorLdmAdapterBuilder Builder { get; }
	}
}
