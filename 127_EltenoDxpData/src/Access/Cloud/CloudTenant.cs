/*
 * Pairs a tenant name with its per-region endpoints, copied into a list when the tenant is
 * constructed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Access.Cloud
{
	internal sealed class CloudTenant
	{
		public string Name { get; }

		public IReadOnlyList<CloudTenantEndpoint> Endpoints { get; }

		public CloudTenant(string name, IEnumerable<CloudTenantEndpoint> endpoints)=>
			(Name, Endpoints) = (name, endpoints.ToList());
	}
}
