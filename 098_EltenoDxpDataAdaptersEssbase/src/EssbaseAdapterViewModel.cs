/*
 * Holds the Essbase adapter builder for the default user interface's view model, passing it to the
 * base class and keeping a typed reference that the Builder property returns.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	internal class EssbaseAdapterViewModel : DataAdapterViewModel
	{
		private readonly EssbaseAdapterBuilder builder;

		internal EssbaseAdapterViewModel(IDataAdapterExecutionContext executionContect, CredentialsViewModel dataAdapterCredentialSettings,
			EssbaseAdapterBuilder builder) : base(executionContect, dataAdapterCredentialSettings, builder)
		{
			this.builder = builder;
		}

		public EssbaseAdapterBuilder Builder
		{
			get { return builder; }
		}
	}
}
