/*
 * Builds the data behind the trust-management view: each signed entity is verified and filed under
 * an author role, then either under its signer or in that role's invalid or unsigned list. Create
 * passes the normal signature infos first and the data-science ones second through one local
 * function. That function fills a shared role-to-view dictionary, creating each role view and
 * author entry the first time it is seen. Data-science entities whose verified certificate is
 * pinned are filed under the DataScience role and get fixed trust info instead of what the trust
 * service reports. The finished dictionary is wrapped in a TrustView and exposed through Roles.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal class TrustView
	{
		private readonly Dictionary<AuthorRole, AuthorRoleTrustView> roles;

		public TrustView(Dictionary<AuthorRole, AuthorRoleTrustView> roles)
		{
			this.roles = roles;
		}

		public static TrustView Create(SignatureTrustService trustService, IEnumerable<SignatureInfo> signatureInfos, IEnumerable<SignatureInfo> dataScienceSignatureInfos)
		{
			var roleToRoleViewMapping = new Dictionary<AuthorRole, AuthorRoleTrustView>();

			// Read once, so every author created in this view is described with the same offline
			// state.
			var isOffline = trustService.IsOffline;
			void ProcessEntity(bool isDataScience, SignatureInfo signatureInfo)
			{
				var metaData = signatureInfo.MetaData.ViewEntityMetaData;

				var typedHash = signatureInfo.TypedHash;

				var verifiedSignatureResult = signatureInfo.VerifySignature(trustService);

				var verifiedSignature = verifiedSignatureResult.VerifiedSignature;

				// The null-conditional yields null when there is no verified signature, and
				// comparing with true turns that into false, so only a verified, pinned,
				// data-science signature counts as pinned.
				var isPinnedCertificate = isDataScience && (verifiedSignature?.VerifiedCertificate.IsPinned) == true;

				var role = isPinnedCertificate ? AuthorRole.DataScience : signatureInfo.AuthorRole;

				if (!roleToRoleViewMapping.TryGetValue(role, out var roleView))
				{
					roleView = new AuthorRoleTrustView();
					roleToRoleViewMapping.Add(role, roleView);
				}

				if (verifiedSignature != null)
				{
					var signerInfo = verifiedSignature.SignerInfo;

					// The key keeps the signature's own AuthorRole even when the entity is filed
					// under DataScience, so keys inside the DataScience view still carry the
					// original role.
					var signerWithRole = new SignerWithRole(signerInfo.SignerIdentity, signatureInfo.AuthorRole);
					var authors = roleView.Authors;

					if (!authors.TryGetValue(signerWithRole, out var author))
					{
						AuthorTrustInfo authorTrustInfo;
						if (isPinnedCertificate)
						{
							// Pinned authors get fixed trust info carrying the pinned-certificate
							// message; the trust service is not asked about them.
							authorTrustInfo = new AuthorTrustInfo(true, false, string.Empty, Framework.Properties.Resources.ManageTrust_CannotToggleAuthor_PinnedCertificate);
						}
						else
						{
							authorTrustInfo = trustService.GetModAuthorTrustState(signerWithRole).CreateAuthorTrustInfo(isOffline);
						}

						var displayInfo = signerInfo.DisplayInfo;

						var signedEntityTrustViews = new List<SignedEntityTrustView>();

						author = new AuthorTrustView(signerWithRole, displayInfo, authorTrustInfo, signedEntityTrustViews);

						authors.Add(signerWithRole, author);
					}

					var entityTrustInfo = signatureInfo.GetEntityTrustInfo(trustService);
					// An entity whose hash is blocked keeps the service's info, so blocking still
					// shows for pinned data-science entities.
					if (isPinnedCertificate && entityTrustInfo.IsEntityHashBlocked == false)
					{
						entityTrustInfo = EntityTrustInfo.CreateTrusted(false, Framework.Properties.Resources.ManageTrust_Details_DataSciencePinnedTrust, Framework.Properties.Resources.ManageTrust_TrustReason_Generic_TrustedDataScience);
					}

					var signedEntityTrustView = new SignedEntityTrustView(typedHash, metaData, entityTrustInfo, verifiedSignature);
					author.SignedEntities.Add(signedEntityTrustView);

					return;
				}

				// An error without a verified signature puts the entity in the role's invalid
				// list; with neither, the entity falls through to the unsigned list.
				var error = verifiedSignatureResult.Error;
				if (error != null)
				{
					var entityTrustInfo = signatureInfo.GetEntityTrustInfo(trustService);

					var invalidSignatureEntityTrustView = new InvalidSignatureEntityTrustView(typedHash, metaData, entityTrustInfo, error);
					roleView.InvalidSignatureEntities.Add(invalidSignatureEntityTrustView);
					return;
				}

				var verifiedEntityTrustInfo = signatureInfo.GetEntityTrustInfo(trustService);

				var unsignedEntityTrustView = new UnsignedEntityTrustView(typedHash, metaData, verifiedEntityTrustInfo);

				roleView.UnsignedEntities.Add(unsignedEntityTrustView);
			}

			foreach (var signatureInfo in signatureInfos)
			{
				ProcessEntity(false, signatureInfo);
			}

			foreach (var signatureInfo in dataScienceSignatureInfos)
			{
				ProcessEntity(true, signatureInfo);
			}

			return new TrustView(roleToRoleViewMapping);
		}

		public Dictionary<AuthorRole, AuthorRoleTrustView> Roles => this.roles;
	}
}
