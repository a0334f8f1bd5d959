/*
 * Declares no in-database processing, but iterative schema loading and a custom query tracker as
 * supported.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Salesforce
{
	internal sealed class SalesforceCapabilities : DataAdapterCapabilities
	{
		protected override bool? GetSupportsInDbCore()
		{
			return false;
		}

		protected override bool? GetSupportsIterativeSchemaLoadingCore()
		{
			return true;
		}

		protected override bool? HasCustomQueryTrackerCore()
		{
			return true;
		}
	}
}
