/*
 * Keeps an in-memory record of which content hashes and signer-role pairs are trusted, and copies
 * each change to the offline cache and, when online and not anonymous, to the trust store.
 * Signatures are checked through a SignatureVerificationCache; the same
 * CertificateVerificationCache instance is also given to that cache's SignatureVerifier. A
 * signature becomes a VerifiedSignature only after a sync has mapped its certificate to a signer
 * identity, so syncing must come before verifying. Syncing first resolves certificates to users,
 * then queries the store or the offline cache and merges the answer into memory. The shared maps
 * are guarded by lock(this), and SignatureTrustChanged fires after trust changes and syncs.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal sealed class SignatureTrustService
	{
		/// <summary>
		/// Raised outside the lock after each add or revoke that changes trust and after every
		/// sync; handlers run on the calling thread.
		/// </summary>
		public event Action SignatureTrustChanged;

		/// <summary>
		/// When true, trust changes stay local: memory and the offline cache are updated but
		/// nothing is sent to the trust store, and the flag is passed on when query results are
		/// merged.
		/// </summary>
		private readonly bool isAnonymous;
		/// <summary>
		/// Trusted hashes and signer-role pairs as last known here; every read and write of it
		/// happens inside lock(this).
		/// </summary>
		private readonly TrustedEntities trustedEntities;
		/// <summary>
		/// Filled only by SyncCertToIdentityCache and read by TryGetSignerInfo; a certificate not
		/// yet in it makes VerifySignature answer with a sync warning.
		/// </summary>
		private readonly Dictionary<CachedVerifiedCertificate, SignerIdentity> certToIdentityMapping;
		/// <summary>
		/// Display info per signer identity, written under the same lock as the certificate
		/// mapping, so the two lookups in TryGetSignerInfo agree.
		/// </summary>
		private readonly Dictionary<SignerIdentity, SignerDisplayInfo> signersDisplayInfo;
		/// <summary>
		/// True only for the server client type (see Create); it enables the approval-stamp path in
		/// GetEntityTrustInfo.
		/// </summary>
		private readonly bool verifyApprovalStamps;
		/// <summary>
		/// Null when the service was created offline; IsOffline and the sync paths test for that.
		/// </summary>
		private readonly TrustStoreBase trustStore;
		private readonly TrustStoreOfflineCache trustStoreOfflineCache;
		private readonly EltenoSigningService signingService;
		private readonly SignatureVerificationCache signatureVerificationCache;
		private readonly ServerUsersForCertsServiceBase usersForCertsService;
		private readonly UsersForCertsOfflineCache usersForCertsOfflineCache;
		private readonly SignerDisplayNameFormatter signerDisplayNameFormatter;
		private readonly IModsTrustPreferences preferences;

		public SignatureTrustService(bool verifyApprovalStamps, bool isAnonymous, EltenoSigningService signingService, TrustStoreBase trustStore,
			TrustStoreOfflineCache trustStoreOfflineCache, CertificateVerificationService certificateVerificationService,
			ServerUsersForCertsServiceBase usersForCertsService, UsersForCertsOfflineCache usersForCertsOfflineCache,
			SignerDisplayNameFormatter signerDisplayNameFormatter, IModsTrustPreferences preferences)
		{
			trustedEntities = TrustedEntities.CreateEmpty();

			this.verifyApprovalStamps = verifyApprovalStamps;
			this.isAnonymous = isAnonymous;
			this.signingService = signingService;
			this.trustStore = trustStore;
			this.trustStoreOfflineCache = trustStoreOfflineCache;
			var certificateVerificationCache = new CertificateVerificationCache(certificateVerificationService);
			var signatureVerifier = new SignatureVerifier(certificateVerificationCache);
			this.signatureVerificationCache = new SignatureVerificationCache(certificateVerificationCache, signatureVerifier);
			this.usersForCertsService = usersForCertsService;
			certToIdentityMapping = new Dictionary<CachedVerifiedCertificate, SignerIdentity>();
			signersDisplayInfo = new Dictionary<SignerIdentity, SignerDisplayInfo>();
			this.usersForCertsOfflineCache = usersForCertsOfflineCache;
			this.signerDisplayNameFormatter = signerDisplayNameFormatter;
			this.preferences = preferences;
		}

		public EltenoSigningService SigningService => signingService;

		public bool IsOffline => trustStore == null;

		public bool RequireValidSignatureToAllowTrust => preferences.RequireValidSignatureToAllowTrust;

		public SignatureVerificationCache SignatureVerificationCache => signatureVerificationCache;

		/// <summary>
		/// Succeeds only when the certificate has an identity and that identity also has display
		/// info.
		/// </summary>
		private bool TryGetSignerInfo(CachedVerifiedCertificate cachedVerifiedCertificate, out SignerInfo signerInfo)
		{
			lock (this)
			{
				if (certToIdentityMapping.TryGetValue(cachedVerifiedCertificate, out SignerIdentity signerIdentity) &&
					signersDisplayInfo.TryGetValue(signerIdentity, out SignerDisplayInfo signerDisplayInfo))
				{
					signerInfo = new SignerInfo(signerIdentity, signerDisplayInfo);
					return true;
				}

				signerInfo = null;
				return false;
			}
		}

		/// <summary>
		/// Has three outcomes: the cached error when the signature or its certificate failed, a
		/// warning when no sync has mapped the certificate yet, or a VerifiedSignature that pairs
		/// the signer with the cached signature.
		/// </summary>
		public SignatureVerificationResult VerifySignature(byte[] signatureBytes, AsicManifest manifest)
		{
			CachedSignatureVerificationResult cachedSignatureVerificationResult =
				signatureVerificationCache.VerifySignature(signatureBytes, manifest);

			CachedVerifiedSignature cachedVerifiedSignature = cachedSignatureVerificationResult.CachedVerifiedSignature;
			if (cachedVerifiedSignature == null)
			{
				return new SignatureVerificationResult(null, cachedSignatureVerificationResult.Error);
			}

			if (!TryGetSignerInfo(cachedVerifiedSignature.CachedVerifiedCertificate, out SignerInfo signerInfo))
			{
				return SignatureVerificationResult.CreateError(
					Resources.SignatureTrust_SignatureSyncError,
					SignatureVerificationError.Severity.Warning);
			}
			return new SignatureVerificationResult(
				new VerifiedSignature(signerInfo, cachedVerifiedSignature),
				null);
		}

		public void SyncTrust(SignatureInfo signatureInfo)
		{
			SyncTrust(new[] {signatureInfo});
		}

		/// <summary>
		/// Forced: queries trust for every given hash and signer, including those already known in
		/// memory.
		/// </summary>
		public void SyncTrust(IEnumerable<SignatureInfo> modSignatureInfos)
		{
			SyncTrust(modSignatureInfos, true);
		}

		public void SyncTrustIfNeeded(SignatureInfo signatureInfo)
		{
			SyncTrustIfNeeded(new[] { signatureInfo });
		}

		/// <summary>
		/// Unforced: queries only the hashes and signers that have no in-memory trust state yet.
		/// </summary>
		public void SyncTrustIfNeeded(IEnumerable<SignatureInfo> modSignatureInfos)
		{
			SyncTrust(modSignatureInfos, false);
		}

		/// <summary>
		/// Resolves user certificates to signer info from the server when a users service exists,
		/// refreshing the offline cache along the way, or otherwise from the offline cache. With
		/// neither source, or with no certificates, the result is empty. Values may be null where
		/// no user is known.
		/// </summary>
		private Dictionary<UserCertificate, SignerInfo> GetUsersForCerts(Set<UserCertificate> userCertificates)
		{
			if (userCertificates.Count == 0)
			{
				return new Dictionary<UserCertificate, SignerInfo>();
			}
			var signerInfos = new Dictionary<UserCertificate, SignerInfo>();
			if (this.usersForCertsService != null)
			{
				Dictionary<UserCertificate, UserInfo> userInfos = usersForCertsService.GetUsersForCerts(userCertificates);
				var offlineCacheUserInfos = new Dictionary<UserCertificate, OfflineCacheUserInfo>();
				foreach (KeyValuePair<UserCertificate, UserInfo> pair in userInfos)
				{
					UserInfo userInfo = pair.Value;
					if (userInfo != null)
					{
						UserCertificate certificate = pair.Key;
						string userId = userInfo.UserId;
						UserDisplayInfo userDisplayInfo = userInfo.DisplayInfo;

						SignerDisplayInfo signerDisplayInfo = signerDisplayNameFormatter.Format(userDisplayInfo);
						var userSignerIdentity = UserSignerIdentity.Create(userId, certificate.Base64EncodedRootCertificate);
						var offlineCacheUserInfo = new OfflineCacheUserInfo(userSignerIdentity, signerDisplayInfo);
						offlineCacheUserInfos.Add(certificate, offlineCacheUserInfo);
						signerInfos.Add(pair.Key, new SignerInfo(userSignerIdentity, signerDisplayInfo));
					}
					else
					{
						// A null entry is still recorded, so the offline cache also learns which
						// certificates have no user.
						offlineCacheUserInfos.Add(pair.Key, null);
					}
				}

				usersForCertsOfflineCache?.Update(userCertificates, offlineCacheUserInfos);
			}
			else if (usersForCertsOfflineCache != null)
			{
				IEnumerable<KeyValuePair<UserCertificate, OfflineCacheUserInfo>> offlineCacheUserInfos =
					usersForCertsOfflineCache.GetUsersForCerts(userCertificates);
				foreach (KeyValuePair<UserCertificate, OfflineCacheUserInfo> offlineCacheUserInfo in offlineCacheUserInfos)
				{
					OfflineCacheUserInfo value = offlineCacheUserInfo.Value;
					// Null cache entries stay null here; SyncCertToIdentityCache then falls back
					// to an identity built from the certificate.
					SignerInfo signerInfo = value?.CreateSignerInfo();
					signerInfos.Add(offlineCacheUserInfo.Key, signerInfo);
				}
			}
			return signerInfos;
		}

		/// <summary>
		/// Order matters: certificates are mapped to identities first, so that the loop below can
		/// turn each verified signature into a signer-role pair. Signatures whose certificate is
		/// not verified or not mapped contribute only their hash.
		/// </summary>
		private void SyncTrust(IEnumerable<SignatureInfo> modSignatureInfos, bool forceSyncTrustState)
		{
			SyncCertToIdentityCache(modSignatureInfos);
			var typedHashes = new Set<TypedHash>();
			var signersWithRole = new Set<SignerWithRole>();
			foreach (SignatureInfo signatureInfo in modSignatureInfos)
			{
				typedHashes.Add(signatureInfo.TypedHash);

				var cachedVerifiedCertificate = signatureInfo.VerifyAndCacheSignature(this);
				if (cachedVerifiedCertificate != null && certToIdentityMapping.TryGetValue(cachedVerifiedCertificate, out SignerIdentity signerIdentity))
				{
					var signerWithRole = new SignerWithRole(signerIdentity, signatureInfo.AuthorRole);
					signersWithRole.Add(signerWithRole);
				}
			}

			SyncTrustStore(typedHashes, signersWithRole, forceSyncTrustState);
		}

		/// <summary>
		/// Maps each newly seen verified certificate to a signer identity through one batched user
		/// lookup. Example: signatures from certificates A, A and B, with A already mapped, lead to
		/// a lookup for B alone.
		/// </summary>
		private void SyncCertToIdentityCache(IEnumerable<SignatureInfo> modSignatureInfos)
		{
			var userCertificates = new Set<UserCertificate>();
			var missingCachedVerifiedCertificateToCertificateMapping = new Dictionary<CachedVerifiedCertificate, UserCertificate>();
			foreach (SignatureInfo signatureInfo in modSignatureInfos)
			{
				var cachedVerifiedCertificate = signatureInfo.VerifyAndCacheSignature(this);
				// Skips certificates that are already mapped and certificates repeated within this
				// batch.
				if (cachedVerifiedCertificate != null && !certToIdentityMapping.ContainsKey(cachedVerifiedCertificate) &&
					 !missingCachedVerifiedCertificateToCertificateMapping.ContainsKey(cachedVerifiedCertificate))
				{
					UserCertificate userCertificate = cachedVerifiedCertificate.GetUserCertificate();
					missingCachedVerifiedCertificateToCertificateMapping.Add(cachedVerifiedCertificate, userCertificate);
					// A certificate without a user certificate is still kept in the batch and gets
					// the fallback identity below.
					if (userCertificate != null)
					{
						userCertificates.Add(userCertificate);
					}
				}
			}

			Dictionary<UserCertificate, SignerInfo> userCertToUserInfoMapping = GetUsersForCerts(userCertificates);

			foreach (KeyValuePair<CachedVerifiedCertificate, UserCertificate> pair in missingCachedVerifiedCertificateToCertificateMapping)
			{
				CachedVerifiedCertificate cachedVerifiedCertificate = pair.Key;
				UserCertificate userCertificate = pair.Value;
				// Falls back to a certificate-based identity when there is no user certificate, no
				// lookup entry, or a null entry.
				if (userCertificate == null || !userCertToUserInfoMapping.TryGetValue(userCertificate,
						out SignerInfo signerInfo) || signerInfo == null)
				{
					signerInfo = cachedVerifiedCertificate.CreateCertificateSignerIdentityInfo();
				}

				SignerIdentity signerIdentity = signerInfo.SignerIdentity;
				// Both maps are updated under one lock so TryGetSignerInfo never sees one without
				// the other; existing display info for the same identity is overwritten.
				lock (this)
				{
					signersDisplayInfo[signerIdentity] = signerInfo.DisplayInfo;
					certToIdentityMapping[cachedVerifiedCertificate] = signerIdentity;
				}
			}
		}

		/// <summary>
		/// Sends to the trust store unless anonymous or offline, then updates memory and the
		/// offline cache, then notifies. Unlike entity trust, there is no check for a pair that is
		/// already trusted.
		/// </summary>
		public void AddAuthorTrust(SignerWithRole signerWithRole)
		{
			if (!isAnonymous)
			{
				trustStore?.AddAuthorTrust(signerWithRole);
			}

			lock (this)
			{
				trustedEntities.AddAuthorTrust(signerWithRole, null);
			}
			trustStoreOfflineCache?.AddAuthorTrust(signerWithRole);
			SignatureTrustChanged?.Invoke();
		}

		public void AddEntityTrust(TypedHash typedHash, AddEntityTrustInfo trustMetaData)
		{
			AddEntityTrust(new Dictionary<TypedHash, AddEntityTrustInfo> { { typedHash, trustMetaData } });
		}

		/// <summary>
		/// Only hashes not yet trusted in memory are marked user-trusted and forwarded; if none are
		/// new, nothing is sent and no event fires. Example: given A and B with A already trusted,
		/// only B reaches the store and the offline cache.
		/// </summary>
		public void AddEntityTrust(Dictionary<TypedHash, AddEntityTrustInfo> typedHashes)
		{
			var typedHashesToAdd = new Dictionary<TypedHash, AddEntityTrustInfo>();
			// Memory is updated under the lock first; the store and cache calls that follow run
			// outside it.
			lock (this)
			{
				foreach (KeyValuePair<TypedHash, AddEntityTrustInfo> typedHashWithTrustData in typedHashes)
				{
					TypedHash typedHash = typedHashWithTrustData.Key;
					AddEntityTrustInfo trustData = typedHashWithTrustData.Value;
					if (!trustedEntities.TrustedTypedHashes.ContainsKey(typedHash))
					{
						trustedEntities.TrustedTypedHashes.Add(typedHash, TrustState.CreateUserTrusted(null));
						typedHashesToAdd.Add(typedHash, trustData);
					}
				}
			}

			if (typedHashesToAdd.Count > 0)
			{
				if (!isAnonymous)
				{
					trustStore?.AddEntityTrust(typedHashesToAdd);
				}

				if (trustStoreOfflineCache != null)
				{
					// The offline cache takes only the hashes; the per-hash trust info goes to the
					// store alone.
					var set = new Set<TypedHash>(typedHashesToAdd.Keys);
					trustStoreOfflineCache.AddEntityTrust(set);
				}

				SignatureTrustChanged?.Invoke();
			}
		}

		public void RevokeEntityTrust(TypedHash typedHash)
		{
			RevokeEntityTrust(new Set<TypedHash> { typedHash });
		}

		/// <summary>
		/// Mirrors AddEntityTrust: only hashes present in memory are removed and forwarded, and the
		/// event fires only if at least one was removed.
		/// </summary>
		public void RevokeEntityTrust(Set<TypedHash> typedHashes)
		{
			var typedHashesToRemove = new Set<TypedHash>();
			lock (this)
			{
				foreach (TypedHash typedHash in typedHashes)
				{
					if (trustedEntities.TrustedTypedHashes.ContainsKey(typedHash))
					{
						trustedEntities.TrustedTypedHashes.Remove(typedHash);
						typedHashesToRemove.Add(typedHash);
					}
				}
			}

			if (typedHashesToRemove.Count > 0)
			{
				if (!isAnonymous)
				{
					trustStore?.RevokeEntityTrust(typedHashesToRemove);
				}
				trustStoreOfflineCache?.RevokeEntityTrust(typedHashesToRemove);
				SignatureTrustChanged?.Invoke();
			}
		}

		/// <summary>
		/// Without force, the query is narrowed to hashes and signer-role pairs that have no
		/// in-memory state yet; null pairs are skipped.
		/// </summary>
		private void SyncTrustStore(Set<TypedHash> typedHashes, Set<SignerWithRole> signersWithRole, bool forceSyncTrustState)
		{
			if (forceSyncTrustState)
			{
				SyncTrustStore(typedHashes, signersWithRole);
				return;
			}

			var unknownTypedHashes = new Set<TypedHash>();
			var unknownModAuthors = new Set<SignerWithRole>();
			lock (this)
			{
				foreach (SignerWithRole signerWithRole in signersWithRole)
				{
					if (signerWithRole != null && !trustedEntities.TrustedSignersWithRole.ContainsKey(signerWithRole))
					{
						unknownModAuthors.Add(signerWithRole);
					}
				}

				foreach (TypedHash typedHash in typedHashes)
				{
					if (!trustedEntities.TrustedTypedHashes.ContainsKey(typedHash))
					{
						unknownTypedHashes.Add(typedHash);
					}
				}
			}

			SyncTrustStore(unknownTypedHashes, unknownModAuthors);
		}

		/// <summary>
		/// Queries the trust store when online, or the offline cache when offline, and merges the
		/// answer into memory. An empty query skips both, but the event still fires.
		/// </summary>
		private void SyncTrustStore(Set<TypedHash> typedHashes, Set<SignerWithRole> signersWithRole)
		{
			var trustQuery = new TrustQuery(typedHashes, signersWithRole);
			if (!trustQuery.IsEmpty())
			{
				if (trustStore != null)
				{
					TrustedEntities queryResult = trustStore.QueryTrust(trustQuery);

					// Update in-memory trust data first, then the offline cache
					UpdateWithQueryResult(trustQuery, queryResult);

					trustStoreOfflineCache?.UpdateWithQueryResult(trustQuery, queryResult);
				}
				else if (trustStoreOfflineCache != null)
				{
					// Offline, the cache is only read; it is not updated from its own answer.
					TrustedEntities queryResult = trustStoreOfflineCache.QueryTrust(trustQuery);
					UpdateWithQueryResult(trustQuery, queryResult);
				}
			}

			SignatureTrustChanged?.Invoke();
		}

		private void UpdateWithQueryResult(TrustQuery trustQuery, TrustedEntities queryResult)
		{
			lock (this)
			{
				trustedEntities.UpdateWithQueryResult(trustQuery, queryResult, isAnonymous);
			}
		}

		/// <summary>
		/// Unknown hashes get a default state instead of null.
		/// </summary>
		public TrustState GetTrustState(TypedHash typedHash)
		{
			lock (this)
			{
				return trustedEntities.TrustedTypedHashes.TryGetValue(typedHash, out var trustState)
					? trustState
					: TrustState.CreateDefault();
			}
		}

		/// <summary>
		/// Unknown signer-role pairs get a default state instead of null.
		/// </summary>
		public TrustState GetModAuthorTrustState(SignerWithRole signerWithRole)
		{
			lock (this)
			{
				return trustedEntities.TrustedSignersWithRole.TryGetValue(signerWithRole, out TrustState value)
					? value
					: TrustState.CreateDefault();
			}
		}

		/// <summary>
		/// An approval stamp whose decrypted value equals this hash's string marks the entity as
		/// trusted and created by the user offline, unless the service is online and the stored
		/// state reports it blacklisted. Without such a stamp, trust comes from the stored state,
		/// and the entity is treated as unsigned.
		/// </summary>
		public EntityTrustInfo GetEntityTrustInfo(TypedHash typedHash, EntityMetaData metaData, string approvalStamp)
		{
			if (verifyApprovalStamps && ApprovalStamp.TryDecryptApprovalStamp(approvalStamp, out string hash)
				&& hash == typedHash.Hash.HashString)
			{
				if (!IsOffline && GetTrustState(typedHash).IsModBlacklisted(IsOffline, null, metaData,
					SignatureStatus.Unsigned, out EntityTrustInfo entityTrustInfo))
				{
					return entityTrustInfo;
				}

				return EntityTrustInfo.CreateTrusted(false,
					Resources.ManageTrust_Details_Generic_CreatedByYouWhenOffline,
					Resources.ManageTrust_Message_Generic_CreatedByYouWhenOffline);
			}

			return GetTrustState(typedHash).CreateTrustInfoForEntityWithUnknownOrUntrustedAuthor(this, null, metaData,
				SignatureStatus.Unsigned);
		}

		/// <summary>
		/// Removes the pair from memory first and always fires the event, even when the pair was
		/// not trusted.
		/// </summary>
		public void RevokeAuthorTrust(SignerWithRole signerWithRole)
		{
			lock (this)
			{
				trustedEntities.TrustedSignersWithRole.Remove(signerWithRole);
			}

			if (!isAnonymous)
			{
				trustStore?.RevokeModAuthorTrust(signerWithRole);
			}

			trustStoreOfflineCache?.RevokeAuthorTrust(signerWithRole);

			SignatureTrustChanged?.Invoke();
		}

		/// <summary>
		/// When online, the service gets a trust store and takes anonymity from the current
		/// principal. When offline, it gets no trust store and is never anonymous; in serverless
		/// mode it also swaps in fixed preferences and a formatter built from them.
		/// </summary>
		internal static SignatureTrustService Create(ClientType currentClientType, ConnectivityService connectivityService,
			CertificateVerificationService certificateVerificationService, IModsTrustPreferences preferences)
		{
			var usersForCertsService = ServerUsersForCertsService.Create(connectivityService);
			EltenoSigningService signingService = EltenoSigningService.Create(currentClientType, connectivityService);
			bool verifyApprovalStamps = currentClientType == ClientType.Server;
			var trustStoreOfflineCache = TrustStoreOfflineCache.Create(currentClientType, connectivityService);
			var usersForCertsOfflineCache = UsersForCertsOfflineCache.Create(currentClientType);
			var signerDisplayNameFormatter = new SignerDisplayNameFormatter(preferences);

			if (connectivityService.IsOnline)
			{
				TrustStore trustStore = TrustStore.Create();
				bool isAnonymous = !EltenoPrincipal.CurrentNotNull.Identity.IsAuthenticated;
				return new SignatureTrustService(verifyApprovalStamps, isAnonymous, signingService, trustStore,
					trustStoreOfflineCache, certificateVerificationService, usersForCertsService, usersForCertsOfflineCache,
					signerDisplayNameFormatter, preferences);
			}

			if (connectivityService.Serverless)
			{
				preferences = new ServerlessModsTrustPreferences();
				signerDisplayNameFormatter = new SignerDisplayNameFormatter(preferences);
			}

			return new SignatureTrustService(verifyApprovalStamps, false, signingService, null,
				trustStoreOfflineCache, certificateVerificationService, usersForCertsService, usersForCertsOfflineCache,
				signerDisplayNameFormatter, preferences);
		}

		/// <summary>
		/// Serverless preferences: RequireValidSignatureToAllowTrust is never set, so it stays
		/// false, and there are no display name templates.
		/// </summary>
		private class ServerlessModsTrustPreferences : IModsTrustPreferences
		{
			public bool RequireValidSignatureToAllowTrust { get; }

			public string[] SignerDisplayNameTemplates { get; } = System.Array.Empty<string>();
		}
	}
}
