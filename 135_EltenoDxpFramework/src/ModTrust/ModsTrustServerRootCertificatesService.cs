using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ScriptTrust;

namespace Elteno.Dxp.Framework.ModTrust
{
	/// <summary>
	/// A service that provides access to the trusted root certificates stored on the server.<br />
	/// </summary>
	internal sealed class ModsTrustServerRootCertificatesService : ModsTrustServerRootCertificatesServiceBase
	{
		private readonly UserTrustService trustService;

		/// <summary>
		/// Private so that instances come only from Create, which refuses to build one while
		/// offline.
		/// </summary>
		private ModsTrustServerRootCertificatesService(Elteno.Dxp.Services.ServerInformation server)
		{
			this.trustService = new UserTrustService(server);
		}

		/// <summary>
		/// Create an instance of this service if possible, returns null otherwise.
		/// </summary>
		/// <param name="connectivityService">The application model connectivity service.</param>
		public static ModsTrustServerRootCertificatesService Create(ConnectivityService connectivityService)
		{
			// Callers must handle a null result, which means there is no server to ask for root
			// certificates.
			if (!connectivityService.IsOnline)
			{
				return null;
			}			
			return new ModsTrustServerRootCertificatesService(connectivityService.Server);
		}

		/// <summary>
		/// A key whose x5c chain does not hold exactly one entry is skipped, so a chain of leaf
		/// plus intermediates yields no root. An empty key set gives an empty list.
		/// </summary>
		private static List<ModsTrustServerRootCertificate> GetRootCertificatesFromJwkSet(UserTrustService.JwkSet jwkSet)
		{
			var certs = new List<ModsTrustServerRootCertificate>();
			foreach (UserTrustService.Jwk jwk in jwkSet.Keys)
			{
				List<string> x5C = jwk.X5C;
				if (x5C.Count == 1)
				{
					// The x5c value is kept as the base64 string the server sent and is not parsed
					// here.
					var serverCert = new ModsTrustServerRootCertificate(base64encodedCertificate: x5C[0]);
					certs.Add(serverCert);
				}
			}
			return certs;
		}

		/// <inheritdoc cref="UserTrustService.GetEltenoServerCaCerts()"/>
		public override List<ModsTrustServerRootCertificate> GetCertificateAuthorityRootCertificates()
		{
			return GetRootCertificatesFromJwkSet(trustService.GetEltenoServerCaCerts());
		}

		/// <inheritdoc cref="UserTrustService.GetAllTrustedCaCerts()"/>
		public override List<ModsTrustServerRootCertificate> GetAllTrustedRootCertificates()
		{
			return GetRootCertificatesFromJwkSet(trustService.GetAllTrustedCaCerts());
		}

	}
}
