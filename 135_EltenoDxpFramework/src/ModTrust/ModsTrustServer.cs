/*
 * Turns mod trust operations into calls on a UserTrustService bound to one server. The identity's
 * Visit callbacks turn author identities into user GUIDs and certificate issuer/serial
 * identifiers. Mod hashes become code entities tagged as mods. Query results are mapped back onto
 * the caller's own hash and signer objects, together with the reasons each is trusted. Every
 * UserTrustException is logged; adding author trust rethrows it, the other operations swallow it,
 * and a failed query yields empty trust.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using static Elteno.Dxp.Framework.ScriptTrust.UserTrustService;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using log4net;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ModTrust
{
    internal class ModsTrustServer : ModsTrustServerBase
    {
        /// <summary>
        /// Type tag put on every code entity identifier this class sends to the service.
        /// </summary>
        private const string TypeMod = "mod";

        private static readonly ILog Logger = LogManager.GetLogger(typeof (ModsTrustServer));

        private readonly ScriptTrust.UserTrustService trustService;

        private ModsTrustServer(ServerInformation server)
        {
            trustService = new ScriptTrust.UserTrustService(server);
        }

        public static ModsTrustServer Create(ServerInformation server)
        {
            return new ModsTrustServer(server);
        }

        protected override void AddModAuthorTrustCore(ModsTrustSignerIdentity author)
        {
            try
            {
                Entities trustedEntities = CreateTrustedEntities(author);
                trustService.Add(trustedEntities);
            }
            catch (UserTrustException e)
            {
                Logger.Warn("Failed to add trusted entities to service", e);
                // Rethrown after logging, so callers adding author trust see the failure; the
                // revoke and mod-hash operations below do not rethrow.
                throw;
            }
        }

        protected override void RevokeModAuthorTrustCore(ModsTrustSignerIdentity author)
        {
            try
            {
                // Revocation sends identifiers only: issuer and serial number for certificates,
                // without the encoded certificate.
                Identifiers trustedEntities = CreateTrustedEntitiesUsingSerialNumber(author);
                trustService.Revoke(trustedEntities);
            }
            catch (UserTrustException e)
            {
                Logger.Warn("Failed to revoke trusted entities from service", e);
            }
        }

        /// <summary>
        /// Decodes the certificate only to read its serial number and issuer, and passes the base64
        /// text on unchanged. A malformed string makes Convert throw FormatException, which is not
        /// caught here. The result holds only strings, so it stays usable after the certificate
        /// wrapper is disposed.
        /// </summary>
        private static Certificate CreateTrustedCertificate(ModsTrustCertificateSignerIdentity certificateIdentity)
        {
            string certificateData = certificateIdentity.EncodedCertificate;

            using (var disposableCert = new ModsTrustDisposableX509Certificate2(Convert.FromBase64String(certificateData)))
            {
                var x509Certificate2 = disposableCert.Certificate;
                return new Certificate
                           {
                               Identifier = new CertificateIdentifier
                                                {
                                                    CertificateSerialNumber = x509Certificate2.SerialNumber,
                                                    CertificateIssuer = x509Certificate2.Issuer
                                                },
                               Base64DerEncodedCertificate = certificateData
                           };
            }
        }

        /// <summary>
        /// Builds the same issuer and serial pair that CreateTrustedCertificate puts into
        /// Certificate.Identifier, without keeping the encoded certificate.
        /// </summary>
        private static CertificateIdentifier CreateTrustedCertificateIdentifier(ModsTrustCertificateSignerIdentity certificateIdentity)
        {
            using (var disposableCert = new ModsTrustDisposableX509Certificate2(Convert.FromBase64String(certificateIdentity.EncodedCertificate)))
            {
                var cert = disposableCert.Certificate;
                return new CertificateIdentifier
                           {
                               CertificateSerialNumber = cert.SerialNumber,
                               CertificateIssuer = cert.Issuer
                           };
            }
        }

        /// <summary>
        /// Both lists start empty so the Visit callbacks can append; whichever callback Visit
        /// invokes decides whether a user or a certificate is added.
        /// </summary>
        private static Entities CreateTrustedEntities(ModsTrustSignerIdentity author)
        {
            var trustedEntities = new Entities
            {
                Users = new List<Guid>(),
                Certificates = new List<Certificate>()
            };

            author.Visit(
                user =>
                {
                    Guid userId;
                    // User ids that do not parse as a GUID are skipped silently, so that author
                    // adds no user entry.
                    if (GuidConverter.TryParseGuid(user.UserId, out userId))
                    {
                        trustedEntities.Users.Add(userId);
                    }
                },
                certificate =>
                {
                    trustedEntities.Certificates.Add(CreateTrustedCertificate(certificate));
                });

            return trustedEntities;
        }

        private static Identifiers CreateTrustedEntitiesUsingSerialNumber(ModsTrustSignerIdentity author)
        {
            var trustedEntities = new Identifiers
            {
                Users = new List<Guid>(),
                Certificates = new List<CertificateIdentifier>()
            };

            author.Visit(
                user =>
                {
                    Guid userId;
                    if (GuidConverter.TryParseGuid(user.UserId, out userId))
                    {
                        trustedEntities.Users.Add(userId);
                    }
                },
                certificate =>
                {
                    trustedEntities.Certificates.Add(CreateTrustedCertificateIdentifier(certificate));
                });

            return trustedEntities;
        }

        protected override void AddModTrustCore(Dictionary<ModsTrustHash, ModsTrustAddHashTrustInfo> hashes)
        {
            // Only CodeEntities is set in this request; the user and certificate lists are left
            // unset.
            var trustedEntities = new Entities { CodeEntities = new List<CodeEntity>(hashes.Count) };
            foreach (var keyValuePair in hashes)
            {
                var info = keyValuePair.Value;
                var metaData = info.MetaData;
                trustedEntities.CodeEntities.Add(new CodeEntity
                {
                    Identifier = new CodeEntityIdentifier
                    {
                        Hash = keyValuePair.Key.HashString,
                        Type = TypeMod
                    },
                    Metadata = new Dictionary<string, string>
                        {
                            { "id", metaData.Id },
                            { "name", metaData.Name },
                            { "version", metaData.Version.ToString() },
                        },
                    SignatureStatus = info.SignatureStatus.ToString()
                });
            }

            // Failures are logged but not rethrown, so callers get no sign that the hashes were
            // not added.
            try
            {
                trustService.Add(trustedEntities);
            }
            catch (UserTrustException e)
            {
                Logger.Warn("Failed to add trusted entities to service", e);
            }
        }

        protected override void RevokeModTrustCore(Set<ModsTrustHash> hashes)
        {
            var trustedEntities = new Identifiers
            {
                CodeEntities = new List<CodeEntityIdentifier>(hashes.Count)
            };

            foreach (var hash in hashes)
            {
                trustedEntities.CodeEntities.Add(new CodeEntityIdentifier
                {
                    Hash = hash.HashString,
                    Type = TypeMod
                });
            }

            try
            {
                trustService.Revoke(trustedEntities);
            }
            catch (UserTrustException e)
            {
                Logger.Warn("Failed to revoke trusted entities from service", e);
            }
        }

        protected override TrustedEntities QueryTrustCore(TrustQuery trustQuery)
        {
            // Signers are split by kind through Visit, with user identities and certificate
            // identities going to separate collections.
            var userIdentities = new Set<ModsTrustUserSignerIdentity>();
            var certificateIdentities = new Set<ModsTrustCertificateSignerIdentity>();
            trustQuery.Signers.ForEach(
                signer => signer.Visit(
                    userSignerIdentity => userIdentities.Add(userSignerIdentity),
                    certificateIdentity => certificateIdentities.Add(certificateIdentity)));

            var entities = new Identifiers
                               {
                                   CodeEntities = new List<CodeEntityIdentifier>(trustQuery.Hashes.Count),
                                   Users = new List<Guid>(userIdentities.Count),
                                   Certificates = new List<CertificateIdentifier>(certificateIdentities.Count)
                               };

            foreach (var hash in trustQuery.Hashes)
            {
                entities.CodeEntities.Add(new CodeEntityIdentifier
                                              {
                                                  Hash = hash.HashString,
                                                  Type = TypeMod
                                              });
            }

            // These maps remember which caller object each sent identifier came from, so the
            // service's answer can be mapped back to the same signer instances.
            var userNameToUserSignerIdentities = new Dictionary<string, ModsTrustUserSignerIdentity>();
            foreach (var user in userIdentities)
            {
                // Add throws if two user identities in the collection share a UserId.
                userNameToUserSignerIdentities.Add(user.UserId, user);

                Guid guid;
                if (GuidConverter.TryParseGuid(user.UserId, out guid))
                {
                    entities.Users.Add(guid);
                }
            }

            var certificateIdentifierToCertificateSignerIdentities = new Dictionary<CertificateIdentifier, ModsTrustCertificateSignerIdentity>();
            foreach (var certificate in certificateIdentities)
            {
                CertificateIdentifier certificateIdentifier = CreateTrustedCertificateIdentifier(certificate);
                // Matching the reply depends on CertificateIdentifier equality between sent and
                // returned identifiers; two certificates that give the same identifier make Add
                // throw.
                certificateIdentifierToCertificateSignerIdentities.Add(certificateIdentifier, certificate);

                entities.Certificates.Add(certificateIdentifier);
            }

            TrustedIdentifiers trustedIdentifiers;
            try
            {
                trustedIdentifiers = trustService.Query(entities);
            }
            catch (UserTrustException e)
            {
                Logger.Warn("Failed to query trust", e);
                // A failed query reports nothing as trusted instead of passing the error on.
                return TrustedEntities.CreateEmpty();
            }

            var modTrustStates = new Dictionary<ModsTrustHash, ModTrustState>();
            foreach (TrustedCodeEntity trustedCodeEntity in trustedIdentifiers.TrustedCodeEntities)
            {
                // Hashes are rebuilt from the returned strings; Add expects each hash at most once
                // in the reply.
                modTrustStates.Add(
                    ModsTrustHash.FromHashString(trustedCodeEntity.Id.Hash),
                    CreateModTrustState(trustedCodeEntity));
            }

            Dictionary<ModsTrustSignerIdentity, ModTrustState> principalTrustStates =
                new Dictionary<ModsTrustSignerIdentity, ModTrustState>();
            foreach (var trustedUser in trustedIdentifiers.TrustedUsers)
            {
                ModsTrustUserSignerIdentity user;
                // Returned GUIDs are looked up by Guid.ToString(), the lowercase hyphenated form,
                // so a user matches only if its original UserId string has that form; unmatched
                // users are dropped.
                if (userNameToUserSignerIdentities.TryGetValue(trustedUser.Id.ToString(), out user))
                {
                    principalTrustStates.Add(user, CreateModTrustState(trustedUser));
                }
            }

            foreach (var trustedCertificateIdentifier in trustedIdentifiers.TrustedCertificates)
            {
                ModsTrustCertificateSignerIdentity certificate;
                // Returned certificates that match no identifier sent are ignored.
                if (certificateIdentifierToCertificateSignerIdentities.TryGetValue(trustedCertificateIdentifier.Id, out certificate))
                {
                    principalTrustStates.Add(certificate, CreateModTrustState(trustedCertificateIdentifier));
                }
            }

            return new TrustedEntities(modTrustStates, principalTrustStates);
        }

        /// <summary>
        /// Reasons come from the entity's inherited and explicit trust, and the blocked flag is
        /// taken over unchanged.
        /// </summary>
        private static ModTrustState CreateModTrustState(TrustedEntity entity)
        {
            return new ModTrustState(
                CreateModTrustReasons(entity),
                entity.Blocked,
                null);
        }

        /// <summary>
        /// Inherited principals come first in reply order, then the explicit reason last. A
        /// principal flagged as both group and me gives only a group reason, and one flagged as
        /// neither adds nothing. Example: inherited [group Analysts, me] with explicit trust gives
        /// Group(Analysts), Self, User; with no inherited and no explicit trust the list is empty.
        /// </summary>
        private static List<ModTrustReason> CreateModTrustReasons(TrustedEntity entity)
        {
            var inheritedReasons = new List<ModTrustReason>();
            if (entity.InheritedTrust != null)
            {
                foreach (var trustPrincipal in entity.InheritedTrust)
                {
                    if (trustPrincipal.IsGroup)
                    {
                        inheritedReasons.Add(new GroupModTrustReason(trustPrincipal.DisplayName));
                    }
                    else if (trustPrincipal.IsMe)
                    {
                        inheritedReasons.Add(new SelfModTrustReason());
                    }
                }
            }

            if (entity.ExplicitTrust)
            {
                inheritedReasons.Add(new UserModTrustReason());
            }

            return inheritedReasons;
        }
    }
}
