/*
 * Keeps an in-memory trust store of mod hashes and signer identities. The store is filled from a
 * trust server when one is present and from offline caches otherwise. SyncTrust verifies each mod
 * signature through the shared verification cache and resolves its certificate to a signer
 * identity, using the users-for-certs service or its offline cache and falling back to a
 * certificate-based identity. It then queries trust for the collected hashes and signers. Hash
 * trust changes update memory first, then the server (unless anonymous or offline) and the offline
 * cache, then raise ModTrustChanged. The shared dictionaries are guarded by lock(this), while
 * server and cache calls run outside it.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.ModTrust
{
    internal sealed class ModsTrustService
    {
        /// <summary>
        /// Raised after each trust change and at the end of every SyncTrustStore, even when nothing
        /// was queried; handlers run on the calling thread after the lock is released.
        /// </summary>
        public event System.Action ModTrustChanged;
        /// <summary>
        /// When true, local trust changes are not pushed to the server; it is also passed to the
        /// store when query results are merged. Offline instances built by Create always get false.
        /// </summary>
        private readonly bool isAnonymous;
        /// <summary>
        /// In-memory trust store of hashes and signers; every read and write of it is done under
        /// lock(this).
        /// </summary>
        private readonly TrustedEntities trustedEntities;
        /// <summary>
        /// Filled only by SyncTrust, together with signersDisplayInfo. A certificate present here
        /// can be turned into signer info by VerifySignature without another lookup.
        /// </summary>
        private readonly Dictionary<ModsTrustCachedVerifiedCertificate, ModsTrustSignerIdentity> certToIdentityMapping;
        private readonly Dictionary<ModsTrustSignerIdentity, ModsTrustSignerDisplayInfo> signersDisplayInfo;		
        /// <summary>
        /// Null means offline; IsOffline is derived from it, and every server call is skipped.
        /// </summary>
        private readonly ModsTrustServerBase modsTrustServer;
        private readonly ModsTrustTrustedEntitiesOfflineCache modsTrustTrustedEntitiesOfflineCache;
        private readonly ModsTrustEltenoSigner signer;
        private readonly ModsTrustSignatureVerificationCache modsTrustSignatureVerificationCache;
        private readonly ModsTrustServerUsersForCertsServiceBase usersForCertsService;
        private readonly ModsTrustUsersForCertsOfflineCache usersForCertsOfflineCache;
        private readonly ModsTrustSignerDisplayNameFormatter signerDisplayNameFormatter;
	    /// <summary>
	    /// Set only for the Professional client in Create; enables the approval-stamp path in
	    /// GetModsTrustModInfo.
	    /// </summary>
	    private readonly bool verifyApprovalStamps;
        private readonly IModsTrustPreferences preferences;

        public ModsTrustService(bool verifyApprovalStamps,
                                bool isAnonymous,
                                ModsTrustEltenoSigner signer,
                                ModsTrustServerBase modsTrustServer,
                                ModsTrustTrustedEntitiesOfflineCache modsTrustTrustedEntitiesOfflineCache,
                                ModsTrustCertificateVerificationService modsTrustCertificateVerificationService,
                                ModsTrustServerUsersForCertsServiceBase usersForCertsService,
                                ModsTrustUsersForCertsOfflineCache usersForCertsOfflineCache,
                                ModsTrustSignerDisplayNameFormatter signerDisplayNameFormatter,
                                IModsTrustPreferences preferences)
        {
            // The store starts empty and only gains entries through sync queries and the Add
            // methods.
            trustedEntities = TrustedEntities.CreateEmpty();
            this.verifyApprovalStamps = verifyApprovalStamps;
            this.isAnonymous = isAnonymous;
            this.signer = signer;
            this.modsTrustServer = modsTrustServer;
            this.modsTrustTrustedEntitiesOfflineCache = modsTrustTrustedEntitiesOfflineCache;
            // One certificate verification cache is shared by the signature verifier and the
            // signature cache, so each certificate check serves both.
            ModsTrustCertificateVerificationCache certificateVerificationCache = new ModsTrustCertificateVerificationCache(modsTrustCertificateVerificationService);
            ModsTrustSignatureVerifier signatureVerifier = new ModsTrustSignatureVerifier(certificateVerificationCache);
            this.modsTrustSignatureVerificationCache = new ModsTrustSignatureVerificationCache(certificateVerificationCache, signatureVerifier);
            this.usersForCertsService = usersForCertsService;
            certToIdentityMapping = new Dictionary<ModsTrustCachedVerifiedCertificate, ModsTrustSignerIdentity>();
            this.signersDisplayInfo = new Dictionary<ModsTrustSignerIdentity, ModsTrustSignerDisplayInfo>();			
            this.usersForCertsOfflineCache = usersForCertsOfflineCache;
            this.signerDisplayNameFormatter = signerDisplayNameFormatter;
            this.preferences = preferences;
        }

        public ModsTrustEltenoSigner Signer
        {
            get { return signer; }
        }

        public bool IsOffline
        {
            get { return modsTrustServer == null; }
        }

        public bool RequireValidSignatureToAllowTrust { get { return preferences.RequireValidSignatureToAllowTrust; } }

        public ModsTrustSignatureVerificationCache SignatureVerificationCache
        {
            get { return modsTrustSignatureVerificationCache; }
        }
		
        /// <summary>
        /// Succeeds only when the certificate was resolved by an earlier SyncTrust and its identity
        /// has display info. Both maps are written together under the same lock, so the pair is
        /// consistent.
        /// </summary>
        private bool TryGetSignerInfo(ModsTrustCachedVerifiedCertificate cachedVerifiedCertificate, out ModsTrustSignerInfo modsTrustSignerInfo)
        {
            lock (this)
            {
                ModsTrustSignerIdentity signerIdentity;
                ModsTrustSignerDisplayInfo signerDisplayInfo;
                if (certToIdentityMapping.TryGetValue(cachedVerifiedCertificate, out signerIdentity) && signersDisplayInfo.TryGetValue(signerIdentity, out signerDisplayInfo))
                {
                    modsTrustSignerInfo = new ModsTrustSignerInfo(signerIdentity, signerDisplayInfo);
                    return true;
                }
                modsTrustSignerInfo = null;
                return false;
            }
        }

        /// <summary>
        /// Verification results come from the shared cache, so repeating a call for the same bytes
        /// costs nothing. A signature that verifies but whose certificate was not yet mapped by
        /// SyncTrust yields a warning-level sync error, not a verified signature, so callers must
        /// sync first.
        /// </summary>
        public ModsTrustSignatureVerificationResult VerifySignature(byte[] signatureBytes, AsicManifest manifest)
        {
            ModsTrustCachedSignatureVerificationResult cachedSignatureVerificationResult =
                this.modsTrustSignatureVerificationCache.VerifySignature(signatureBytes, manifest);

            ModsTrustCachedVerifiedSignature cachedVerifiedSignature = cachedSignatureVerificationResult.CachedVerifiedSignature;
            if (cachedVerifiedSignature == null)
                return new ModsTrustSignatureVerificationResult(null, cachedSignatureVerificationResult.Error);

            ModsTrustSignerInfo modsTrustSignerInfo;
            if (!TryGetSignerInfo(cachedVerifiedSignature.CachedVerifiedCertificate, out modsTrustSignerInfo))
                return ModsTrustSignatureVerificationResult.CreateError(Properties.Resources.ModsTrustSignatureSyncError, ModsTrustSignatureVerificationError.Severity.Warning);

            return new ModsTrustSignatureVerificationResult(new ModsTrustVerifiedSignature(modsTrustSignerInfo, cachedVerifiedSignature), null);
        }

        /// <summary>
        /// The SyncTrust overloads force a trust query for every hash and signer. The
        /// SyncTrustIfNeeded overloads query only those not already in the store.
        /// </summary>
        public void SyncTrust(ModsTrustSignatureInfo signatureInfo)
        {
            SyncTrust(new List<ModsTrustSignatureInfo>() { signatureInfo });
        }

        public void SyncTrust(IEnumerable<ModsTrustSignatureInfo> modSignatureInfos)
        {
            SyncTrust(modSignatureInfos, true);
        }

        public void SyncTrustIfNeeded(ModsTrustSignatureInfo signatureInfo)
        {
            SyncTrustIfNeeded(new List<ModsTrustSignatureInfo>() { signatureInfo });
        }

        public void SyncTrustIfNeeded(IEnumerable<ModsTrustSignatureInfo> modSignatureInfos)
        {
            SyncTrust(modSignatureInfos, false);
        }

        /// <summary>
        /// Maps each user certificate to signer info. Empty input returns an empty map without
        /// touching the service or the cache. A certificate with no known user maps to null or is
        /// absent, and callers treat both cases the same.
        /// </summary>
        private Dictionary<ModsTrustUserCertificate, ModsTrustSignerInfo> GetUsersForCerts(Set<ModsTrustUserCertificate> userCertificates)
        {
            if (userCertificates.Count == 0)
                return new Dictionary<ModsTrustUserCertificate, ModsTrustSignerInfo>();

            Dictionary<ModsTrustUserCertificate, ModsTrustSignerInfo> result = new Dictionary<ModsTrustUserCertificate, ModsTrustSignerInfo>();
            if (usersForCertsService != null) // asume online, query service for users for certs
            {
                // ask server for users for certs 
                Dictionary<ModsTrustUserCertificate, ModsTrustPrincipalInfo> usersForCertsResult = usersForCertsService.GetUsersForCerts(userCertificates);

                // update offline cache for certs in result
                Dictionary<ModsTrustUserCertificate, ModsTrustOfflineCacheUserInfo> offlineCacheResult = new Dictionary<ModsTrustUserCertificate, ModsTrustOfflineCacheUserInfo>();
                foreach (KeyValuePair<ModsTrustUserCertificate, ModsTrustPrincipalInfo> keyValue in usersForCertsResult)
                {
                    ModsTrustPrincipalInfo principal = keyValue.Value;
                    // A null principal means the server knows no user for this certificate. It is
                    // stored as null in the offline cache so that the answer is remembered offline
                    // too.
                    if (principal != null)
                    {
                        ModsTrustUserCertificate userCertificate = keyValue.Key;
                        string userId = principal.UserId;
                        ModsTrustPrincipalDisplayInfo displayInfo = principal.DisplayInfo;
                        ModsTrustSignerDisplayInfo signerDisplayInfo = signerDisplayNameFormatter.Format(displayInfo);

                        // A user identity combines the user id with the root certificate, so the
                        // same user under different roots gives distinct identities.
                        ModsTrustUserSignerIdentity signerIdentity = new ModsTrustUserSignerIdentity(userId, userCertificate.Base64EncodedRootCertificate);
                        var offlineCacheUserInfo = new ModsTrustOfflineCacheUserInfo(signerIdentity, signerDisplayInfo);
                        offlineCacheResult.Add(userCertificate, offlineCacheUserInfo);

                        //update result with signerInfo
                        result.Add(keyValue.Key, new ModsTrustSignerInfo(signerIdentity, signerDisplayInfo));
                    }
                    else
                    {
                        offlineCacheResult.Add(keyValue.Key, null);
                    }
                }

                // The cache receives the full requested set as well as the results, so
                // certificates the server omitted are also covered by the update.
                if (usersForCertsOfflineCache != null)
                    usersForCertsOfflineCache.Update(userCertificates, offlineCacheResult);
            }
            else if (usersForCertsOfflineCache != null) // asume offline query cache for users for certs
            {
                var existingInCacheResult = usersForCertsOfflineCache.GetUsersForCerts(userCertificates);
                foreach (var keyValue in existingInCacheResult)
                {
                    // Cached null entries stay null, so the caller falls back to a
                    // certificate-based identity.
                    ModsTrustSignerInfo signerInfo = keyValue.Value != null ? keyValue.Value.CreateSignerInfo() : null;
                    result.Add(keyValue.Key, signerInfo);
                }
            }

            return result;
        }

        /// <summary>
        /// Works in two passes so that the users-for-certs lookup is made once per batch. The first
        /// pass collects hashes and signers already known, and gathers each unmapped certificate
        /// once. The second pass resolves those certificates, records them, and then queries trust
        /// for everything collected.
        /// </summary>
        private void SyncTrust(IEnumerable<ModsTrustSignatureInfo> modSignatureInfos, bool forceSyncTrustState)
        {
            Set<ModsTrustHash> hashes = new Set<ModsTrustHash>();
            Set<ModsTrustSignerIdentity> signers = new Set<ModsTrustSignerIdentity>();
            Set<ModsTrustUserCertificate> userCertificates = new Set<ModsTrustUserCertificate>();
            Dictionary<ModsTrustCachedVerifiedCertificate, ModsTrustUserCertificate> tmpHolder = new Dictionary<ModsTrustCachedVerifiedCertificate, ModsTrustUserCertificate>();

            foreach (ModsTrustSignatureInfo modSignatureInfo in modSignatureInfos)
            {
                // The hash is added even when the mod is unsigned or its signature yields no
                // certificate, so trust by hash is still synced.
                hashes.Add(modSignatureInfo.TrustHash);

                // Null when there is no signature or no verified certificate; such mods contribute
                // only their hash.
                ModsTrustCachedVerifiedCertificate cachedVerifiedCertificate = modSignatureInfo.VerifyAndCacheSignature(this);
                if (cachedVerifiedCertificate != null)
                {
                    ModsTrustSignerIdentity signerIdentity;
                    bool isMapped;
                    // This read takes the same lock as the writes below.
                    lock (this)
                        isMapped = certToIdentityMapping.TryGetValue(cachedVerifiedCertificate, out signerIdentity);
                    // The lock is released here because tmpHolder and the sets are local to this
                    // call.
                    if (!isMapped)
                    {
                        //no hit in certToIdentityMapping, check for user cert
                        if (!tmpHolder.ContainsKey(cachedVerifiedCertificate))
                        {
                            //no tmp holder, try to add user cert
                            ModsTrustUserCertificate candidate = cachedVerifiedCertificate.GetUserCertificate();
                            // A null candidate is recorded too, so the certificate still gets a
                            // certificate-based identity in the second pass.
                            tmpHolder.Add(cachedVerifiedCertificate, candidate);
                            if (candidate != null)
                                userCertificates.Add(candidate);
                        }
                    }
                    else
                    {
                        signers.Add(signerIdentity);
                    }
                }
            }

            Dictionary<ModsTrustUserCertificate, ModsTrustSignerInfo> usersForCerts = GetUsersForCerts(userCertificates);

            foreach (var tmpHolderKeyValue in tmpHolder)
            {
                ModsTrustCachedVerifiedCertificate cachedVerifiedCertificate = tmpHolderKeyValue.Key;
                ModsTrustUserCertificate candidate = tmpHolderKeyValue.Value;

                ModsTrustSignerInfo signerInfo;
                // Falls back to an identity built from the certificate itself when there is no
                // user certificate, no lookup entry, or a null user.
                if (candidate == null || !usersForCerts.TryGetValue(candidate, out signerInfo) || signerInfo == null)
                {
                    signerInfo = cachedVerifiedCertificate.CreateCertificateSignerIdentityInfo();
                }

                ModsTrustSignerIdentity signerIdentity = signerInfo.SignerIdentity;
                signers.Add(signerIdentity);
                // Existing entries are overwritten. Both maps are updated in one lock so that
                // TryGetSignerInfo never sees a mapping without display info.
                lock (this)
                {
                    signersDisplayInfo[signerIdentity] = signerInfo.DisplayInfo;
                    certToIdentityMapping[cachedVerifiedCertificate] = signerIdentity;
                }
            }
			
            SyncTrustStore(hashes, signers, forceSyncTrustState);
        }

        /// <summary>
        /// The order is server, memory, offline cache, then the event. There is no duplicate check,
        /// so the event is raised on every call.
        /// </summary>
        public void AddModAuthorTrust(ModsTrustSignerIdentity author)
        {
            if (!isAnonymous && modsTrustServer != null)
                modsTrustServer.AddModAuthorTrust(author);

            lock (this)
            {
                trustedEntities.AddModAuthorTrust(author, null);
            }
			
            if (modsTrustTrustedEntitiesOfflineCache != null)
                modsTrustTrustedEntitiesOfflineCache.AddModAuthorTrust(author);
			
            if (ModTrustChanged != null)
                ModTrustChanged();
        }

        public void AddModTrust(ModsTrustHash hash, ModsTrustAddHashTrustInfo trustMetaData)
        {
            AddModTrust(new Dictionary<ModsTrustHash, ModsTrustAddHashTrustInfo> { { hash, trustMetaData } });
        }
		
        /// <summary>
        /// Only hashes not already in the store are added, as user-trusted, and only those new
        /// hashes reach the server and the offline cache. For example, passing {A, B} when A is
        /// already trusted sends only B. The event fires only if something was added.
        /// </summary>
        public void AddModTrust(Dictionary<ModsTrustHash, ModsTrustAddHashTrustInfo> hashes)
        {
            var trust = new Dictionary<ModsTrustHash, ModsTrustAddHashTrustInfo>();
            lock (this)
            {
                foreach (KeyValuePair<ModsTrustHash, ModsTrustAddHashTrustInfo> pair in hashes)
                {
                    ModsTrustHash hash = pair.Key;
                    ModsTrustAddHashTrustInfo info = pair.Value;
                    if (!trustedEntities.TrustedHashes.ContainsKey(hash))
                    {
                        trustedEntities.TrustedHashes.Add(hash, ModTrustState.CreateUserTrusted(null));
                        trust.Add(hash, info);
                    }
                }
            }
			
            if (trust.Count > 0)
            {
                if (!isAnonymous && modsTrustServer != null)
                    modsTrustServer.AddModTrust(trust);

                if (modsTrustTrustedEntitiesOfflineCache != null)
                {
                    var hashSet = new Set<ModsTrustHash>(trust.Keys);
                    modsTrustTrustedEntitiesOfflineCache.AddModTrust(hashSet);
                }
			
                if (ModTrustChanged != null)
                    ModTrustChanged();
            }
        }
       
        public void RevokeModTrust(ModsTrustHash hash)
        {
            RevokeModTrust(new Set<ModsTrustHash> { hash });
        }
        
        /// <summary>
        /// Mirrors AddModTrust: only hashes actually present are removed and forwarded, and the
        /// event fires only if at least one was removed.
        /// </summary>
        public void RevokeModTrust(Set<ModsTrustHash> hashes)
        {
            var removedItems = new Set<ModsTrustHash>();
            lock (this)
            {
                foreach (ModsTrustHash hash in hashes)
                {
                    if (trustedEntities.TrustedHashes.ContainsKey(hash))
                    {
                        trustedEntities.TrustedHashes.Remove(hash);
                        removedItems.Add(hash);
                    }
                }
            }

            if (removedItems.Count > 0)
            {
                if (!isAnonymous && modsTrustServer != null)
                    modsTrustServer.RevokeModTrust(removedItems);

                if (modsTrustTrustedEntitiesOfflineCache != null)
                    modsTrustTrustedEntitiesOfflineCache.RevokeModTrust(removedItems);

                if (ModTrustChanged != null)
                    ModTrustChanged();
            }
        }

        /// <summary>
        /// The forced path queries everything it is given. Otherwise null signers, and signers and
        /// hashes already in the store, are dropped first. For example, with hashes {A, B} and A
        /// already stored, only B is queried.
        /// </summary>
        private void SyncTrustStore(Set<ModsTrustHash> hashes, Set<ModsTrustSignerIdentity> signers, bool forceSyncTrustState)
        {
            if (forceSyncTrustState)
            {
                SyncTrustStore(hashes, signers);
            }
            else
            {
                Set<ModsTrustHash> hashesToSync = new Set<ModsTrustHash>();
                Set<ModsTrustSignerIdentity> signersToSync = new Set<ModsTrustSignerIdentity>();
                lock (this)
                {
                    foreach (ModsTrustSignerIdentity signer in signers)
                    {
                        if (signer != null && !trustedEntities.TrustedSigners.ContainsKey(signer))
                            signersToSync.Add(signer);
                    }
                    foreach (ModsTrustHash hash in hashes)
                    {
                        if (!trustedEntities.TrustedHashes.ContainsKey(hash))
                            hashesToSync.Add(hash);
                    }
                }

                SyncTrustStore(hashesToSync, signersToSync);
            }
        }

        /// <summary>
        /// An empty query makes no call, but the event is still raised. Online, the server answer
        /// updates both memory and the offline cache. Offline, the cache answers and only memory is
        /// updated.
        /// </summary>
        private void SyncTrustStore(Set<ModsTrustHash> hashes, Set<ModsTrustSignerIdentity> signers)
        {
            TrustQuery trustQuery = new TrustQuery(hashes, signers);
            if (!trustQuery.IsEmpty())
            {
                if (modsTrustServer != null)
                {
                    TrustedEntities queryResult = modsTrustServer.QueryTrust(trustQuery);
                    UpdateWithQueryResult(trustQuery, queryResult);
                    if (modsTrustTrustedEntitiesOfflineCache != null)
                        modsTrustTrustedEntitiesOfflineCache.UpdateWithQueryResult(trustQuery, queryResult);
                }
                else if (modsTrustTrustedEntitiesOfflineCache != null)
                {
                    TrustedEntities queryResult = modsTrustTrustedEntitiesOfflineCache.QueryTrust(trustQuery);
                    UpdateWithQueryResult(trustQuery, queryResult);
                }
            }

            if (ModTrustChanged != null)
            {
                ModTrustChanged();
            }
        }

        private void UpdateWithQueryResult(TrustQuery trustQuery, TrustedEntities queryResult)
        {
            lock (this)
            {
                trustedEntities.UpdateWithQueryResult(trustQuery, queryResult, isAnonymous);
            }
        }

        /// <summary>
        /// Hashes not in the store get a fresh default state, not null.
        /// </summary>
        public ModTrustState GetModTrustStatus(ModsTrustHash hash)
        {
            lock (this)
            {
                ModTrustState state;
                if (trustedEntities.TrustedHashes.TryGetValue(hash, out state))
                {
                    return state;
                }
                else
                {
                    return ModTrustState.CreateDefault();
                }
            }
        }

        public ModTrustState GetModAuthorTrustStatus(ModsTrustSignerIdentity signer)
        {
            lock (this)
            {
                ModTrustState state;
                if (trustedEntities.TrustedSigners.TryGetValue(signer, out state))
                {
                    return state;
                }
                else
                {
                    return ModTrustState.CreateDefault();
                }
            }
        }

        /// <summary>
        /// The approval-stamp path is taken only when stamps are verified, the stamp decrypts, and
        /// its content equals this hash's string. Online, a blacklisted hash still reports its
        /// blacklist info; otherwise the mod is shown as trusted and created by you offline. Every
        /// other case is judged as unsigned by hash trust alone.
        /// </summary>
        public ModsTrustModInfo GetModsTrustModInfo(ModsTrustHash hash, ModsTrustMetaData metaData, string approvalStamp)
        {
            string decriptedApprovalStamp;
            if (verifyApprovalStamps && ApprovalStamp.TryDecryptApprovalStamp(approvalStamp, out decriptedApprovalStamp) && decriptedApprovalStamp == hash.HashString)
            {
                ModsTrustModInfo modInfo;
                if (!IsOffline && GetModTrustStatus(hash).IsModBlacklisted(IsOffline, null, metaData.Name, SignatureStatus.Unsigned, out modInfo))
                {
                    return modInfo;
                }
                else
                {
                    return ModsTrustModInfo.CreateTrusted(false, Properties.Resources.ModsTrustCreatedByYouWhenOfflineTooltip, Properties.Resources.ModsTrustCreatedByYouWhenOfflineStatusMessage);
                }
            }
            return GetModTrustStatus(hash).CreateTrustInfoForModWithUnknownOrUntrustedAuthor(this, null, metaData.Name, SignatureStatus.Unsigned);
        }

        /// <summary>
        /// Memory is updated first and unconditionally. The server and cache are then told, and the
        /// event is always raised.
        /// </summary>
        public void RevokeModAuthorTrust(ModsTrustSignerIdentity author)
        {
            lock (this)
            {
                trustedEntities.TrustedSigners.Remove(author);
            }
			
            if (!isAnonymous && modsTrustServer != null)
                modsTrustServer.RevokeModAuthorTrust(author);
			
            if (modsTrustTrustedEntitiesOfflineCache != null)
                modsTrustTrustedEntitiesOfflineCache.RevokeModAuthorTrust(author);
			
            if (ModTrustChanged != null)
                ModTrustChanged();
        }

        /// <summary>
        /// Chooses between an online and an offline setup from the connectivity service.
        /// </summary>
        internal static ModsTrustService Create(ClientType currentClientType, ConnectivityService connectivityService, ModsTrustCertificateVerificationService modsTrustCertificateVerificationService, IModsTrustPreferences preferences)
        {
            ModsTrustServerUsersForCertsService usersForCertsService = ModsTrustServerUsersForCertsService.Create(connectivityService);
            ModsTrustEltenoSigner eltenoSigner = ModsTrustEltenoSigner.Create(currentClientType, connectivityService);
            bool verifyApprovalStamps = false;
            if (currentClientType == ClientType.Professional)
            {
                verifyApprovalStamps = true;
            }
            ModsTrustTrustedEntitiesOfflineCache modsTrustTrustedEntitiesOfflineCache = ModsTrustTrustedEntitiesOfflineCache.Create(currentClientType, connectivityService);
            ModsTrustUsersForCertsOfflineCache modsTrustUsersForCertsOfflineCache = ModsTrustUsersForCertsOfflineCache.Create(currentClientType);
            ModsTrustSignerDisplayNameFormatter modsTrustSignerDisplayNameTranslator = new ModsTrustSignerDisplayNameFormatter(preferences);
            // Online instances take the anonymous flag from the current principal. The
            // users-for-certs service is passed in both branches, so GetUsersForCerts picks the
            // service or the cache by whether it is null, not by IsOffline.
            if (connectivityService.IsOnline)
            {
                ModsTrustServer modsTrustServer = ModsTrustServer.Create(connectivityService.Server);
                bool isAnonymous = EltenoPrincipal.Current.IsAnonymous;
                return new ModsTrustService(verifyApprovalStamps, isAnonymous, eltenoSigner, modsTrustServer, modsTrustTrustedEntitiesOfflineCache, modsTrustCertificateVerificationService, usersForCertsService, modsTrustUsersForCertsOfflineCache, modsTrustSignerDisplayNameTranslator, preferences);
            }
            else
            {
                // Serverless mode replaces the caller's preferences with defaults, and the
                // formatter is rebuilt so that it uses them too.
                if (connectivityService.Serverless)
                {
                    preferences = new ServerlessModsTrustPreferences();
                    modsTrustSignerDisplayNameTranslator = new ModsTrustSignerDisplayNameFormatter(preferences);
                }
                return new ModsTrustService(verifyApprovalStamps, false, eltenoSigner, null, modsTrustTrustedEntitiesOfflineCache, modsTrustCertificateVerificationService, usersForCertsService, modsTrustUsersForCertsOfflineCache, modsTrustSignerDisplayNameTranslator, preferences);
            }
        }

        /// <summary>
        /// Defaults for serverless use: RequireValidSignatureToAllowTrust is false and there are no
        /// display name templates.
        /// </summary>
        private class ServerlessModsTrustPreferences : IModsTrustPreferences
        {
            public bool RequireValidSignatureToAllowTrust { get; }
            public string[] SignerDisplayNameTemplates { get; } = new string[0];
        }
    }
}
