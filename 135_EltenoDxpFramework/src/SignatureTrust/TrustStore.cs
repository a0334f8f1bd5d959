/*
 * Implements the trust store over a UserTrustService. Add and revoke calls turn signers and typed
 * hashes into the service's user, certificate and code-entity records. QueryTrustCore turns the
 * service's answers back into TrustState values keyed by TypedHash or SignerWithRole. A signer is
 * visited either as a user identity, sent only when its UserId parses as a GUID, or as a
 * certificate identity, keyed by serial number, issuer and role. Service errors are logged; only
 * adding author trust rethrows, and a failed query yields an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal class TrustStore : TrustStoreBase
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(TrustStore));

		/// <summary>
		/// One service per store, created in the private constructor, so stores come only from
		/// Create.
		/// </summary>
		private readonly UserTrustService trustService;

		private TrustStore()
		{
			trustService = new UserTrustService();
		}

		public static TrustStore Create()
		{
			return new TrustStore();
		}

		protected override void AddAuthorTrustCore(SignerWithRole signerWithRole)
		{
			try
			{
				UserTrustService.Entities trustedEntities = CreateTrustedEntities(signerWithRole);
				trustService.Add(trustedEntities);
			}
			catch (UserTrustService.UserTrustException e)
			{
				// Unlike the other operations here, this one rethrows after logging, so the caller
				// sees the failure.
				Logger.Warn("Failed to add trusted entities to service", e);
				throw;
			}
		}

		/// <summary>
		/// Revoking sends identifiers only, with no certificate bodies. A service error is logged
		/// and not rethrown.
		/// </summary>
		protected override void RevokeAuthorTrustCore(SignerWithRole signerWithRole)
		{
			try
			{
				UserTrustService.Identifiers trustedEntities = CreateTrustedEntitiesUsingSerialNumber(signerWithRole);
				trustService.Revoke(trustedEntities);
			}
			catch (UserTrustService.UserTrustException e)
			{
				Logger.Warn("Failed to revoke trusted entities from service", e);
			}
		}

		/// <summary>
		/// The record carries the full base64 DER text together with its identifier.
		/// </summary>
		private static UserTrustService.Certificate CreateTrustedCertificate(CertificateSignerIdentity certificateIdentity, AuthorRole role)
		{
			var encodedCertificate = certificateIdentity.EncodedCertificate;
			// Convert.FromBase64String throws FormatException on text that is not valid base64,
			// and the UserTrustException catches in the callers do not handle that.
			byte[] certificateEncoded = Convert.FromBase64String(encodedCertificate);
			using (var certificate = new X509Certificate2(certificateEncoded))
			{
				return new UserTrustService.Certificate
				{
					Identifier = CreateTrustedCertificateIdentifier(certificateIdentity, role),
					Base64DerEncodedCertificate = encodedCertificate
				};
			}
		}

		/// <summary>
		/// The certificate is decoded only to read its serial number and issuer, which are paired
		/// with the role. So the same certificate under two roles gives two different identifiers.
		/// </summary>
		private static UserTrustService.CertificateIdentifier CreateTrustedCertificateIdentifier(CertificateSignerIdentity certificateIdentity, AuthorRole role)
		{
			var encodedCertificate = certificateIdentity.EncodedCertificate;
			byte[] certificateEncoded = Convert.FromBase64String(encodedCertificate);
			using (var certificate = new X509Certificate2(certificateEncoded))
			{
				return new UserTrustService.CertificateIdentifier
				{
					CertificateSerialNumber = certificate.SerialNumber,
					CertificateIssuer = certificate.Issuer,
					Role = role.RoleIdentifier
				};
			}
		}

		/// <summary>
		/// Only the Users and Certificates lists are created; CodeEntities is left unset.
		/// </summary>
		private static UserTrustService.Entities CreateTrustedEntities(SignerWithRole signerWithRole)
		{
			UserTrustService.Entities trustedEntities = new UserTrustService.Entities
			{
				Users = new List<UserTrustService.User>(),
				Certificates = new List<UserTrustService.Certificate>()
			};
			SignerIdentity signerIdentity = signerWithRole.Signer;
			AuthorRole role = signerWithRole.AuthorRole;
			signerIdentity.Visit((userIdentity) =>
			{
				Guid userGuid;
				// A UserId that does not parse as a GUID is skipped without error, so that signer
				// adds nothing.
				if (GuidConverter.TryParseGuid(userIdentity.UserId, out userGuid))
				{
					var userIdentifier = new UserTrustService.UserIdentifier
					{
						Guid = userGuid, 
						Role = role.RoleIdentifier, 
					};
					var trustedUser = new UserTrustService.User
					{
						Identifier = userIdentifier
					};
					trustedEntities.Users.Add(trustedUser);
				}
				

			}, (certificate) =>
			{
				trustedEntities.Certificates.Add(CreateTrustedCertificate(certificate, role));
			});

			return trustedEntities;
		}
		/// <summary>
		/// The same walk as CreateTrustedEntities, but it collects identifiers instead of full
		/// records, for Revoke.
		/// </summary>
		private static UserTrustService.Identifiers CreateTrustedEntitiesUsingSerialNumber(SignerWithRole signerWithRole)
		{
			UserTrustService.Identifiers trustedEntities = new UserTrustService.Identifiers
			{
				Users = new List<UserTrustService.UserIdentifier>(),
				Certificates = new List<UserTrustService.CertificateIdentifier>()
			};
			SignerIdentity signerIdentity = signerWithRole.Signer;
			AuthorRole role = signerWithRole.AuthorRole;
			signerIdentity.Visit((userIdentity) =>
			{
				Guid userGuid;
				if(GuidConverter.TryParseGuid(userIdentity.UserId, out userGuid))
				{
					var userIdentifier = new UserTrustService.UserIdentifier
					{
						Guid = userGuid, 
						Role = role.RoleIdentifier, 
					};

					trustedEntities.Users.Add(userIdentifier);
				}
				
			}, (certificate) =>
			{
				trustedEntities.Certificates.Add(CreateTrustedCertificateIdentifier(certificate, role));
			});

			return trustedEntities;
		}

		/// <summary>
		/// Each typed hash becomes one code entity with its hash string, type identifier and server
		/// properties. SignatureStatus is sent as its enum name, so Signed is sent as "Signed".
		/// </summary>
		protected override void AddEntityTrustCore(Dictionary<TypedHash, AddEntityTrustInfo> typedHashes)
		{
			UserTrustService.Entities trustedEntities = new UserTrustService.Entities
			{
				CodeEntities = new List<UserTrustService.CodeEntity>(typedHashes.Count)
			};
			
			foreach (KeyValuePair<TypedHash, AddEntityTrustInfo> pair in typedHashes)
			{
				TypedHash typedHash = pair.Key;
				AddEntityTrustInfo addEntityInfo = pair.Value;
		
				EntityMetaData metaData = addEntityInfo.MetaData;
				trustedEntities.CodeEntities.Add(new UserTrustService.CodeEntity
				{
					Identifier = new UserTrustService.CodeEntityIdentifier
					{
						Hash = typedHash.Hash.HashString,
						Type = typedHash.EntityType.TypeIdentifier
					},
					Metadata = metaData.ServerProperties, 
					SignatureStatus = addEntityInfo.SignatureStatus.ToString()
				});

			}
			// A service error is logged and not rethrown.
			try
			{
				trustService.Add(trustedEntities);
			}
			catch (UserTrustService.UserTrustException e)
			{
				Logger.Warn("Failed to add trusted entities to service", e);
			}
		}

		protected override void RevokeEntityTrustCore(Set<TypedHash> typedHashes)
		{
			UserTrustService.Identifiers trustedEntities = new UserTrustService.Identifiers
			{
				CodeEntities = new List<UserTrustService.CodeEntityIdentifier>(typedHashes.Count)
			};
			foreach (TypedHash typedHash in typedHashes)
			{
				trustedEntities.CodeEntities.Add(new UserTrustService.CodeEntityIdentifier
				{
					Hash = typedHash.Hash.HashString,
					Type = typedHash.EntityType.TypeIdentifier,
				});
			}
			try
			{
				trustService.Revoke(trustedEntities);
			}
			catch (UserTrustService.UserTrustException e)
			{
				Logger.Warn("Failed to revoke trusted entities from service", e);
			}
		}

		/// <summary>
		/// Every typed hash, and every signer whose identity qualifies, goes into one Identifiers
		/// request. The reply is mapped back, and returned signers are matched to the caller's
		/// SignerWithRole.
		/// </summary>
		protected override TrustedEntities QueryTrustCore(TrustQuery trustQuery)
		{
			UserTrustService.Identifiers trustedEntities = new UserTrustService.Identifiers
			{
				CodeEntities = new List<UserTrustService.CodeEntityIdentifier>(trustQuery.TypedHashes.Count),
				Users = new List<UserTrustService.UserIdentifier>(),
				Certificates = new List<UserTrustService.CertificateIdentifier>()
			};

			foreach (TypedHash hash in trustQuery.TypedHashes)
			{
				trustedEntities.CodeEntities.Add(new UserTrustService.CodeEntityIdentifier { Hash = hash.Hash.HashString, Type = hash.EntityType.TypeIdentifier});
			}

			// These maps turn identifiers returned by the service back into the signer that
			// produced them. Dictionary.Add throws ArgumentException if two signers produce
			// identifiers that compare equal.
			Dictionary<UserTrustService.UserIdentifier, SignerWithRole> userInverse = new Dictionary<UserTrustService.UserIdentifier, SignerWithRole>();
			Dictionary<UserTrustService.CertificateIdentifier, SignerWithRole> certificateInverse = new Dictionary<UserTrustService.CertificateIdentifier, SignerWithRole>();

			foreach (SignerWithRole signerWithRole in trustQuery.SignersWithRole)
			{
				SignerIdentity signerIdentity = signerWithRole.Signer;
				AuthorRole role = signerWithRole.AuthorRole;
				signerWithRole.Signer.Visit((userIdentity) =>
				{
					Guid userGuid;
					if (GuidConverter.TryParseGuid(userIdentity.UserId, out userGuid))
					{
						var identifier = new UserTrustService.UserIdentifier
						{
							Guid = userGuid, 
							Role = role.RoleIdentifier
						};
						userInverse.Add(identifier, signerWithRole);
						trustedEntities.Users.Add(identifier);
					}
					

				}, (certificateIdentity) =>
				{
					UserTrustService.CertificateIdentifier identifier = CreateTrustedCertificateIdentifier(certificateIdentity, role);
					certificateInverse.Add(identifier, signerWithRole);
					trustedEntities.Certificates.Add(identifier);
				});
			}

			UserTrustService.TrustedIdentifiers result;
			try
			{
				result = trustService.Query(trustedEntities);
			}
			catch (UserTrustService.UserTrustException e)
			{
				Logger.Warn("Failed to query trust", e);
				// A failed query is treated as "nothing trusted", not as an error.
				return TrustedEntities.CreateEmpty();
			}
			
			Dictionary<TypedHash, TrustState> typedHashes = new Dictionary<TypedHash, TrustState>();
			foreach (UserTrustService.TrustedCodeEntity trustedEntity in result.TrustedCodeEntities)
			{
				// Keys are rebuilt from the returned hash and type strings, not looked up in the
				// query. A repeated entity in the reply makes Add throw.
				Hash hash = Hash.FromHashString(trustedEntity.Id.Hash);
				EntityType type = new EntityType(trustedEntity.Id.Type);
				TypedHash typedHash = new TypedHash(hash, type);
				typedHashes.Add(typedHash, CreateModTrustState(trustedEntity));
			}

			Dictionary<SignerWithRole, TrustState> users = new Dictionary<SignerWithRole, TrustState>();
			foreach (UserTrustService.TrustedUserIdentifier trustedUser in result.TrustedUsers)
			{
				UserTrustService.UserIdentifier userIdentifier = trustedUser.Id;

				SignerWithRole signerWithRole;
				// Returned users with no entry in the map are ignored.
				if (userInverse.TryGetValue(userIdentifier, out signerWithRole))
					users.Add(signerWithRole, CreateModTrustState(trustedUser));
			}
			
			foreach (UserTrustService.TrustedCertificateIdentifier trustedCertificate in result.TrustedCertificates)
			{
				SignerWithRole signerWithRole;
				// Certificates share the users dictionary with user identities, so a signer
				// returned both ways would make Add throw.
				if (certificateInverse.TryGetValue(trustedCertificate.Id, out signerWithRole))
					users.Add(signerWithRole, CreateModTrustState(trustedCertificate));
			}

			return new TrustedEntities(typedHashes, users);
		}

		/// <summary>
		/// The service's Blocked flag becomes the blacklist flag; states from the service have no
		/// origin.
		/// </summary>
		private static TrustState CreateModTrustState(UserTrustService.TrustedEntity entity)
		{
			return new TrustState(CreateModTrustReasons(entity), entity.Blocked, null);
		}

		/// <summary>
		/// Example: inherited principals [a group, me] with explicit trust give [admin group
		/// reason, self reason, user reason]. Principals that are neither group nor me are skipped,
		/// and a null InheritedTrust adds nothing.
		/// </summary>
		private static List<TrustReason> CreateModTrustReasons(UserTrustService.TrustedEntity entity)
		{
			var reasons = new List<TrustReason>();

			if (entity.InheritedTrust != null)
			{
				foreach (UserTrustService.TrustPrincipal principal in entity.InheritedTrust)
				{
					if(principal.IsGroup)
						reasons.Add(new TrustedForGroupByAdminTrustReason(principal.DisplayName));
					else if (principal.IsMe)
						reasons.Add(new TrustInYourselfTrustReason());
				}
			}
			if (entity.ExplicitTrust)
				reasons.Add(new TrustedByYouTrustReason());

			return reasons;
		}
	}

}
