using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Netezza
{
	/// <summary>
	/// Implements the UI view model for the Netezza data adapter
	/// </summary>
	internal sealed class NetezzaAdapterViewModel : DataAdapterViewModel
	{
		private readonly NetezzaAdapterBuilder builder;

		/// <summary>
		/// Initializes a new instance of the <see cref="NetezzaAdapterViewModel"/> class.
		/// </summary>
		public NetezzaAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, NetezzaAdapterBuilder builder)
			:
				base(executionContext, dataAdapterCredentialSettings, builder)
		{
			// The builder is also kept here with its Netezza type, so callers get it without a
			// cast.
			this.builder = builder;
		}

		/// <summary>
		/// Gets the Netezza data adapter builder object.
		/// </summary>
		public NetezzaAdapterBuilder Builder
		{
			get { return this.builder; }
		}
	}
}
