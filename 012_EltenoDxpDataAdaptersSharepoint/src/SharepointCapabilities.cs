/*
 * Tells the framework what the SharePoint adapter can do. On-demand loading, iterative schema
 * loading, prompting, custom query validation and a custom query tracker are on, while custom
 * relations, custom queries and in-database work are off. Only union and cross joins are offered,
 * and SELECT DISTINCT is switched off, which matches the formatter throwing on DISTINCT.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
	internal sealed class SharepointCapabilities : DataAdapterCapabilities
	{
		protected override bool? GetSupportsOnDemandCore()
		{
			return true;
		}

		protected override bool? GetSupportsIterativeSchemaLoadingCore()
		{
			return true;
		}

		protected override bool? GetSupportsCustomRelationsCore()
		{
			return false;
		}

		protected override bool? GetSupportsCustomQueriesCore()
		{
			return false;
		}

		protected override bool? GetSupportsCustomQueryValidationCore()
		{
			return true;
		}

		protected override bool? GetSupportsPromptingCore()
		{
			return true;
		}

		protected override DataRelationJoinType[] GetSupportedJoinTypesCore()
		{
			return new[]
			{
				DataRelationJoinType.Union, DataRelationJoinType.Cross
			};
		}

		protected override bool? GetSupportsInDbCore()
		{
			return false;
		}

		protected override bool? HasCustomQueryTrackerCore()
		{
			return true;
		}

		protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			var capabilities = new MutableSqlQueryCapabilities()
			{
				SupportsSelectDistinct = false,
			};
			return capabilities.AsImmutable();
		}
	} 
}
