using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.ClouderaHive {
	/// <summary>
	/// ClouderaHiveAdapterViewModel
	/// </summary>
	internal sealed class ClouderaHiveAdapterViewModel : DataAdapterViewModel {
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="executionContext">Service for access to environment functionality</param>
		/// <param name="dataAdapterCredentialSettings">The initial read-only credentials settings.</param>
		/// <param name="builder">The data adapter builder to use.</param>
		public ClouderaHiveAdapterViewModel(IDataAdapterExecutionContext executionContext,
				CredentialsViewModel dataAdapterCredentialSettings, ClouderaHiveAdapterBuilder builder) :
				base(executionContext, dataAdapterCredentialSettings, builder) {
			// The builder is kept here as its concrete type so the setup dialog can reach
			// adapter-specific settings without casting.
			Builder = builder;
		}

		/// <summary>
		/// Get and set builder.
		/// </summary>
		public ClouderaHiveAdapterBuilder Builder {
			// The private setter means the builder is fixed once the constructor has run and
			// cannot be swapped out afterwards.
			get;
			private set;
		}
	}
}
