/*
 * Wraps the base adapter view model and keeps the builder as its SharePoint type, so callers reach
 * SharePoint builder members without a cast.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
	internal sealed class SharepointAdapterViewModel : DataAdapterViewModel
	{
		private readonly SharepointAdapterBuilder builder;

		public SharepointAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, SharepointAdapterBuilder builder) 
			: base(executionContext, dataAdapterCredentialSettings, builder)
		{
			this.builder = builder;
		}

		public SharepointAdapterBuilder Builder
		{
			get { return builder; }
		}
	}
}
