using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.ScriptTrust.UserTrustService;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.ModTrust
{
	/// <summary>
	/// Produces a trust signature for an add-on manifest. Implementations may return null when no
	/// signature can be made.
	/// </summary>
	internal abstract class ModsTrustSigner
	{
		public abstract ITrustSignature CreateSignature(AsicManifest manifest);
	}

	internal sealed class ModsTrustEltenoSigner : ModsTrustSigner
	{
		private readonly static ILog Logger = LogManager.GetLogger(typeof(ModsTrustEltenoSigner));

		private readonly bool signWithApprovalStamp;
		private readonly ModsTrustServerSigningServiceBase serverSigningService;

		/// <remarks>
		/// The signer is assumed to represent the signer in the THS.
		/// </remarks>
		public ModsTrustEltenoSigner(bool signWithApprovalStamp, ModsTrustServerSigningServiceBase serverSigningService)
		{
			this.signWithApprovalStamp = signWithApprovalStamp;
			this.serverSigningService = serverSigningService;
		}

		/// <summary>
		/// When online, signing goes through the server, but anonymous users get no signing service
		/// and so produce no signature. When offline, only the Cpc client signs, and it uses a
		/// local approval stamp.
		/// </summary>
		public static ModsTrustEltenoSigner Create(ClientType clientType, ApplicationModel.ConnectivityService connectivityService)
		{
			if (connectivityService.IsOnline)
			{
				ModsTrustServerSigningService signingService = 
					EltenoPrincipal.Current.IsAnonymous ? 
					null : 
					new ModsTrustServerSigningService(connectivityService.Server);
			
				return new ModsTrustEltenoSigner(false, signingService);
			}

			return new ModsTrustEltenoSigner(clientType == ClientType.Cpc, null);
		}

		/// <summary>
		/// Creates a signature on the AsicManifest if possible for the signer. The result may be null if no signature
		/// could be created for this AsicManifest.
		/// </summary>
		/// <returns>the signature or null</returns>
		public override ITrustSignature CreateSignature(AsicManifest manifest)
		{
			// A server signing service takes precedence over the approval stamp flag. Create never
			// sets both.
			if (this.serverSigningService != null)
			{
				try
				{
					return new SignatureBytesTrustSignature(this.serverSigningService.Sign(manifest.Text), manifest);
				}
				catch (UserTrustException e)
				{
					Logger.Warn("Failed to sign mod", e);
					return null;
				}
			}
			else
			{
				if (this.signWithApprovalStamp)
				{
					// The approval stamp covers the manifest digest, not the manifest text.
					return ApprovalStampTrustSignature.Create(ModsTrustHash.FromDigestValue(manifest.DigestValue));
				}

				return null;
			}
		}
	}
}
