/*
 * Mutable builder that copies the sandbox URL out of an existing SalesforceAdapter and creates a
 * new immutable adapter from it.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Salesforce
{
	internal sealed class SalesforceAdapterBuilder : DataAdapterBuilder<SalesforceAdapter>
	{
		public string SandboxUrl { get; set; }

		protected override SalesforceAdapter BuildTypedCore()
		{
			return new SalesforceAdapter(SandboxUrl);
		}

		protected override void LoadCore(SalesforceAdapter adapter)
		{
			SandboxUrl = adapter.SandboxUrl;
		}
	}
}
