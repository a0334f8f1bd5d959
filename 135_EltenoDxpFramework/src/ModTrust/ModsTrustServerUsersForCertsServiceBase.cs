using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.ModTrust
{
	abstract class ModsTrustServerUsersForCertsServiceBase
	{
		/// <summary>
		/// Retrieve the users that own the provided <see cref="ModsTrustUserCertificate"/> from the Elteno Server.
		/// </summary>
		/// <param name="certificates">The certificates to retrieve the corresponding users for.</param>
		public abstract Dictionary<ModsTrustUserCertificate, ModsTrustPrincipalInfo> GetUsersForCerts(Set<ModsTrustUserCertificate> certificates);
	}
}
