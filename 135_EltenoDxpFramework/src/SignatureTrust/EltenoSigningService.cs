/*
 * Chooses at creation whether manifests can be signed at all. Create checks connectivity and the
 * current principal, and only when both allow it does it attach a server signing service.
 * CreateSignature then signs the manifest text with that service. Without one, or when signing
 * fails with a trust error, it returns null.
 */
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Signs manifests with the server's signing service: online and logged in as a named user the
	/// server signs, otherwise no signature is made.
	/// </summary>
	internal sealed class EltenoSigningService : SigningService
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(EltenoSigningService));

		private readonly ServerSigningServiceBase? serverSigningService;

		public EltenoSigningService(ServerSigningServiceBase? serverSigningService)
		{
			this.serverSigningService = serverSigningService;
		}

		public static EltenoSigningService Create(ClientType clientType, ConnectivityService connectivityService)
		{
			// The check happens only once, here. Going offline or changing the login later does
			// not change an instance that already exists.
			if (connectivityService.IsOnline && EltenoPrincipal.CurrentNotNull.Identity.IsAuthenticated)
			{
				return new EltenoSigningService(new ServerSigningService());
			}

			return new EltenoSigningService(null);
		}

		public override ITrustSignature? CreateSignature(AsicManifest manifest)
		{
			// With no server service there is nothing to sign with, so the caller gets no
			// signature rather than an error.
			if (this.serverSigningService == null)
			{
				return null;
			}

			try
			{
				// The server signs the manifest's text, and the signature bytes are kept together
				// with the manifest they cover.
				return new SignatureBytesTrustSignature(this.serverSigningService.Sign(manifest.Text), manifest);
			}
			catch (UserTrustService.UserTrustException e)
			{
				Logger.Warn("Failed to sign", e);
				return null;
			}
		}
	}
}
