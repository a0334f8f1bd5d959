/*
 * Mutable builder that copies sandbox settings from an existing adapter in LoadCore and builds a
 * new SalesforceAdapter from them.
 */
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
	internal sealed class SalesforceAdapterBuilder : DataAdapterBuilder<SalesforceAdapter>
	{
		public bool UseSandbox { get; set; }

		public string? SandboxUrl { get; set; }

		protected override SalesforceAdapter BuildTypedCore()
		{
			return new SalesforceAdapter(UseSandbox, SandboxUrl);
		}

		protected override void LoadCore(SalesforceAdapter adapter)
		{
			// The derived UseSandbox is loaded, so a non-empty URL turns the flag on in the
			// builder.
			UseSandbox = adapter.UseSandbox;
			SandboxUrl = adapter.SandboxUrl;
		}
	}
}
