/*
 * View model that hands its context, credentials view model and builder to the base class and also
 * keeps the builder typed as SalesforceAdapterBuilder.
 */
using Elteno.Dxp.Data.Access.Adapters;


namespace Elteno.Dxp.Data.Adapters.Salesforce
{
	internal sealed class SalesforceAdapterViewModel : DataAdapterViewModel
	{
		private readonly SalesforceAdapterBuilder builder;

		public SalesforceAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, SalesforceAdapterBuilder builder)
			: base(executionContext, dataAdapterCredentialSettings, builder)
		{
			this.builder = builder;
		}

		public SalesforceAdapterBuilder Builder => builder;
	}
}
